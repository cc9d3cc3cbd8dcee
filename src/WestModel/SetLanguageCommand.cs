/*
 * Stores the given language on the player and always returns OK, since SetLanguage gives no result
 * that this command could pass on.
 */
using BaseModel;

namespace WestModel
{
    public class SetLanguageCommand : ModelCommand
    {
        public string Language { get; set; }

        public SetLanguageCommand()
        {
        }

        public SetLanguageCommand(PlayerModel pm)
            : base(pm)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            player.SetLanguage(Language);
            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
