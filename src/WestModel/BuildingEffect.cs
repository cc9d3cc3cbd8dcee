/*
 * Runs a building's area effect, configured once from its level data and driven by Tick with
 * elapsed time. While idle, Tick looks for any qualifying character in the trigger area and either
 * fires at once or starts a delay. Once fired, each Tick applies damage-over-time and slow to
 * every qualifying character in the effect area and counts down the lifetime. At 0 the building is
 * force-destroyed. CharactersInTrigger is scratch state that GetTroopsInArea rewrites.
 */
using System;
using System.Collections.Generic;

namespace WestModel {
    public class BuildingEffect {

        BuildingModel building;
        /// <summary>
        /// triggered marks the active phase. Both countdowns use deltaTime units; 0 means no delay
        /// is running, or the lifetime has run out.
        /// </summary>
        bool triggered;
        long triggerDelayCountdown;
        long triggerLifetimeCountdown;

        public BuildingEffect(BuildingModel building) {
            this.building = building;
            this.CharactersInTrigger = new List<CharacterModel>();
            var data = building.LevelData;
            Passable = data.GetEffectParamBool("passable");
            TriggerOnTop = data.GetEffectParamBool("trigger_on_top");
            TriggerRange = data.GetEffectParamInt("trigger_range");
            TriggerDelay = data.GetEffectParamInt("trigger_delay");
            TriggerAttacker = data.GetEffectParamBool("trigger_attacker");
            TriggerDefender = data.GetEffectParamBool("trigger_defender");
            TriggerLifetime = data.GetEffectParamInt("trigger_lifetime");
            EffectAttacker = data.GetEffectParamBool("effect_attacker");
            EffectDefender = data.GetEffectParamBool("effect_defender");
            EffectOnTop = data.GetEffectParamBool("effect_on_top");
            EffectRange = data.GetEffectParamInt("effect_range");
            EffectDps = data.GetEffectParamInt("effect_dps");
            EffectDpsDuration = data.GetEffectParamInt("effect_dps_duration");
            EffectDpsFalloff = data.GetEffectParamBool("effect_dps_falloff");
            EffectSlow = data.GetEffectParamInt("effect_slow");
            // Clamped to -100..100, e.g. 150 becomes 100 and -250 becomes -100.
            EffectSlow = Math.Min(Math.Max(-100, EffectSlow), 100);
            EffectSlowDuration = data.GetEffectParamInt("effect_slow_duration");
        }

        /// <summary>
        /// Rewritten by every GetTroopsInArea call, so what it holds depends on which check in Tick
        /// ran last.
        /// </summary>
        public List<CharacterModel> CharactersInTrigger { get; private set; }
        public bool Passable { get; private set; }
        public bool TriggerOnTop { get; private set; }
        public int TriggerRange { get; private set; }
        public int TriggerDelay { get; private set; }
        public bool TriggerAttacker { get; private set; }
        public bool TriggerDefender { get; private set; }
        public int TriggerLifetime { get; private set; }

        public bool EffectAttacker { get; private set; }
        public bool EffectDefender { get; private set; }
        public bool EffectOnTop { get; private set; }
        public int EffectRange { get; private set; }

        public int EffectDps { get; private set; }
        public int EffectDpsDuration { get; private set; }
        public bool EffectDpsFalloff { get; private set; }

        public int EffectSlow { get; private set; }
        public int EffectSlowDuration { get; private set; }

