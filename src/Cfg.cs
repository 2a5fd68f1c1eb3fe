/*
 * Declares every setting as a static BepInEx config entry, and Bind creates them all under the
 * sections Needs, Water and HUD, each with a default and a one-line description. The fields stay
 * null until Bind has run on a ConfigFile. Any reader has to come after it, including the host's
 * config command, which looks entries up by field name through reflection.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace SurvivalNeeds
{
    /// <summary>
    /// The plug-in's settings. Every reader takes .Value when it needs it, so a change made while
    /// the game runs applies at once.
    /// </summary>
    public static class Cfg
    {
        /// <summary>
        /// Auto is the default. BepInEx writes an enum setting by name, so the file holds one of
        /// these three words.
        /// </summary>
        public enum HudPlacement { Auto, RightOfHealth, AboveHealth }

        /// <summary>
        /// Each field name is also the key that the host's config command takes, so renaming a
        /// field changes what that command accepts.
        /// </summary>
        public static ConfigEntry<float> HungerMinutes, ThirstMinutes, EnergyMinutes, SprintEnergyMultiplier,
            RestEnergyPerTick, StarvationDamage, WarningInterval, FoodHungerRestore, DrinkThirstRestore,
            WaterSkinSipAmount, DrinkFromWaterAmount, DrinkFromWaterCooldown, HudScale, LowWarningPercent, HudOffsetX, HudOffsetY;
        public static ConfigEntry<bool> SleepFullRestore, ResetOnDeath, AutoRefillInWater, DrinkFromWaterEnabled, HudEnabled, ShowPercentages;
        public static ConfigEntry<int> WaterSkinCharges;
        public static ConfigEntry<KeyboardShortcut> DrinkFromWaterKey;
        public static ConfigEntry<HudPlacement> Placement;

        public static void Bind(ConfigFile config)
        {
            HungerMinutes = config.Bind("Needs", "HungerMinutes", 120f, "Minutes from full to empty.");
            ThirstMinutes = config.Bind("Needs", "ThirstMinutes", 90f, "Minutes from full to empty.");
            EnergyMinutes = config.Bind("Needs", "EnergyMinutes", 60f, "Minutes awake from full to empty.");
            // By its description, the default 2 would empty a full energy bar in 30 running
            // minutes instead of 60.
            SprintEnergyMultiplier = config.Bind("Needs", "SprintEnergyMultiplier", 2f, "Energy drain factor while running.");
            // By its description, a comfort level of 3 would give 0.5 × 3 = 1.5 energy per second
            // of rest.
            RestEnergyPerTick = config.Bind("Needs", "RestEnergyPerTick", 0.5f, "Energy per second of rest, times comfort.");
            StarvationDamage = config.Bind("Needs", "StarvationDamage", 1f, "Damage per second at 0 hunger or thirst.");
            WarningInterval = config.Bind("Needs", "WarningInterval", 30f, "Seconds between warnings.");
            FoodHungerRestore = config.Bind("Needs", "FoodHungerRestore", 30f, "Hunger per food.");
            DrinkThirstRestore = config.Bind("Needs", "DrinkThirstRestore", 40f, "Thirst per drink.");
            SleepFullRestore = config.Bind("Needs", "SleepFullRestore", true, "Waking restores energy.");
            ResetOnDeath = config.Bind("Needs", "ResetOnDeath", true, "Respawn with full needs.");

            // The only int entry, since a skin holds whole sips. By their descriptions, the
            // defaults of 5 sips at 25 each come to 125 thirst for a full skin.
            WaterSkinCharges = config.Bind("Water", "WaterSkinCharges", 5, "Sips in a full water skin.");
            WaterSkinSipAmount = config.Bind("Water", "WaterSkinSipAmount", 25f, "Thirst per sip.");
            AutoRefillInWater = config.Bind("Water", "AutoRefillInWater", true, "Water fills water skins.");
            DrinkFromWaterEnabled = config.Bind("Water", "DrinkFromWaterEnabled", true, "Allows drinking from water.");
            // G alone, with no modifier keys. The host's "key g" command presses it for one frame.
            DrinkFromWaterKey = config.Bind("Water", "DrinkFromWaterKey", new KeyboardShortcut(KeyCode.G), "Drinks while in water.");
            DrinkFromWaterAmount = config.Bind("Water", "DrinkFromWaterAmount", 10f, "Thirst per drink from water.");
            DrinkFromWaterCooldown = config.Bind("Water", "DrinkFromWaterCooldown", 2f, "Seconds between drinks from water.");

            HudEnabled = config.Bind("HUD", "HudEnabled", true, "Shows the panel.");
            ShowPercentages = config.Bind("HUD", "ShowPercentages", true, "Shows percentages.");
            HudScale = config.Bind("HUD", "HudScale", 1f, "Panel scale.");
            // With the default 20, a bar below 20 percent pulses, which the host's Row prints as
            // "pulsing".
            LowWarningPercent = config.Bind("HUD", "LowWarningPercent", 20f, "Bars below this pulse red.");
            Placement = config.Bind("HUD", "Placement", HudPlacement.Auto, "Auto, RightOfHealth or AboveHealth.");
            // Added to the position that Placement chooses, in canvas units, positive to the right
            // and up.
            HudOffsetX = config.Bind("HUD", "HudOffsetX", 0f, "Canvas units right.");
            HudOffsetY = config.Bind("HUD", "HudOffsetY", 0f, "Canvas units up.");
        }
    }
}
