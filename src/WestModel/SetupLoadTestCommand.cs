/*
 * Fills the manager's player with a large fixed setup: player level 12, courthouse level 20, four
 * level 20 camps, a level 19 fort, level 20 for the first battle ability and 40 level 4 troop
 * cards. It returns OK and does no checking of its own.
 */
using BaseModel;

namespace WestModel
{
    public class SetupLoadTestCommand : ModelCommand
    {
        public SetupLoadTestCommand()
        {
        }

        public SetupLoadTestCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            // All five spawned buildings share this one grid position.
            GridPosition spawnPoint = new GridPosition(1, 1);
            manager2.Player.Level = 12;
            manager2.Player.Town.GetBuilding(BuildingType.Courthouse).Level = 20;
            manager2.Player.Town.SpawnBuilding(BuildingType.Camp, 20, spawnPoint);
            manager2.Player.Town.SpawnBuilding(BuildingType.Camp, 20, spawnPoint);
            manager2.Player.Town.SpawnBuilding(BuildingType.Camp, 20, spawnPoint);
            manager2.Player.Town.SpawnBuilding(BuildingType.Camp, 20, spawnPoint);
            manager2.Player.Town.SpawnBuilding(BuildingType.Fort, 19, spawnPoint);
            // Requires the player to have at least one battle ability, since index 0 is written
            // directly.
            manager2.Player.BattleAbilities[0].Level = 20;

            // Four loops of ten: Mercenary appears in two of them, giving 20 Mercenary, 10
            // Gunslinger and 10 FortyNiner cards.
            for (int i = 0; i < 10; i++)
            {
                manager2.Player.Troops.AddCard(CardData.GetId(CardName.Mercenary, 4), CardSource.Start);
            }

            for (int i = 0; i < 10; i++)
            {
                manager2.Player.Troops.AddCard(CardData.GetId(CardName.Gunslinger, 4), CardSource.Start);
            }

            for (int i = 0; i < 10; i++)
            {
                manager2.Player.Troops.AddCard(CardData.GetId(CardName.FortyNiner, 4), CardSource.Start);
            }

            for (int i = 0; i < 10; i++)
            {
                manager2.Player.Troops.AddCard(CardData.GetId(CardName.Mercenary, 4), CardSource.Start);
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
