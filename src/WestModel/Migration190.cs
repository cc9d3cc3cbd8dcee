/*
 * Recomputes the removed-vegetation counter, unlocks the XmasTree vanity item, resets replays and
 * deletes every raid result that is not PVE.
 */
namespace WestModel
{
    public class Migration190 : DrillModelMigration
    {
        public Migration190()
        {
            Version = "1.9.0";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Uses the same difference as 1.8.0, taken from the current town; Blackboard must
            // already exist here.
            int totalVegetation = manager.GameEconomyData.InitialPlayerData.TownData.VegetationData.Count;
            int removedVegetation = totalVegetation - player.Town.Vegetations.Count;

            player.Blackboard.SetCounter("Counter.RemoveVegetation", removedVegetation);

            // Add xmas tree to vanity items
            if (player.VanityItemsUnlocked == null)
                player.VanityItemsUnlocked = new System.Collections.Generic.List<BuildingType>();
            // As with the pumpkin in 1.7.0, the item is appended without checking for an existing
            // entry.
            player.VanityItemsUnlocked.Add(BuildingType.XmasTree);

            // Reset replays
            player.ResetReplays();

            // Remove pvp raid results
            var resultsToRemove = new System.Collections.Generic.List<RaidResultData>();
            // Matches are gathered first and removed afterwards, because removing inside this
            // forward index loop would skip the entry after each removal.
            for (int i = 0; i < player.RaidResults.Count; i++)
            {
                if (player.RaidResults[i].IsPVE == false)
                {
                    resultsToRemove.Add(player.RaidResults[i]);
                }
            }

            for (int i = 0; i < resultsToRemove.Count; i++)
                player.RaidResults.Remove(resultsToRemove[i]);

            return base.Migrate(player, manager);
        }
    }
}
