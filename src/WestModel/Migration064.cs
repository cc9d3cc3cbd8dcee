/*
 * Moves guards out of town buildings into a fresh MigratedGuards list of type and level pairs.
 * Assigning the new list replaces anything already stored there.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class Migration064 : DrillModelMigration
    {
        public Migration064()
        {
            Version = "0.6.4";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            // Migrate guards
            player.MigratedGuards = new List<GuardAndLevel>();
            for (int i = 0; i < player.Town.Buildings.Count; i++)
            {
                var building = player.Town.Buildings[i];
                if (building.Guard != null)
                {
                    player.MigratedGuards.Add(new GuardAndLevel() { Level = building.Guard.Level, Guard = building.Guard.Type });
                    // Clearing the guard after recording it leaves each guard held only by its
                    // list entry.
                    building.Guard = null;
                }
            }

            return base.Migrate(player, manager);
        }
    }
}
