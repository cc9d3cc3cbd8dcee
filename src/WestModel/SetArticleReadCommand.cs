/*
 * Marks a news article as read on the player model and, when analytics is attached, logs a
 * news_article_read event carrying the player's hashed id, XP level and article number. The
 * model's result is returned unchanged, whatever analytics does.
 */
using BaseModel;

namespace WestModel
{
    public class SetArticleReadCommand : ModelCommand
    {
        public int Article { get; set; }

        public SetArticleReadCommand()
        {
        }

        public SetArticleReadCommand(PlayerModel player)
            : base(player)
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            PlayerModel player = manager.GetModel<PlayerModel>(ModelId);
            DrillModelResult result = player.SetArticleRead(Article);

            // The event is sent even when SetArticleRead returns an error, because result is not
            // checked before logging.
            if (manager2.Analytics != null)
            {
                System.Collections.Generic.Dictionary<string, string> eventParameters =
                    new System.Collections.Generic.Dictionary<string, string>();
                eventParameters.Add("User_id", manager2.Player.HashedId);
                eventParameters.Add("Player_xp_level", manager2.Player.Level.ToString());
                eventParameters.Add("News_Article", Article.ToString());
                manager2.Analytics.CreateEvent("news_article_read", eventParameters);
            }

            return new DrillModelCommandRespond(this, result);
        }
    }
}
