// Stand-in for the game's classes, which cannot be had here. The player keeps the state that the
// host sets, and acts as the game does where a job rests on it. Patched methods are not inlined,
// since an inlined copy would skip the patch.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using UnityEngine;

public class Character : MonoBehaviour
{
    public bool m_inWater;

    public bool InWater() => m_inWater;
}

public class Humanoid : Character
{
    protected readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(NoInlining)]
    public virtual bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false) => false;

    // Uses an item as a right-click does: only consumables have a use.
    [MethodImpl(NoInlining)]
    public void UseItem(Inventory inventory, ItemDrop.ItemData item, bool fromInventoryGui)
    {
        if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Consumable) ConsumeItem(inventory ?? m_inventory, item);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;

    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    public EffectList m_consumeItemEffects = new EffectList();

    // Set by the host, as the game's input, pieces and menus would.
    public bool m_wantRun, m_sitting, m_inBed, m_attached, m_attachedToShip, m_godMode, m_inIntro, m_placeMode;
    public int m_comfortLevel;

    private readonly SEMan m_seman = new SEMan();
    private readonly List<string> m_foods = new List<string>();
    private float m_health = 25f, m_stamina = 100f;
    private bool m_dead, m_running, m_sleeping;

    public bool IsDead() => m_dead;
    public bool InIntro() => m_inIntro;
    public bool IsSleeping() => m_sleeping;
    public bool IsRunning() => m_running;
    public bool InGodMode() => m_godMode;
    public bool IsSitting() => m_sitting;
    public bool InBed() => m_inBed;
    public bool IsAttached() => m_attached || m_attachedToShip;
    public bool IsAttachedToShip() => m_attachedToShip;
    public bool InPlaceMode() => m_placeMode;
    public int GetComfortLevel() => m_comfortLevel;
    public SEMan GetSEMan() => m_seman;
    public float GetHealth() => m_health;
    public float GetStamina() => m_stamina;

    /// <summary>
    /// Prints the message to the console, while the game's Player shows it on the HUD.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
        => System.Console.WriteLine("[" + type + "] " + msg);

    private void Update()
    {
        UpdateStats(Time.deltaTime);
        m_running = CheckRun(Vector3.zero, Time.deltaTime);
    }

    // Running costs stamina; otherwise it regenerates.
    [MethodImpl(NoInlining)]
    private void UpdateStats(float dt)
    {
        m_stamina = Math.Clamp(m_stamina + (m_running ? -10f : 6f) * dt, 0f, 100f);
    }

    [MethodImpl(NoInlining)]
    private bool CheckRun(Vector3 moveDir, float dt) => m_wantRun && m_stamina > 0f && !m_dead;

    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects)
    {
        if (m_dead) return;
        m_health = Math.Max(0f, m_health - hit.m_damage.m_damage);
        if (m_health > 0f) return;
        m_dead = true;
        OnDeath();
    }

    [MethodImpl(NoInlining)]
    protected void OnDeath() => Message(MessageHud.MessageType.Center, "You died");

    [MethodImpl(NoInlining)]
    public void SetSleeping(bool sleep) { m_sleeping = sleep; }

    // Refuses a food already eaten, and a fourth food; foods here never wear off.
    [MethodImpl(NoInlining)]
    public bool EatFood(ItemDrop.ItemData item)
    {
        if (m_foods.Count >= 3 || m_foods.Contains(item.m_shared.m_name))
        {
            Message(MessageHud.MessageType.Center, "You can't eat that now");
            return false;
        }
        m_foods.Add(item.m_shared.m_name);
        return true;
    }

    // Food is eaten through EatFood, anything else is drunk; either takes one from the inventory.
    [MethodImpl(NoInlining)]
    public override bool ConsumeItem(Inventory inventory, ItemDrop.ItemData item, bool checkWorldLevel = false)
    {
        if (item.m_shared.m_food > 0f && !EatFood(item)) return false;
        inventory.RemoveOneItem(item);
        m_consumeItemEffects.Create(transform.position, Quaternion.identity);
        return true;
    }

    [MethodImpl(NoInlining)]
    public void Save(ZPackage pkg)
    {
        pkg.Write(m_customData.Count);
        foreach (KeyValuePair<string, string> kv in m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
    }

    public void Load(ZPackage pkg)
    {
        for (int n = pkg.ReadInt(); n > 0; n--) m_customData[pkg.ReadString()] = pkg.ReadString();
    }
}

public class SEMan
{
    public static readonly int s_statusEffectRested = "Rested".GetStableHashCode();
    public static readonly int s_statusEffectResting = "Resting".GetStableHashCode();

    private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;
    public bool HaveStatusEffect(int nameHash) => m_statusEffects.Exists(s => s.NameHash() == nameHash);
    public bool RemoveStatusEffect(int nameHash, bool quiet = false) => m_statusEffects.RemoveAll(s => s.NameHash() == nameHash) > 0;

    /// <summary>
    /// Adds the given object even when an effect of the same name is present, and ignores
    /// resetTime. The game's SEMan adds a copy and keeps at most one effect per name.
    /// </summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false)
    {
        m_statusEffects.Add(statusEffect);
        return statusEffect;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name = "", m_tooltip = "";
    public Sprite m_icon;

    public int NameHash() => name.GetStableHashCode();
}

public class SE_Rested : StatusEffect
{
    // No comfort pieces exist here, so only the base comfort of 1 counts.
    public static int CalculateComfortLevel(Player player) => 1;
}

public class HitData
{
    public enum HitType { Undefined }

    public struct DamageTypes
    {
        public float m_damage;
    }

    public DamageTypes m_damage;
    public Vector3 m_point, m_dir;
    public HitType m_hitType;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType { Material, Consumable }

        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public float m_durability;
        public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        [Serializable]
        public class SharedData
        {
            public string m_name = "", m_description = "";
            public ItemType m_itemType;
            public int m_maxStackSize = 1;
            public float m_food, m_maxDurability = 100f;
            public bool m_useDurability;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    // Adds new items at full durability, filling stacks that have room first.
    public void AddItem(GameObject prefab, int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            ItemDrop.ItemData stack = m_inventory.Find(it => it.m_dropPrefab == prefab && it.m_stack < it.m_shared.m_maxStackSize);
            if (stack != null) { stack.m_stack++; continue; }
            ItemDrop.ItemData item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
            item.m_stack = 1;
            item.m_dropPrefab = prefab;
            item.m_durability = item.m_shared.m_maxDurability;
            m_inventory.Add(item);
        }
    }

    public void RemoveOneItem(ItemDrop.ItemData item)
    {
        if (--item.m_stack <= 0) m_inventory.Remove(item);
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    [MethodImpl(NoInlining)]
    private void Awake() { instance = this; }

    public GameObject GetItemPrefab(string name) => m_items.Find(i => i.name == name);
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class EffectList
{
    // Effects are sounds and particles, and nothing here plays or draws them.
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null) => new GameObject[0];
}

// The game's binary package, over a memory stream.
public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();

    public ZPackage() { }
    public ZPackage(byte[] data) { m_stream.Write(data); m_stream.Position = 0; }

    public void Write(int value) => new BinaryWriter(m_stream).Write(value);
    public void Write(string value) => new BinaryWriter(m_stream).Write(value);
    public int ReadInt() => new BinaryReader(m_stream).ReadInt32();
    public string ReadString() => new BinaryReader(m_stream).ReadString();
    public byte[] GetArray() => m_stream.ToArray();
}

public static class StringExtensionMethods
{
    // A hash that stays the same across runs, unlike string.GetHashCode.
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) hash = hash * 33 ^ c;
            return hash;
        }
    }
}
