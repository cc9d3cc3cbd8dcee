using BaseModel;

namespace WestModel
{
    public class StartPosseEventCommand : ModelCommand
    {
        public StartPosseEventCommand()
        {
        }

        public override IModelCommandRespond Execute(ModelManager manager)
        {
            DrillModelManager manager2 = manager as DrillModelManager;
            PlayerModel player = manager2.Player;
            PosseModel posse = player.GetPosseModelActuallyIn();
            // In a posse, the posse's timestamp picks the latest event, so members share one
            // event. Without a posse, the player's own timestamp is used.
            long posseTime = posse == null ? player.TimeStamp : posse.TimeStamp;
            string latestEventName = manager2.GameEconomyData.PosseEventData.GetLatestEvent(posseTime).Name;

            BuildingModel saloon = player.Town.GetBuilding(BuildingType.Saloon);

            // Without a saloon no event is added. The saloon level is captured once, at the start.
            if (saloon != null && player.GetPosseEvent(latestEventName) == null)
            {
                PosseEventModel posseEvent = new PosseEventModel();
                posseEvent.Name = latestEventName;
                posseEvent.SaloonLevelAtStart = saloon.Level;

                // Add this posse event for the player if doesn't exist.
                player.AddPosseEvent(posseEvent);

                // Regenerate the RaidSites when a new PosseEvent starts.
                player.Map.ResetRaidSites();
            }

            if (manager2.ServerService != null && posse != null && posse.LatestPosseEventName != latestEventName)
            {
                // Send a command to the server if we are in a posse and
                // it's not yet confirmed that this event name is the latest one.
                StartPosseEventPosseCommand latestCommand = new StartPosseEventPosseCommand();
                latestCommand.SenderId = player.HashedId;
                latestCommand.GroupId = player.GetPosseId();
                latestCommand.EventName = latestEventName;
                // Type carries the full runtime type name alongside the serialized command.
                JsonCommand jsonCommand = new JsonCommand();
                jsonCommand.Command = manager2.GetMessageSerializer().SerializeObject(latestCommand);
                jsonCommand.Type = latestCommand.GetType().ToString();
                manager2.ServerService.SendGroupCommand(latestCommand.GroupId, jsonCommand);
            }

            return new DrillModelCommandRespond(this, DrillModelResult.OK);
        }
    }
}
