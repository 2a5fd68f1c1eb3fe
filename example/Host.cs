/*
 * Builds a small world around the plug-in and drives it with text commands. The constructor sets
 * the config path, adds the plug-in, fills and then wakes the item database, and creates the HUD,
 * the chat and a first player. Run then parses one line at a time. It turns each line into flags,
 * items, key presses, damage, setting changes or frames of time. A saved profile is kept as bytes
 * between "save" and LoadPlayer, so a reload brings back the player's custom data. Status and the
 * panel helpers read the plug-in's HUD out of the transform tree to print what the screen would
 * show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using SurvivalNeeds;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static System.FormattableString;

namespace Example
{
    // The game's and BepInEx's part: loads the plug-in, builds the world, runs frames
    // and carries out a player's commands. The tests start the world through it too.
    public class Host
    {
        /// <summary>
        /// Replaced by every LoadPlayer, so code that holds an older Player keeps an object that no
        /// longer updates.
        /// </summary>
        public Player Player;
        // The character as the game last saved it; null for a new character.
        private byte[] _profile;
        /// <summary>
        /// Maps each name that "set" accepts to a setter. The keys also make up the usage text of a
        /// bad "set" line.
        /// </summary>
        private readonly Dictionary<string, Action<bool>> _flags;

        /// <summary>
        /// The config path comes first because AddComponent on an active object runs Awake at once,
        /// so the plug-in wakes with this path already set.
        /// </summary>
        public Host(string configPath)
        {
            Paths.ConfigPath = configPath;
            // BepInEx loads the plug-in onto its manager object before the game starts.
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();

            // The database's items are in place before it wakes, as they are in the game's scene.
            GameObject dbObject = new GameObject("_GameMain");
            // While the object is inactive, AddComponent does not wake ObjectDB. Its Awake, which
            // sets ObjectDB.instance, waits for SetActive(true) below, after the items are in the
            // list.
            dbObject.SetActive(false);
            ObjectDB db = dbObject.AddComponent<ObjectDB>();
            // Through Item, LeatherScraps (-1) becomes a material with no food. MeadHealthMinor
            // (0) is a consumable with no food, so the player drinks it instead of eating it.
            db.m_items.AddRange(new[] { Item("CookedMeat", 30f), Item("Raspberry", 7f), Item("MeadHealthMinor", 0f), Item("LeatherScraps", -1f) });
            dbObject.SetActive(true);

            new GameObject("Hud").AddComponent<Hud>();
            Chat.instance = new Chat();
            // The profile is still null at this point, so the first player starts with empty
            // custom data.
            LoadPlayer();

            _flags = new Dictionary<string, Action<bool>>
            {
                ["water"] = on => Player.m_inWater = on, ["run"] = on => Player.m_wantRun = on,
                ["sit"] = on => Player.m_sitting = on, ["bed"] = on => Player.m_inBed = on,
                ["seat"] = on => Player.m_attached = on, ["ship"] = on => Player.m_attachedToShip = on,
                ["god"] = on => Player.m_godMode = on, ["intro"] = on => Player.m_inIntro = on,
                ["placemode"] = on => Player.m_placeMode = on, ["chat"] = on => Chat.instance.m_focused = on,
                ["console"] = on => global::Console.m_visible = on, ["textinput"] = on => TextInput.m_visible = on,
                ["menu"] = on => Menu.m_visible = on, ["inventory"] = on => InventoryGui.m_visible = on,
                ["map"] = on => Minimap.m_open = on, ["store"] = on => StoreGui.m_visible = on,
                ["rested"] = Rested,
            };
        }

        // A food value below 0 makes a material.
        private static GameObject Item(string name, float food)
        {
            // The item's stack size is 20, so "give Raspberry 25" fills one stack of 20 and starts
            // a second of 5.
            GameObject go = new GameObject(name);
            ItemDrop.ItemData.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = name;
            shared.m_itemType = food < 0f ? ItemDrop.ItemData.ItemType.Material : ItemDrop.ItemData.ItemType.Consumable;
            shared.m_food = Math.Max(food, 0f);
            shared.m_maxStackSize = 20;
            return go;
        }

        // Spawns the player from the saved profile, as a world load or a respawn does.
        public void LoadPlayer()
        {
            // Destroy here only deactivates the old object, which keeps its Update from running
            // next to the new player's.
            if (Player != null) UnityEngine.Object.Destroy(Player.gameObject);
            Player = new GameObject("Player").AddComponent<Player>();
            // Load reads back only what Save wrote, which is the custom data.
            if (_profile != null) Player.Load(new ZPackage(_profile));
            Player.m_localPlayer = Player;
        }

        public void NewCharacter()
        {
            // The profile stays null until the next "save", so every later reload also spawns a
            // fresh character.
            _profile = null;
            LoadPlayer();
        }

        public void Frames(float seconds)
        {
            // Runs ten 0.1 s frames per second. For example, 2.34 s rounds to 23 frames, 2.3 s in
            // all. Anything under 0.05 s, or a negative value, runs no frames.
            for (int i = (int)Math.Round(seconds * 10f); i > 0; i--) Engine.RunFrame(0.1f);
        }

        private void Rested(bool on)
        {
            SEMan se = Player.GetSEMan();
            // Removing the effect first lets "off" clear it and keeps "on" from stacking a second
            // copy. NameHash hashes the name "Rested", so it matches s_statusEffectRested.
            se.RemoveStatusEffect(SEMan.s_statusEffectRested);
            if (on) se.AddStatusEffect(new StatusEffect { name = "Rested", m_name = "Rested" });
        }

        private GameObject Prefab(string name)
        {
            // GetItemPrefab gives null for a name not in m_items, and null is turned into the
            // command's ArgumentException.
            return ObjectDB.instance.GetItemPrefab(name) ?? throw new ArgumentException("unknown item: " + name);
        }

        // Carries out a command line; a bad one throws ArgumentException or FormatException.
        public void Run(string line)
        {
            // Text after '#' is a comment. A blank or comment-only line splits to no words and
            // does nothing.
            string[] w = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            // Parses with the invariant culture, so "1.5" works and "1,5" throws FormatException.
            // A missing word throws ArgumentException.
            float Num(int i) => i < w.Length ? float.Parse(w[i], CultureInfo.InvariantCulture) : throw new ArgumentException("missing a number after " + w[0]);
            switch (w[0])
            {
                case "wait": Frames(Num(1)); break;
                // The missing-name default "?" is never a prefab, so it throws. The amount is
                // truncated, so "give Raspberry 2.9" adds 2, and 0 or less adds nothing.
                case "give": Player.GetInventory().AddItem(Prefab(w.ElementAtOrDefault(1) ?? "?"), w.Length > 2 ? (int)Num(2) : 1); break;
                case "use":
                    GameObject prefab = Prefab(w.ElementAtOrDefault(1) ?? "?");
                    // Takes the first inventory entry made from that prefab, whatever its stack
                    // size.
                    ItemDrop.ItemData item = Player.GetInventory().GetAllItems().Find(i => i.m_dropPrefab == prefab)
                        ?? throw new ArgumentException("no " + prefab.name + " in the inventory");
                    Player.UseItem(Player.GetInventory(), item, true);
                    break;
                case "key":
                    if (w.Length < 2) throw new ArgumentException("missing a key");
                    // The words after the second are held and the second is pressed, for exactly
                    // one frame, with names matched without regard to case. For example, "key g
                    // leftshift" presses G while LeftShift is held.
                    UnityInput.Current.Held.UnionWith(w.Skip(2).Select(k => Enum.Parse<KeyCode>(k, true)));
                    UnityInput.Current.Pressed.Add(Enum.Parse<KeyCode>(w[1], true));
                    Engine.RunFrame(0.1f);
                    UnityInput.Current.Held.Clear();
                    UnityInput.Current.Pressed.Clear();
                    break;
                case "set":
                    if (w.Length < 3 || !_flags.TryGetValue(w[1], out Action<bool> set) || (w[2] != "on" && w[2] != "off"))
                        throw new ArgumentException("use: set " + string.Join("|", _flags.Keys) + " on|off");
                    set(w[2] == "on");
                    break;
                // Truncated like the give amount, so "comfort 2.7" sets 2.
                case "comfort": Player.m_comfortLevel = (int)Num(1); break;
                case "sleep": case "wake": Player.SetSleeping(w[0] == "sleep"); break;
                case "damage": Player.ApplyDamage(new HitData { m_damage = { m_damage = Num(1) } }, true, true); break;
                case "config":
                    // Found the way a settings manager finds it, and changed while the game runs.
                    if (w.Length < 3 || !(typeof(Cfg).GetField(w[1])?.GetValue(null) is ConfigEntryBase entry))
                        throw new ArgumentException("unknown setting: " + w.ElementAtOrDefault(1));
                    // The value words are rejoined with single spaces, so a value containing
                    // spaces survives the split above.
                    entry.SetSerializedValue(string.Join(" ", w.Skip(2)));
                    break;
                case "save":
                    ZPackage pkg = new ZPackage();
                    Player.Save(pkg);
                    // A snapshot only: later changes to the player are not in it until the next
                    // save.
                    _profile = pkg.GetArray();
                    System.Console.WriteLine("[Game] Character saved");
                    break;
                case "reload": LoadPlayer(); break;
                case "status": System.Console.WriteLine(Status()); break;
                default: throw new ArgumentException("unknown command: " + w[0]);
            }
        }

        // What the screen shows, then the exact need values.
        public string Status()
        {
            List<string> lines = new List<string> { Panel() };
            lines.AddRange(PanelRows().Select(Row));
            lines.Add(Invariant($"health {Player.GetHealth():0.0}  stamina {Player.GetStamina():0.0}  running {(Player.IsRunning() ? "yes" : "no")}"));
            lines.Add("effects: " + string.Join(", ", Player.GetSEMan().GetStatusEffects().Select(s => s.m_name)));
            lines.Add("inventory: " + string.Join(", ", Player.GetInventory().GetAllItems().Select(i =>
                i.m_dropPrefab.name + (WaterSkin.Is(i) ? " " + i.m_durability + "/" + i.m_shared.m_maxDurability + " charges" : " x" + i.m_stack))));
            lines.Add(Invariant($"needs: hunger {Needs.Hunger:0.00}  thirst {Needs.Thirst:0.00}  energy {Needs.Energy:0.00}"));
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Null until something creates a child named SurvivalNeedsHud under the HUD root.
        /// </summary>
        public RectTransform PanelRoot => (RectTransform)Hud.instance.m_rootObject.transform.Find("SurvivalNeedsHud");

        /// <summary>
        /// activeInHierarchy also counts the root being inactive, so either level can hide the
        /// panel.
        /// </summary>
        private bool PanelShown => PanelRoot != null && PanelRoot.Find("Panel").gameObject.activeInHierarchy;

        public string Panel()
        {
            if (PanelRoot == null) return "panel: not created";
            if (!PanelShown) return "panel: hidden";
            Vector3 at = PanelRoot.localPosition;
            // The position and scale are read from the root, but the size is read from its Panel
            // child.
            Vector2 size = ((RectTransform)PanelRoot.Find("Panel")).sizeDelta;
            return Invariant($"panel: shown at ({at.x:0}, {at.y:0}) size {size.x:0}x{size.y:0} scale {PanelRoot.localScale.x:0.00}");
        }

        // The rows from top to bottom, as they stand on the screen.
        public IEnumerable<Transform> PanelRows()
        {
            if (!PanelShown) return new Transform[0];
            // Sorted by height, highest first, so the printed order follows the layout and not
            // this name list.
            return new[] { "Hunger", "Thirst", "Energy" }.Select(n => PanelRoot.Find("Panel/" + n)).OrderByDescending(r => r.localPosition.y);
        }

        public static string Row(Transform row)
        {
            TMP_Text text = row.Find("Text").GetComponent<TMP_Text>();
            // Inactive text prints as blank, which keeps the row's columns in place.
            string shown = text.gameObject.activeSelf ? text.text : "";
            // The fill's right anchor gives the bar's level. A right anchor of 0.75 prints as "bar
            // 0.75".
            float fill = ((RectTransform)row.Find("Track/Fill")).anchorMax.x;
            string pulsing = row.Find("Track/Glow").GetComponent<Image>().color.a > 0f ? "  pulsing" : "";
            // The name is left-aligned in 7 columns and the text right-aligned in 5, for example "
            // Hunger   80%  bar 0.80".
            return Invariant($"  {row.gameObject.name,-7}{shown,5}  bar {fill:0.00}{pulsing}");
        }
    }
}
