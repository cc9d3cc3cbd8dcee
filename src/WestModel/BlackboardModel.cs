/*
 * Keeps game progress as three stores keyed by dot-separated strings: boolean unlock flags,
 * boolean toggle flags and integer counters. The write methods reject keys containing '*' or '?',
 * store the value, then raise BlackboardChanged with the entry type and key. Readers either look
 * up one exact key or match a pattern against every stored key, segment by segment, and fold the
 * matching values into all/any, max, min or sum results. GetBooleanValues and GetCounterValues
 * repeat the same matching loop.
 */
using System;
using System.Collections.Generic;
using Drill;

namespace WestModel {
    public class BlackboardModel : DrillModelObject {

        /// <summary>
        /// Counter keys share the Counter.&lt;item&gt;.Collected shape, so a query such as
        /// Counter.?.Collected gathers all collection counts at once.
        /// </summary>
        public const string CounterCoinsCollected = "Counter.Coins.Collected";
        public const string CounterGoodsCollected = "Counter.Goods.Collected";
        public const string CounterSteelCollected = "Counter.Steel.Collected";
        public const string CounterDiamondsCollected = "Counter.Diamonds.Collected";
        public const string CounterCardsCollected = "Counter.Cards.Collected";
        public const string CounterBasicPacksCollected = "Counter.BasicPacks.Collected";
        public const string CounterSilverPacksCollected = "Counter.SilverPacks.Collected";
        public const string CounterMysteryPacksCollected = "Counter.MysteryPacks.Collected";
        public const string CounterGunslingersCollected = "Counter.Gunslingers.Collected";
        public const string CounterTinmenCollected = "Counter.Tinmen.Collected";
        public const string CounterFortyNinersCollected = "Counter.FortyNiners.Collected";
        public const string CounterWranglersCollected = "Counter.Wranglers.Collected";
        public const string CounterBigfootsCollected = "Counter.Bigfoots.Collected";
        public const string CounterGatlingGunsCollected = "Counter.GatlingGuns.Collected";
        public const string CounterShamansCollected = "Counter.Shamans.Collected";
        public const string CounterMercenariesCollected = "Counter.Mercenaries.Collected";
        public const string CounterRangersCollected = "Counter.Rangers.Collected";
        public const string CounterLegendaryMerged = "Counter.Legendary.Merged";
        public const string CounterTownCardsActivated = "Counter.TownCards.Activated";
        public const string CounterPVEWins = "Counter.PVEWins";
        public const string CounterPVPWins = "Counter.PVPWins";
        public const string CounterDefends = "Counter.Defends";
        public const string CounterGetRaided = "Counter.GetRaided";
        public const string CounterCattleLiberated = "Counter.CattleLiberated";
        public const string CounterOreLiberated = "Counter.OreLiberated";
        public const string CounterOutlawKills = "Counter.OutlawKills";
        public const string CounterRemoveVegetation = "Counter.RemoveVegetation";
        public const string CounterRevealMap = "Counter.RevealeMap";
        public const string CounterConnectRailroad = "Counter.ConnectRailroad";
        public const string CounterJoinPosse = "Counter.JoinPosse";

        public BlackboardModel() {
            UnlockValues = new Dictionary<string, bool>();
            ToggleValues = new Dictionary<string, bool>();
            CounterValues = new Dictionary<string, int>();
        }

        /// <summary>
        /// Raised by every write method after the value is stored, with the entry type and the
        /// exact key.
        /// </summary>
        public event BlackboardChangedHandler BlackboardChanged;
        /// <summary>
        /// The stores are publicly mutable; entries changed directly skip the wildcard check and
        /// raise no BlackboardChanged.
        /// </summary>
        public Dictionary<string, bool> UnlockValues { get; private set; }
        public Dictionary<string, bool> ToggleValues { get; private set; }
        public Dictionary<string, int> CounterValues { get; private set; }

