using System;
using BepInEx;
using UnityEngine;

namespace SurvivalNeeds
{
    /// <summary>
    /// Drives the needs: decay, status effects, starvation, warnings, water-skin refill and
    /// drinking from water. Update also runs while no player exists, so every
    /// Player-dependant step is guarded inside Update.
    /// </summary>
    public class NeedsController : MonoBehaviour
    {
        public static NeedsController Instance;

        private Player _tracked;
        private float _tick;
        private bool _resting;
        private int _comfort;
        private NeedsHud _hud;
        private bool _hudFailed;

        /// <summary>True while the player is sitting, resting in a bed or attached to a seat and
        /// therefore actually recovering energy.</summary>
        public static bool Resting => Instance != null && Instance._resting;

        /// <summary>Current comfort bonus awarded while <see cref="Resting"/>.</summary>
        public static int Comfort => Instance != null ? Instance._comfort : 0;

        private void Awake() { Instance = this; }

        private void Update()
        {
            Player p = Player.m_localPlayer;
            EnsureHud();

            if (p == null) { _tracked = null; return; }

            // A different Player object means a new character or a reloaded world, so needs are
            // reloaded from it and the per-character timers are reset rather than carried over.
            if (p != _tracked)
            {
                _tracked = p;
                Needs.LoadFrom(p);
                _tick = 0f;
                _resting = false;
            }

            // Nothing should drain while the player cannot act: the intro and while dead.
            if (p.IsDead() || p.InIntro()) return;

            float dt = Time.deltaTime;
            if (dt <= 0f) return;

            // The drain is defined as full to empty over *Minutes.
            Needs.Hunger -= dt * 100f / (Cfg.HungerMinutes.Value * 60f);
            Needs.Thirst -= dt * 100f / (Cfg.ThirstMinutes.Value * 60f);

            // Energy only drains while awake and not recovering in a bed or on a seat.
            if (!p.IsSleeping() && !_resting)
            {
                // With EnergyMinutes at 60 this is 100 / 3600 ≈ 0.028 points per second,
                // multiplied by SprintEnergyMultiplier while running.
                float drain = dt * 100f / (Cfg.EnergyMinutes.Value * 60f);
                if (p.IsRunning()) drain *= Cfg.SprintEnergyMultiplier.Value;
                Needs.Energy -= drain;
            }
            Needs.Clamp();

            // Once-a-second work.
            _tick += dt;
            int steps = 0;
            // At most five one-second steps are caught up in a frame, so a long stall cannot apply
            // a burst of starvation damage.
            while (_tick >= 1f && steps++ < 5)
            {
                _tick -= 1f;
                Second(p);
            }
            // After the five-step cap, any remaining backlog is dropped rather than carried into
            // later frames.
            if (_tick > 1f) _tick = 0f;

            HandleDrinkKey(p);
        }

        private void EnsureHud()
        {
            if (_hud != null || _hudFailed) return;
            if (Hud.instance == null || Hud.instance.m_rootObject == null) return;

            try { _hud = NeedsHud.Create(Hud.instance); }
            catch (Exception e) { Plugin.Warn("HUD creation failed: " + e); _hudFailed = true; }
        }

        private void Second(Player p)
        {
            // Comfort is re-read every second, and the gain is at least RestEnergyPerTick. For
            // example, comfort 3 with RestEnergyPerTick 0.5 adds 1.5 energy per second.
            _resting = CheckResting(p, out _comfort);
            if (_resting)
                Needs.Energy += Mathf.Max(1, _comfort) * Cfg.RestEnergyPerTick.Value;
            bool starving = Needs.Hunger <= 0f;
            bool dehydrated = Needs.Thirst <= 0f;

            // Damage repeats every second while either need sits at zero. God mode is exempt.
            if ((starving || dehydrated) && Cfg.StarvationDamage.Value > 0f && !p.InGodMode())
            {
                HitData hit = new HitData();
                hit.m_damage.m_damage = Cfg.StarvationDamage.Value;
                hit.m_point = p.transform.position;
                hit.m_dir = Vector3.zero;
                hit.m_hitType = HitData.HitType.Undefined;
                p.ApplyDamage(hit, true, false);
            }

            NeedEffects.Sync(p, NeedEffects.StarvingHash, starving);
            NeedEffects.Sync(p, NeedEffects.DehydratedHash, dehydrated);
            NeedEffects.Sync(p, NeedEffects.ExhaustedHash, Needs.Exhausted);

            if (starving || dehydrated || Needs.Exhausted)
            {
                if (Time.time - _lastWarning >= Cfg.WarningInterval.Value)
                {
                    _lastWarning = Time.time;
                    string msg;
                    if (starving && dehydrated) msg = "You are starving and dehydrated!";
                    else if (starving) msg = "You are starving! Eat something.";
                    else if (dehydrated) msg = "You are dehydrated! Find water.";
                    else msg = "You are exhausted! Rest or sleep.";
                    p.Message(MessageHud.MessageType.TopLeft, msg);
                }
            }
            else
            {
                // Re-arms the warning so it shows at once the next time a need empties, instead of
                // waiting out WarningInterval.
                _lastWarning = -9999f;
            }

            if (Cfg.AutoRefillInWater.Value && WaterSkin.InWater(p)) WaterSkin.RefillAll(p, auto: true);

            // Clamps after the rest gain so that values above 100 are never saved.
            Needs.Clamp();
            Needs.Save(p);
        }

