/*
 * Harmony patches connect the game's player methods to the needs system. Successful eating and
 * consuming report their items to Needs, using a water skin is taken over by WaterSkin in place of
 * the game, and every ObjectDB that wakes registers the water skin. While Needs.Exhausted holds,
 * stamina is emptied after each stats update and running is refused; waking can restore energy,
 * death is passed to NeedsController and saving stores the needs first. Every patch except the
 * ObjectDB one ignores any player other than Player.m_localPlayer.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace SurvivalNeeds
{
    // ---------------------------------------------------------------- food

    [HarmonyPatch(typeof(Player), nameof(Player.EatFood))]
    internal static class EatFoodPatch
    {
        private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            // __result holds the original method's return value, so only food that was actually
            // eaten counts.
            if (!__result || __instance != Player.m_localPlayer) return;
            Needs.OnAte(__instance, item);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
    internal static class ConsumeItemPatch
    {
        private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
        {
            if (!__result || __instance != Player.m_localPlayer) return;
            Needs.OnDrank(__instance, item);
        }
    }

    // ---------------------------------------------------------------- water skin

    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.UseItem))]
    internal static class UseItemPatch
    {
        /// <summary>
        /// Returning false skips the game's UseItem entirely for the local player's water skin;
        /// other items and other characters return true and go on to the normal method.
        /// </summary>
        private static bool Prefix(Humanoid __instance, ItemDrop.ItemData item)
        {
            if (item == null || !WaterSkin.Is(item)) return true;
            Player p = __instance as Player;
            if (p == null || p != Player.m_localPlayer) return true;

            WaterSkin.Use(p, item);
            return false;
        }
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDBAwakePatch
    {
        // Each ObjectDB that wakes gets the water skin and its recipe.
        private static void Postfix(ObjectDB __instance)
        {
            WaterSkin.Register(__instance);
        }
    }

    // ---------------------------------------------------------------- exhaustion

    [HarmonyPatch(typeof(Player), "UpdateStats", new Type[] { typeof(float) })]
    internal static class UpdateStatsPatch
    {
        // The field reference gives write access to the player's private m_stamina field.
        private static readonly AccessTools.FieldRef<Player, float> Stamina =
            AccessTools.FieldRefAccess<Player, float>("m_stamina");

        private static void Postfix(Player __instance)
        {
            // As a postfix this runs after each stats pass, so any stamina that pass regenerated
            // is removed again.
            if (__instance != Player.m_localPlayer || !Needs.Exhausted) return;
            // Holds the stamina pool empty while exhausted.
            Stamina(__instance) = 0f;
        }
    }

    [HarmonyPatch(typeof(Player), "CheckRun")]
    internal static class CheckRunPatch
    {
        private static void Postfix(Player __instance, ref bool __result)
        {
            // Only turns a true result into false; it never makes a player run.
            if (__result && __instance == Player.m_localPlayer && Needs.Exhausted) __result = false;
        }
    }

    // ---------------------------------------------------------------- sleep / death

    [HarmonyPatch(typeof(Player), nameof(Player.SetSleeping))]
    internal static class SetSleepingPatch
    {
        /// <summary>
        /// A prefix runs before the sleep state changes, so IsSleeping still reports the old state,
        /// and that is how waking up is told apart.
        /// </summary>
        private static void Prefix(Player __instance, bool sleep)
        {
            // Only on the transition from asleep to awake.
            if (sleep || __instance != Player.m_localPlayer || !__instance.IsSleeping()) return;
            if (!Cfg.SleepFullRestore.Value) return;

            Needs.Energy = 100f;
            Needs.Save(__instance);
            __instance.Message(MessageHud.MessageType.TopLeft, "You wake up fully rested", 0, Icons.Energy);
        }
    }

    [HarmonyPatch(typeof(Player), "OnDeath")]
    internal static class OnDeathPatch
    {
        private static void Postfix(Player __instance)
        {
            // With no controller instance, death leaves the needs unchanged.
            if (__instance != Player.m_localPlayer || NeedsController.Instance == null) return;
            NeedsController.Instance.OnPlayerDied(__instance);
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.Save))]
    internal static class SavePatch
    {
        // Stores the current needs before the game serialises the player.
        private static void Prefix(Player __instance)
        {
            if (__instance == Player.m_localPlayer) Needs.Save(__instance);
        }
    }
}
