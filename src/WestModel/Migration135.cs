/*
 * Replaces the recruit's RewardPacks with a new empty list every time, discarding any packs
 * already stored.
 */
using System.Collections.Generic;

namespace WestModel
{
    public class Migration135 : DrillModelMigration
    {
        public Migration135()
        {
            Version = "1.3.5";
        }

        public override bool Migrate(PlayerModel player, DrillModelManager manager)
        {
            player.Recruit.RewardPacks = new List<RecruitModel.RewardPackData>();

            return base.Migrate(player, manager);
        }
    }
}
