using System;
using System.Globalization;

namespace SurvivalNeeds
{
    /// <summary>
    /// The local player's three needs on a 0-100 scale. They are stored in the character's custom
    /// data, which the game saves with the character.
    /// </summary>
    public static class Needs
    {
        private const string HungerKey = "SurvivalNeeds.Hunger";
        private const string ThirstKey = "SurvivalNeeds.Thirst";
        private const string EnergyKey = "SurvivalNeeds.Energy";

        public static float Hunger = 100f;
        public static float Thirst = 100f;
        public static float Energy = 100f;

        /// <summary>Set when the player died with ResetOnDeath on, so the respawned character
        /// starts full instead of loading the needs saved before the death.</summary>
        public static bool ResetPending;

        public static bool Exhausted => Energy <= 0f;

        public static void Clamp()
        {
            Hunger = Clamp100(Hunger);
            Thirst = Clamp100(Thirst);
            Energy = Clamp100(Energy);
        }

        private static float Clamp100(float v) => Math.Clamp(v, 0f, 100f);

        public static void SetAll(float value)
        {
            Hunger = Thirst = Energy = value;
        }

        public static void Save(Player p)
        {
            p.m_customData[HungerKey] = Hunger.ToString(CultureInfo.InvariantCulture);
            p.m_customData[ThirstKey] = Thirst.ToString(CultureInfo.InvariantCulture);
            p.m_customData[EnergyKey] = Energy.ToString(CultureInfo.InvariantCulture);
        }

        public static void LoadFrom(Player p)
        {
            if (ResetPending)
            {
                SetAll(100f);
                Save(p);
                ResetPending = false;
                return;
            }
            Hunger = Read(p, HungerKey);
            Thirst = Read(p, ThirstKey);
            Energy = Read(p, EnergyKey);
            Clamp();
        }

        // A value that is not stored, as on a new character, starts full.
        private static float Read(Player p, string key)
        {
            return p.m_customData.TryGetValue(key, out string s)
                && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 100f;
        }

        /// <summary>Called after the game accepted a food.</summary>
        public static void OnAte(Player p, ItemDrop.ItemData item)
        {
            Hunger += Cfg.FoodHungerRestore.Value;
            Clamp();
            Save(p);
        }

        /// <summary>Called after any successful consume. Food gives no thirst, since its hunger
        /// already came through OnAte.</summary>
        public static void OnDrank(Player p, ItemDrop.ItemData item)
        {
            if (item.m_shared.m_food > 0f) return;
            Thirst += Cfg.DrinkThirstRestore.Value;
            Clamp();
            Save(p);
        }
    }
}