        private void NotifyChange(BlackboardEntryType type, string key) {
            // Copying the delegate before the null check means a handler removed between the check
            // and the call can't cause a null invocation.
            var handler = BlackboardChanged;
            if (handler != null) {
                handler(type, key);
            }
        }

        public override void Initialize() {
            base.Initialize();
        }

        /// <summary>
        /// Exact-key lookup with no wildcard handling; a missing key leaves result false, so unset
        /// toggles read as off.
        /// </summary>
        public bool IsToggleOn(string toggleKey) {
            var result = false;
            ToggleValues.TryGetValue(toggleKey, out result);
            return result;
        }

        /// <summary>
        /// Returns true when no key matches, because AreAllBooleanValues finds no false value to
        /// reject.
        /// </summary>
        public bool IsToggleAll(string toggleKey) {
            return AreAllBooleanValues(toggleKey, ToggleValues);
        }

        public bool IsToggleAny(string toggleKey) {
            return IsAnyBooleanValue(toggleKey, ToggleValues);
        }

        public bool IsUnlocked(string unlockKey) {
            var result = false;
            UnlockValues.TryGetValue(unlockKey, out result);
            return result;
        }

        public bool IsUnlockedAll(string unlockKey) {
            return AreAllBooleanValues(unlockKey, UnlockValues);
        }

        public bool IsUnlockedAny(string unlockKey) {
            return IsAnyBooleanValue(unlockKey, UnlockValues);
        }

        /// <summary>
        /// Compares each stored key with the pattern one dot-separated segment at a time: '?'
        /// accepts any single segment, '*' accepts that segment and all after it, and any other
        /// segment must be equal. Only the segments both keys have are compared, so a length
        /// difference never rejects a key. For example, A.?.C matches A.B.C but not A.B.D, and A.?
        /// also matches A.B.C because its third segment is never checked.
        /// </summary>
        private List<bool> GetBooleanValues(string key, Dictionary<string, bool> dictionary) {
            var values = new List<bool>();
            var splittedKey = key.Split('.');
            foreach (var pair in dictionary) {
                var match = true;
                var splittedPairKey = pair.Key.Split('.');
                for (int i = 0; i < splittedPairKey.Length && i < splittedKey.Length; i++) {
                    if (splittedKey[i] == "*") {
                        break;
                    } else if (splittedKey[i] == "?") {
                        continue;
                    } else if (splittedKey[i] != splittedPairKey[i]) {
                        match = false;
                        break;
                    }
                }
                if (match) {
                    values.Add(pair.Value);
                }
            }
            return values;
        }

