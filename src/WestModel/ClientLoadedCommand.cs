/*
 * When the client reports it has loaded, asks the push notification helper for a comeback
 * notification with MessageTranslations. This happens if the town has no saloon or the saloon's
 * BuildTime is below PushNotificationHelper.ComebackTime, and the result is OK in every case.
 */
namespace WestModel
{
  using BaseModel;
  using System.Collections.Generic;

  public class ClientLoadedCommand : ModelCommand
  {
    public ClientLoadedCommand() : base()
    {
    }

    public ClientLoadedCommand(PlayerModel player) : base(player)
    {
    }

    public Dictionary<string, string> MessageTranslations
    {
      get;
      set;
    }

    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;      
      BuildingModel saloon = dmm.Player.Town.GetBuilding(BuildingType.Saloon);

      if (saloon == null || saloon.BuildTime < PushNotificationHelper.ComebackTime)
      {
        dmm.PushNotificationHelper.NotifyComeback(this.MessageTranslations);        
      }

      return new DrillModelCommandRespond(this, DrillModelResult.OK);
    }
  }
}