        public void Tick(long deltaTime) {
            // Stops at the first qualifying character, since only presence matters here.
            var triggerInRange = GetTroopsInArea(TriggerOnTop, TriggerRange, TriggerDefender, TriggerAttacker, false);
            // Fires only from idle with no delay running. With TriggerDelay 0, the effect fires
            // and is applied in this same Tick.
            if (!triggered && triggerDelayCountdown == 0 && triggerInRange) {
                if (TriggerDelay > 0) {
                    triggerDelayCountdown = TriggerDelay;
                    building.NotifyChange("EffectTriggerCountDownStarted");
                }
                else {
                    TriggerEffect();
                }
            }
            if (triggerDelayCountdown > 0) {
                // Clamped so an overshooting deltaTime lands exactly on 0 and fires; a negative
                // value would fail both this check and the idle check above.
                triggerDelayCountdown = Math.Max(0, triggerDelayCountdown - deltaTime);
                if (triggerDelayCountdown == 0) {
                    TriggerEffect();
                }
            }
            if (triggered) {
                // Replaces the trigger-check result with every qualifying character in the effect
                // area.
                GetTroopsInArea(EffectOnTop, EffectRange, EffectDefender, EffectAttacker, true);
                for (int i = 0; i < CharactersInTrigger.Count; i++) {
                    building.NotifyChange("EffectTroops");
                    if (EffectDps > 0) {
                        var dps = EffectDps;
                        // Falloff measures distance from the building centre, so on-top effects,
                        // whose targets stand on the footprint, skip it.
                        if (!EffectOnTop && EffectDpsFalloff) {
                            dps = CalculateFalloff(CharactersInTrigger[i], dps);
                        }
                        CharactersInTrigger[i].SetDpsEffect(dps, EffectDpsDuration);
                    }
                    if (EffectSlow != 0) {
                        CharactersInTrigger[i].SetSlowEffect(EffectSlow, EffectSlowDuration);
                    }
                }
                if (triggerLifetimeCountdown > 0) {
                    triggerLifetimeCountdown = Math.Max(0, triggerLifetimeCountdown - deltaTime);
                }
                // A TriggerLifetime of 0 leaves this at 0 right after firing, so the effect is
                // applied for a single Tick before destruction.
                if (triggerLifetimeCountdown == 0) {
                    building.ForceDestroy();
                    triggered = false;
                }
            }
        }

        void TriggerEffect() {
            triggered = true;
            triggerLifetimeCountdown = TriggerLifetime;
            building.NotifyChange("EffectTriggered");
        }

        /// <summary>
        /// Scales value linearly from full at the centre toward 0 at EffectRange, e.g. range 4,
        /// distance 1, value 100 gives (1 - 1/4) * 100 = 75. Outside the range, or with a
        /// non-positive range, value is returned unchanged.
        /// </summary>
        int CalculateFalloff(CharacterModel character, int value) {
            var buildingPosition = new FixedVec2((FixedPoint)building.CenterPosition.x, (FixedPoint)building.CenterPosition.y);
            var characterPosition = new FixedVec2((FixedPoint)character.GridPosition.x, (FixedPoint)character.GridPosition.y);
            var distance = FixedVec2.Distance(characterPosition, buildingPosition);
            if (distance < (FixedPoint)EffectRange && EffectRange > 0) {
                var percentage = (FixedPoint)1 - distance / (FixedPoint)EffectRange;
                var effectValue = percentage * (FixedPoint)value;
                return (int)effectValue;
            }
            else {
                return value;
            }
        }

        /// <summary>
        /// Defenders are characters with Attacker false. With onTop, a character counts when its
        /// cell lies in the footprint, left/top inclusive and right/bottom exclusive; otherwise its
        /// distance from the centre must be at most range. With getAll false the scan stops at the
        /// first hit.
        /// </summary>
        bool GetTroopsInArea(bool onTop, int range, bool defenders, bool attackers, bool getAll) {
            CharactersInTrigger.Clear();
            var characters = building.Town.Characters;
            var left = new FixedPoint(building.GridPosition.x);
            var top = new FixedPoint(building.GridPosition.y);
            var right = new FixedPoint(building.GridPosition.x + building.GridSize.x);
            var bottom = new FixedPoint(building.GridPosition.y + building.GridSize.y);
            var position = new FixedVec2(new FixedPoint(building.CenterPosition.x), new FixedPoint(building.CenterPosition.y));
            for (int i = 0; i < characters.Count; i++) {
                var character = characters[i];
                var x = new FixedPoint(character.GridPosition.x);
                var y = new FixedPoint(character.GridPosition.y);
                if (onTop && x >= left && x < right && y >= top && y < bottom) {
                    if ((defenders && !character.Attacker) || (attackers && character.Attacker)) {
                        CharactersInTrigger.Add(character);
                        if (!getAll) {
                            break;
                        }
                    }
                }
                if (!onTop && FixedVec2.Distance(position, new FixedVec2(x, y)) <= (FixedPoint)range) {
                    if ((defenders && !character.Attacker) || (attackers && character.Attacker)) {
                        CharactersInTrigger.Add(character);
                        if (!getAll) {
                            break;
                        }
                    }
                }
            }
            return CharactersInTrigger.Count > 0;
        }
    }
}