        /// <summary>
        /// True when nothing matches; one false among the matches makes it false.
        /// </summary>
        private bool AreAllBooleanValues(string key, Dictionary<string, bool> dictionary) {
            var values = GetBooleanValues(key, dictionary);
            foreach (var value in values) {
                if (!value) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// False when nothing matches; one true match is enough.
        /// </summary>
        private bool IsAnyBooleanValue(string key, Dictionary<string, bool> dictionary) {
            var values = GetBooleanValues(key, dictionary);
            foreach (var value in values) {
                if (value) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same pattern rules as GetBooleanValues. The values come back without their keys.
        /// Counter.?.Collected yields every collection count and also Counter.PVEWins, whose two
        /// segments are both satisfied, but not Counter.Legendary.Merged.
        /// </summary>
        public List<int> GetCounterValues(string counterKey) {
            var counters = new List<int>();
            var splittedkey = counterKey.Split('.');
            foreach (var pair in CounterValues) {
                var match = true;
                var splittedPair = pair.Key.Split('.');
                for (int i = 0; i < splittedPair.Length && i < splittedkey.Length; i++) {
                    if (splittedkey[i] == "*") {
                        break;
                    } else if (splittedkey[i] == "?") {
                        continue;
                    } else if (splittedkey[i] != splittedPair[i]) {
                        match = false;
                        break;
                    }
                }
                if (match) {
                    counters.Add(pair.Value);
                }
            }
            return counters;
        }

        public int GetMaxCounterValue(string counterKey) {
            var values = GetCounterValues(counterKey);
            // Starting from 0 means an empty match returns 0 and negative counters never lower the
            // result, e.g. -3 and -1 give 0.
            var maxValue = 0;
            foreach (var value in values) {
                maxValue = value > maxValue ? value : maxValue;
            }
            return maxValue;
        }

        public int GetMinCounterValue(string counterKey) {
            var values = GetCounterValues(counterKey);
            // Starting from Int32.MaxValue means an empty match returns Int32.MaxValue rather than
            // 0.
            var minValue = Int32.MaxValue;
            foreach (var value in values) {
                minValue = value < minValue ? value : minValue;
            }
            return minValue;
        }

        public int GetSumCounterValue(string counterKey) {
            var values = GetCounterValues(counterKey);
            var sumValue = 0;
            foreach (var value in values) {
                sumValue += value;
            }
            return sumValue;
        }

        public int GetCounter(string counterKey, int defaultValue = 0) {
            var result = defaultValue;
            // TryGetValue overwrites result with 0 on a miss, so the default has to be assigned
            // again. For example, GetCounter("x", 5) on an unset key returns 5.
            if (!CounterValues.TryGetValue(counterKey, out result)) {
                result = defaultValue;
            }
            return result;
        }

        /// <summary>
        /// Tells an unset counter apart from one stored as 0, which GetCounter alone can't do.
        /// </summary>
        public bool HasCounter(string counterKey) {
            return CounterValues.ContainsKey(counterKey);
        }

        public void SetToggle(string toggleKey) {
            // Rejects '*' or '?' anywhere in the key, not only as a whole segment, so keys stored
            // through the write methods never contain characters the matcher treats as wildcards.
            if (toggleKey.Contains("*") || toggleKey.Contains("?")) {
                throw new Exception("Cannot set toggle with wildcard key");
            }
            ToggleValues[toggleKey] = true;
            NotifyChange(BlackboardEntryType.Toggle, toggleKey);
        }

        public void ClearToggle(string toggleKey) {
            if (toggleKey.Contains("*") || toggleKey.Contains("?")) {
                throw new Exception("Cannot clear toggle with wildcard key");
            }
            // Stores false instead of removing the key, so a cleared toggle still matches in
            // IsToggleAll and IsToggleAny.
            ToggleValues[toggleKey] = false;
            NotifyChange(BlackboardEntryType.Toggle, toggleKey);
        }

        public void Unlock(string unlockKey) {
            if (unlockKey.Contains("*") || unlockKey.Contains("?")) {
                throw new Exception("Cannot set unlock with wildcard key");
            }
            UnlockValues[unlockKey] = true;
            NotifyChange(BlackboardEntryType.Unlock, unlockKey);
        }

        public void SetCounter(string counterKey, int value) {
            if (counterKey.Contains("*") || counterKey.Contains("?")) {
                throw new Exception("Cannot set counter with wildcard key");
            }
            // Overwrites any earlier value and notifies even when the value is unchanged.
            CounterValues[counterKey] = value;
            NotifyChange(BlackboardEntryType.Counter, counterKey);
        }

        public void IncreaseCounter(string counterKey, int amount = 1) {
            if (counterKey.Contains("*") || counterKey.Contains("?")) {
                throw new Exception("Cannot increase counter with wildcard key");
            }
            // An unset key starts from 0, so the first increase stores amount. SetCounter already
            // notifies and the next line notifies again, so listeners get two Counter events per
            // increase.
            SetCounter(counterKey, GetCounter(counterKey, 0) + amount);
            NotifyChange(BlackboardEntryType.Counter, counterKey);
        }

        public override bool IsValid() {
            return true;
        }
    }
}
