/*
 * Assigns a character as guard of a building: both models are looked up in the same manager, the
 * building by the command's model id and the character by CharacterId, and SetGuard's result is
 * returned.
 */
using BaseModel;

namespace WestModel
{
    public class SetGuardCommand : ModelCommand
    {
        public int CharacterId { get; set; }

        public SetGuardCommand()
        {
        }

        public SetGuardCommand(BuildingModel building)
            : base(building)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            BuildingModel building = manager.GetModel<BuildingModel>(ModelId);
            CharacterModel character = manager.GetModel<CharacterModel>(CharacterId);
            DrillModelResult result = building.SetGuard(character);

            return new DrillModelCommandRespond(this, result);
        }
    }
}
