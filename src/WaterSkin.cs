using UnityEngine;

namespace SurvivalNeeds
{
    /// <summary>
    /// The water skin: a craftable item whose durability holds its charges, drunk from with a
    /// use and refilled in water.
    /// </summary>
    public static class WaterSkin
    {
        public const string PrefabName = "WaterSkin";

        /// <summary>Adds the item and its recipe to a waking ObjectDB, copied from the leather
        /// scraps so that it has the game's item parts.</summary>
        public static void Register(ObjectDB db)
        {
            GameObject scraps = db.GetItemPrefab("LeatherScraps");
            // A database that already holds the skin, or lacks the scraps, is left alone.
            if (scraps == null || db.GetItemPrefab(PrefabName) != null) return;

            GameObject prefab = Object.Instantiate(scraps);
            prefab.name = PrefabName;
            ItemDrop drop = prefab.GetComponent<ItemDrop>();
            ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
            shared.m_name = "Water skin";
            shared.m_description = "A leather skin of water. Use it to drink; it refills in water.";
            shared.m_maxStackSize = 1;
            shared.m_useDurability = true;
            shared.m_maxDurability = Cfg.WaterSkinCharges.Value;
            db.m_items.Add(prefab);

            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + PrefabName;
            recipe.m_item = drop;
            recipe.m_amount = 1;
            recipe.m_resources = new[] { new Piece.Requirement { m_resItem = scraps.GetComponent<ItemDrop>(), m_amount = 4 } };
            db.m_recipes.Add(recipe);
        }

        public static bool Is(ItemDrop.ItemData item)
        {
            return item.m_dropPrefab != null && item.m_dropPrefab.name == PrefabName;
        }

        /// <summary>Drinks one charge; an empty skin refills in water and otherwise says it is empty.</summary>
        public static void Use(Player p, ItemDrop.ItemData item)
        {
            if (item.m_durability >= 1f)
            {
                item.m_durability -= 1f;
                Needs.Thirst += Cfg.WaterSkinSipAmount.Value;
                Needs.Clamp();
                Needs.Save(p);
                PlayDrinkEffects(p);
                p.Message(MessageHud.MessageType.TopLeft, "You drink from the water skin", 0, Icons.Thirst);
            }
            else if (InWater(p)) RefillAll(p, auto: false);
            else p.Message(MessageHud.MessageType.Center, "Your water skin is empty");
        }

        public static bool InWater(Player p)
        {
            return p.InWater();
        }

        /// <summary>Fills every water skin that is not full. Only a refill the player asked for
        /// says so, since the automatic one runs every second in water.</summary>
        public static void RefillAll(Player p, bool auto)
        {
            bool filled = false;
            foreach (ItemDrop.ItemData item in p.GetInventory().GetAllItems())
            {
                if (!Is(item) || item.m_durability >= item.m_shared.m_maxDurability) continue;
                item.m_durability = item.m_shared.m_maxDurability;
                filled = true;
            }
            if (filled && !auto) p.Message(MessageHud.MessageType.TopLeft, "You fill your water skin", 0, Icons.Thirst);
        }

        public static void PlayDrinkEffects(Player p)
        {
            p.m_consumeItemEffects.Create(p.transform.position, Quaternion.identity);
        }
    }
}
