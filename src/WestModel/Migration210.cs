/*
 * Resets replays, records past posse membership, and maps bought bundle boosters to the single
 * boosters they now stand for before deleting the bundle entries.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class Migration210 : DrillModelMigration
    {
        public Migration210()
        {
            Version = "2.1.0";
        }

        /// <summary>
        /// HasBeenInPosse is only ever set here, never cleared, so a player without a posse id
        /// keeps the stored value.
        /// </summary>
        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Reset replays
            player.ResetReplays();

            // If player has posse id now, set "has been in posse" to true
            if (!string.IsNullOrEmpty(player.GetPosseId()))
                player.HasBeenInPosse = true;

            // Move bought pack bundles to their new equivalents
            for (int i = 0; i < (player.BoughtBoosters?.Count ?? 0); i++)
            {
                // Count is read again on each pass, so appended entries are also visited; they are
                // not bundle types, so nothing more is added. The Contains checks keep one entry
                // per replacement: StarterBundle plus StarterBundle2 yield a single ExtraDraw.
                var boughtType = player.BoughtBoosters[i];
                if (boughtType == BoosterType.SilverPackBundle && !player.BoughtBoosters.Contains(BoosterType.SilverPack))
                    player.BoughtBoosters.Add(BoosterType.SilverPack);

                if (boughtType == BoosterType.StarterBundle && !player.BoughtBoosters.Contains(BoosterType.ExtraDraw))
                    player.BoughtBoosters.Add(BoosterType.ExtraDraw);

                if (boughtType == BoosterType.StarterBundle2 && !player.BoughtBoosters.Contains(BoosterType.ExtraDraw))
                    player.BoughtBoosters.Add(BoosterType.ExtraDraw);

                if (boughtType == BoosterType.TrickOrTreatBundle && !player.BoughtBoosters.Contains(BoosterType.ExtraCard))
                    player.BoughtBoosters.Add(BoosterType.ExtraCard);
            }

            // Get rid of old types
            if (player.BoughtBoosters?.Contains(BoosterType.SilverPackBundle) == true)
                player.BoughtBoosters.Remove(BoosterType.SilverPackBundle);

            // Bundle entries are removed only after the loop, so its index walk is never shifted;
            // a null list is skipped by the ?. checks.
            if (player.BoughtBoosters?.Contains(BoosterType.StarterBundle) == true)
                player.BoughtBoosters.Remove(BoosterType.StarterBundle);

            if (player.BoughtBoosters?.Contains(BoosterType.StarterBundle2) == true)
                player.BoughtBoosters.Remove(BoosterType.StarterBundle2);

            if (player.BoughtBoosters?.Contains(BoosterType.TrickOrTreatBundle) == true)
                player.BoughtBoosters.Remove(BoosterType.TrickOrTreatBundle);

            // XmasBundle is removed with no replacement added.
            if (player.BoughtBoosters?.Contains(BoosterType.XmasBundle) == true)
                player.BoughtBoosters.Remove(BoosterType.XmasBundle);

            return base.Migrate(player, manager);
        }
    }
}
