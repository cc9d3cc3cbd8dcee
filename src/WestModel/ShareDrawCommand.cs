/*
 * Only logs a card_draw_shared analytics event with the player's XP level, saloon level and the
 * in-game location of the share; no model is changed and the result is always OK.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
    public class ShareDrawCommand : ModelCommand
    {
        /// <summary>
        /// Passed into the event as is; a null value is added to the dictionary without error.
        /// </summary>
        public string InGameLocation { get; set; }

        public ShareDrawCommand()
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;

            if (manager2.Analytics != null)
            {
                PlayerModel player = manager2.Player;
                Dictionary<string, string> eventParameters = new Dictionary<string, string>();

                // A town without a saloon reports saloon level 0 instead of failing.
                int saloonLevel = 0;
                BuildingModel saloonBuilding = player.Town.GetBuilding(BuildingType.Saloon);

                if (saloonBuilding != null)
                {
                    saloonLevel = saloonBuilding.Level;
                }

                eventParameters.Add("player_xp_level", player.Level.ToString());
                eventParameters.Add("saloon_level", saloonLevel.ToString());
                eventParameters.Add("ingame_location", InGameLocation);
                manager2.Analytics.CreateEvent("card_draw_shared", eventParameters);
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
