using System.Collections.Generic;
using UnityEngine;

namespace SurvivalNeeds
{
    /// <summary>
    /// The Starving, Dehydrated and Exhausted status effects. They have no time limit: each stands
    /// on the player while its need is empty, and the game shows it in its status-effect bar.
    /// </summary>
    public static class NeedEffects
    {
        public static readonly int StarvingHash = "SurvivalNeeds_Starving".GetStableHashCode();
        public static readonly int DehydratedHash = "SurvivalNeeds_Dehydrated".GetStableHashCode();
        public static readonly int ExhaustedHash = "SurvivalNeeds_Exhausted".GetStableHashCode();

        private static readonly Dictionary<int, StatusEffect> Effects = new Dictionary<int, StatusEffect>
        {
            { StarvingHash, Make("SurvivalNeeds_Starving", "Starving", "Eat something.", Icons.Hunger) },
            { DehydratedHash, Make("SurvivalNeeds_Dehydrated", "Dehydrated", "Find water.", Icons.Thirst) },
            { ExhaustedHash, Make("SurvivalNeeds_Exhausted", "Exhausted", "Rest or sleep.", Icons.Energy) },
        };

        private static StatusEffect Make(string name, string displayName, string tooltip, Sprite icon)
        {
            StatusEffect se = ScriptableObject.CreateInstance<StatusEffect>();
            se.name = name;
            se.m_name = displayName;
            se.m_tooltip = tooltip;
            se.m_icon = icon;
            return se;
        }

        /// <summary>Puts the effect on or takes it off so that it stands exactly while active.</summary>
        public static void Sync(Player p, int hash, bool active)
        {
            SEMan se = p.GetSEMan();
            bool has = se.HaveStatusEffect(hash);
            if (active && !has) se.AddStatusEffect(Effects[hash]);
            else if (!active && has) se.RemoveStatusEffect(hash);
        }
    }
}
