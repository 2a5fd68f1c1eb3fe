/*
 * Drives a survival-needs plug-in through a shared Host by issuing text commands and then
 * asserting on the static Needs values, the player, the status and panel text, and the console
 * output. Start builds the Host once, in a temporary folder with a config file written beforehand.
 * Each test constructor makes a new character, runs one second of frames, and clears the captured
 * output, so counts and text checks only see that test's messages. Tests that change a config
 * value set it back before they finish, because the next test shares the same plug-in.
 */
using System;
using System.IO;
using System.Linq;
using Example;
using HarmonyLib;
using SurvivalNeeds;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A test a job, each with a new character. The plug-in is loaded once for the run,
    /// since its patches and needs are static.</summary>
    public class JobTests
    {
        /// <summary>
        /// Collects all console text for the whole run; the constructor empties it, so each test
        /// reads only its own messages.
        /// </summary>
        private static readonly StringWriter Output = new StringWriter();
        private static readonly Host H = Start();

        private static Host Start()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The file exists before the Host loads, so the first test can check that
            // LowWarningPercent was read from it as 25.
            File.WriteAllText(Path.Combine(dir, Plugin.Guid + ".cfg"), "[HUD]\nLowWarningPercent = 25\n");
            return new Host(dir);
        }

        public JobTests()
        {
            // Points the console at Output again for every test, so messages written during the
            // test land where Count and the Contains checks read them.
            System.Console.SetOut(Output);
            H.NewCharacter();
            // A full second with full needs also re-arms the warnings.
            H.Frames(1f);
            // Clearing after the one-second warm-up drops messages from the new character and from
            // earlier tests.
            Output.GetStringBuilder().Clear();
        }

        private static void Run(params string[] lines)
        {
            foreach (string line in lines) H.Run(line);
        }

        /// <summary>
        /// Splitting yields one piece more than the number of matches: "x A y A" split on "A" gives
        /// three pieces, so the count is 2; empty output gives one piece and a count of 0.
        /// </summary>
        private static int Count(string text) => Output.ToString().Split(text).Length - 1;

        /// <summary>
        /// The order hunger, thirst, energy matches the expected arrays in the tests.
        /// </summary>
        private static int[] Rounded() => new[] { Needs.Hunger, Needs.Thirst, Needs.Energy }.Select(Mathf.RoundToInt).ToArray();

        [Fact]
        public void LoadingBindsSettingsAppliesPatchesAndShowsThePanel()
        {
            Assert.Equal(25f, Cfg.LowWarningPercent.Value);
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.Name == "UseItem");
            Assert.NotNull(NeedsController.Instance);
            Assert.StartsWith("panel: shown", H.Panel());
        }

        [Fact]
        public void NeedsDrainOverTheirMinutesFasterWhileRunningAndNotWhileAsleepDeadOrInIntro()
        {
            Run("wait 599");
            // After 599 seconds the three needs round to different values, so each drains at its
            // own rate.
            Assert.Equal(new[] { 92, 89, 83 }, Rounded());
            float energy = Needs.Energy;
            Run("set run on", "wait 5", "set run off");
            // Five seconds of running take about 0.27 energy, while the plain drain took about 17
            // points in 599 seconds, roughly 0.14 per five seconds.
            Assert.InRange(energy - Needs.Energy, 0.27f, 0.28f);
            energy = Needs.Energy;
            Run("sleep", "wait 5");
            Assert.Equal(energy, Needs.Energy);
            float hunger = Needs.Hunger;
            Run("set intro on", "wait 5");
            Assert.Equal(hunger, Needs.Hunger);
            Run("set intro off", "damage 100", "wait 5");
            // After death, five seconds leave hunger at the 100 it had after the constructor's
            // warm-up.
            Assert.Equal(100f, Needs.Hunger);
        }

        [Fact]
        public void RestRaisesEnergyByComfortOnlyWithTheRestedEffectAndNotOnAShip()
        {
            Needs.Energy = 50f;
            Run("set sit on", "comfort 3", "wait 2");
            // Comfort alone does not help: energy still falls without the rested effect.
            Assert.True(Needs.Energy < 50f);

            float before = Needs.Energy;
            Run("set rested on", "wait 2");
            // The range allows a small drain on top of a gain of about three points over two
            // seconds.
            Assert.InRange(Needs.Energy, before + 2.9f, before + 3.01f);

            before = Needs.Energy;
            Run("set sit off", "set ship on", "wait 2");
            Assert.True(Needs.Energy < before);
        }

        [Fact]
        public void StarvationDamagesEachSecondButNotInGodModeOrWhenOff()
        {
            Needs.Hunger = 0f;
            Run("wait 1");
            // One second at empty hunger takes health to 24 with StarvationDamage at 1.
            Assert.Equal(24f, H.Player.GetHealth());
            // God mode and StarvationDamage 0 each stop the loss, so health stays at 24 across
            // both waits.
            Run("set god on", "wait 2", "set god off", "config StarvationDamage 0", "wait 2", "config StarvationDamage 1");
            Assert.Equal(24f, H.Player.GetHealth());
        }

        [Fact]
        public void EffectsStandWhileTheirNeedIsEmpty()
        {
            Needs.Thirst = 0f;
            Run("wait 1");
            Assert.Contains("effects: Dehydrated" + Environment.NewLine, H.Status());
            Run("give MeadHealthMinor", "use MeadHealthMinor", "wait 1");
            Assert.Contains("effects: " + Environment.NewLine, H.Status());
        }

        [Fact]
        public void WarningRepeatsEveryIntervalAndAtOnceAfterARecovery()
        {
            Needs.Hunger = 0f;
            Run("set god on", "wait 5");
            // God mode keeps the character alive while it starves; the prefix checks that the
            // warning goes to the top-left spot.
            Assert.Equal(1, Count("[TopLeft] You are starving! Eat something."));
            Run("wait 30");
            Assert.Equal(2, Count("You are starving!"));
            // Eating lifts hunger off zero, which re-arms the warning, so emptying it again warns
            // within one second instead of waiting a full interval.
            Run("give CookedMeat", "use CookedMeat", "wait 1");
            Needs.Hunger = 0f;
            Run("wait 1");
            Assert.Equal(3, Count("You are starving!"));
        }

        [Fact]
        public void ExhaustionHoldsStaminaEmptyAndBlocksRunningUntilEnergyReturns()
        {
            Needs.Energy = 0f;
            Run("set run on", "wait 1");
            Assert.Contains("stamina 0.0  running no", H.Status());

            Needs.Energy = 50f;
            // One tenth of a second with energy back at 50 is enough to run again.
            Run("wait 0.1");
            Assert.True(H.Player.IsRunning());
        }

        [Fact]
        public void AcceptedFoodRestoresHungerAndRefusedFoodChangesNothing()
        {
            Needs.Hunger = 50f;
            Run("give CookedMeat 2", "use CookedMeat");
            Assert.Equal(80f, Needs.Hunger);
            // The second piece is refused: hunger stays at 80 and one piece of the two is left.
            Run("use CookedMeat");
            Assert.Equal(80f, Needs.Hunger);
            Assert.Contains("CookedMeat x1", H.Status());
        }

        [Fact]
        public void DrinksRestoreThirstAndFoodDoesNot()
        {
            Needs.Hunger = Needs.Thirst = 50f;
            Run("give MeadHealthMinor", "use MeadHealthMinor", "give Raspberry", "use Raspberry");
            Assert.Equal(90f, Needs.Thirst);
            // Mead adds 40 thirst; the raspberry adds 30 hunger and leaves thirst at 90.
            Assert.Equal(80f, Needs.Hunger);
        }

        [Fact]
        public void WaterSkinHasARecipeDrinksAChargeAndRefillsOnlyInWater()
        {
            Piece.Requirement needs = ObjectDB.instance.m_recipes.Single(r => r.m_item.gameObject.name == "WaterSkin").m_resources.Single();
            Assert.Equal(("LeatherScraps", 4), (needs.m_resItem.gameObject.name, needs.m_amount));

            Needs.Thirst = 10f;
            Run("give WaterSkin", "use WaterSkin");
            // One charge adds 25 thirst, from 10 to 35, and leaves four of five charges.
            Assert.Equal(35f, Needs.Thirst);
            Assert.Contains("WaterSkin 4/5 charges", H.Status());

            Run("use WaterSkin", "use WaterSkin", "use WaterSkin", "use WaterSkin", "use WaterSkin");
            // Four uses empty the skin, so only the fifth shows the empty message.
            Assert.Equal(1, Count("[Center] Your water skin is empty"));
            Run("set water on", "use WaterSkin");
            Assert.Contains("WaterSkin 5/5 charges", H.Status());
            Assert.Equal(1, Count("[TopLeft] You fill your water skin"));
        }

        [Fact]
        public void StandingInWaterFillsEverySkinSilentlyWhenAutoRefillIsOn()
        {
            Run("give WaterSkin 2");
            // Zero durability shows as zero charges in the status line.
            foreach (ItemDrop.ItemData item in H.Player.GetInventory().GetAllItems()) item.m_durability = 0f;
            Run("config AutoRefillInWater false", "set water on", "wait 1");
            Assert.Contains("WaterSkin 0/5 charges, WaterSkin 0/5 charges", H.Status());
            Run("config AutoRefillInWater true", "wait 1");
            Assert.Contains("WaterSkin 5/5 charges, WaterSkin 5/5 charges", H.Status());
            // Covers both the fill message and any other text with "fill" in it.
            Assert.DoesNotContain("fill", Output.ToString());
        }

        [Fact]
        public void DrinkKeyDrinksInWaterWithACooldownAndIsIgnoredWhileBusy()
        {
            Needs.Thirst = 50f;
            Run("wait 2", "set water on", "key G");
            // Precision 0 compares the values rounded to whole numbers, so the small drain between
            // steps does not matter.
            Assert.Equal(60f, Needs.Thirst, 0);
            Assert.Equal(1, Count("[TopLeft] You drink from the water"));

            // The second press falls inside the cooldown; the two-second wait lets it pass, so
            // later presses are held back only by the busy flags, the modifier keys or the
            // disabled setting.
            Run("key G", "wait 2");
            foreach (string flag in new[] { "chat", "console", "map", "placemode" })
                Run("set " + flag + " on", "key G", "set " + flag + " off");
            Run("key G LeftControl", "key G RightAlt", "config DrinkFromWaterEnabled false", "key G", "config DrinkFromWaterEnabled true");
            Assert.Equal(60f, Needs.Thirst, 0);

            Run("set water off", "key G");
            Assert.Contains("[Center] Stand in water to drink", Output.ToString());
            Run("set water on", "key G");
            // A press while standing in water drinks again and adds ten more thirst.
            Assert.Equal(70f, Needs.Thirst, 0);
        }

        [Fact]
        public void WakingRestoresEnergyWhenSleepFullRestoreIsOn()
        {
            Needs.Energy = 30f;
            Run("sleep", "wait 1", "wake");
            Assert.Equal(100f, Needs.Energy);
            Assert.Contains("[TopLeft] You wake up fully rested", Output.ToString());

            Needs.Energy = 30f;
            // Sleeping and waking with no wait in between leave energy at exactly 30 when the
            // setting is off.
            Run("config SleepFullRestore false", "sleep", "wake", "config SleepFullRestore true");
            Assert.Equal(30f, Needs.Energy);
        }

        [Fact]
        public void DeathGivesTheRespawnFullNeedsOnlyWithResetOnDeath()
        {
            Needs.Thirst = 40f;
            Run("save");
            Needs.Hunger = 0f;
            // Health falls by one each second at empty hunger, so thirty seconds are enough to
            // kill the character.
            Run("wait 30");
            Assert.True(H.Player.IsDead());
            Run("reload", "wait 0.1");
            Assert.Equal(new[] { 100, 100, 100 }, Rounded());

            // Damage kills the character at once; with ResetOnDeath off, the reload brings back
            // the thirst of 40 saved earlier.
            Run("config ResetOnDeath false", "damage 100", "reload", "wait 0.1", "config ResetOnDeath true");
            Assert.Equal(40f, Needs.Thirst, 0);
        }

        [Fact]
        public void SavedNeedsComeBackAfterAReloadAndANewCharacterStartsFull()
        {
            Needs.Hunger = 11f;
            Needs.Thirst = 22f;
            Needs.Energy = 33f;
            Run("save", "reload", "wait 0.1");
            Assert.Equal(new[] { 11, 22, 33 }, Rounded());
            H.NewCharacter();
            Run("wait 0.1");
            Assert.Equal(new[] { 100, 100, 100 }, Rounded());
        }

        [Fact]
        public void PanelShowsEasingBarsPulsesWhenLowAndFollowsItsSettings()
        {
            Needs.Energy = 22f;
            Run("wait 0.1");
            // At 22 percent the bar has only eased from 1.00 to 0.65 after a tenth of a second,
            // and it pulses because 22 is below the LowWarningPercent of 25.
            Assert.Matches(@"Hunger +100%  bar 1\.00\s+Thirst +100%  bar 1\.00\s+Energy +22%  bar 0\.65  pulsing", H.Status());

            Run("config ShowPercentages false", "config HudScale 2", "wait 0.1");
            Assert.EndsWith("size 158x80 scale 2.00", H.Panel());
            Run("config ShowPercentages true", "config HudScale 1", "config HudEnabled false", "wait 0.1");
            Assert.Equal("panel: hidden", H.Panel());
            Run("config HudEnabled true", "damage 100", "wait 0.1");
            // A dead character hides the panel even with HudEnabled on.
            Assert.Equal("panel: hidden", H.Panel());
        }

        [Fact]
        public void PanelSitsBesideTheHealthGroupAsPlacementAndTheFreeSpaceAllow()
        {
            // Each placement check waits 0.6 seconds before the panel position is asserted.
            Run("wait 0.6");
            Assert.StartsWith("panel: shown at (-771, -520)", H.Panel());
            Run("config Placement AboveHealth", "config HudOffsetX 5", "config HudOffsetY -3", "wait 0.6");
            // The offsets (5, -3) move the above-health spot of (-930, -212) to (-925, -215).
            Assert.StartsWith("panel: shown at (-925, -215)", H.Panel());
            Run("config Placement Auto", "config HudScale 4", "wait 0.6", "config HudScale 1", "config HudOffsetX 0", "config HudOffsetY 0");
            // At scale 4, Auto puts the panel at the same point AboveHealth used, with the offsets
            // still in place.
            Assert.StartsWith("panel: shown at (-925, -215)", H.Panel());

            Hud.instance.m_staminaBar2Root.localPosition = new Vector3(-700f, -500f, 0f);
            Run("wait 0.6");
            // The bar is moved again before the assert, so the position checked is the one chosen
            // while the bar sat at (-700, -500).
            Hud.instance.m_staminaBar2Root.localPosition = new Vector3(-200f, -480f, 0f);
            Assert.StartsWith("panel: shown at (-930, -212)", H.Panel());

            RectTransform[] group = { Hud.instance.m_healthPanel, Hud.instance.m_foodBarRoot, Hud.instance.m_gpRoot };
            foreach (RectTransform r in group) r.gameObject.SetActive(false);
            Run("wait 0.6");
            // The groups are turned back on before the assert, so later tests see the normal HUD.
            foreach (RectTransform r in group) r.gameObject.SetActive(true);
            Assert.StartsWith("panel: shown at (-640, -510)", H.Panel());
        }
    }
}