        /// <summary>Resting requires sitting, being in a bed or being attached to a seat such
        /// as a chair while the rested or resting effect is active; the resulting comfort level
        /// drives the recovery.</summary>
        private static bool CheckResting(Player p, out int comfort)
        {
            comfort = 0;
            // Being attached to a ship is excluded, so standing at the helm does not count as
            // resting.
            bool recovering = p.IsSitting() || p.InBed() || (p.IsAttached() && !p.IsAttachedToShip());
            if (!recovering) return false;

            SEMan se = p.GetSEMan();
            if (se == null) return false;
            // Sitting alone is not enough. The rested or resting status effect must already be
            // active.
            if (!se.HaveStatusEffect(SEMan.s_statusEffectRested) && !se.HaveStatusEffect(SEMan.s_statusEffectResting)) return false;

            comfort = p.GetComfortLevel();
            // Falls back through two sources and then to 1, so comfort is always at least 1
            // whenever this returns true.
            if (comfort <= 0) comfort = SE_Rested.CalculateComfortLevel(p);
            if (comfort <= 0) comfort = 1;
            return true;
        }

        private void HandleDrinkKey(Player p)
        {
            if (!Cfg.DrinkFromWaterEnabled.Value) return;
            if (!Cfg.DrinkFromWaterKey.Value.IsDown()) return;
            if (!CanUseKeys(p)) return;
            if (Time.time - _lastSip < Cfg.DrinkFromWaterCooldown.Value) return;
            if (!WaterSkin.InWater(p)) { p.Message(MessageHud.MessageType.Center, "Stand in water to drink"); return; }

            // The cooldown starts only after a sip succeeds. A failed attempt outside water leaves
            // the player free to retry at once.
            _lastSip = Time.time;
            Needs.Thirst += Cfg.DrinkFromWaterAmount.Value;
            Needs.Clamp();
            Needs.Save(p);
            WaterSkin.PlayDrinkEffects(p);
            p.Message(MessageHud.MessageType.TopLeft, "You drink from the water", 0, Icons.Thirst);
        }

        private static bool CanUseKeys(Player p)
        {
            if (p.IsDead() || p.InPlaceMode()) return false;
            if (Chat.instance != null && Chat.instance.HasFocus()) return false;
            if (Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible()
                || InventoryGui.IsVisible() || Minimap.IsOpen() || StoreGui.IsVisible()) return false;

            // Modifier shortcuts must not consume the same typed input.
            var input = BepInEx.UnityInput.Current;
            // A held Ctrl or Alt means the key press belongs to some other shortcut, so the drink
            // action ignores it.
            if (input.GetKey(KeyCode.LeftControl) || input.GetKey(KeyCode.RightControl)
                || input.GetKey(KeyCode.LeftAlt) || input.GetKey(KeyCode.RightAlt)) return false;
            return true;
        }

        public void OnPlayerDied(Player p)
        {
            if (!Cfg.ResetOnDeath.Value) return;
            Needs.SetAll(100f);
            // Saved immediately so that the stored values already hold the refill.
            Needs.Save(p);
            Needs.ResetPending = true;
        }

        /// <summary>
        /// Starts far in the past, so the first warning and the first sip are never held back by
        /// the interval or the cooldown.
        /// </summary>
        private float _lastWarning = -9999f;
        private float _lastSip = -9999f;
    }
}
