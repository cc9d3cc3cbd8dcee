/*
 * Records that a video ad started playing, sending the provider and the session's ads-watched
 * count to analytics when analytics is attached. No model changes, and the command returns OK in
 * every case.
 */
using System.Collections.Generic;
using BaseModel;

namespace WestModel
{
	public class PlayVideoAdCommand : ModelCommand
	{
		public PlayVideoAdCommand ()
		{
		}

		public PlayVideoAdCommand (PlayerModel player) : base(player)
		{
		}

    public string Provider { get; set; }
    public int AdsWatched { get; set; }

    public override IModelCommandRespond Execute (ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;
      if (dmm.Analytics != null)
      {
        Dictionary<string, string> analytics = new Dictionary<string, string>();
        analytics.Add("provider", this.Provider);
        analytics.Add("adswatchedinsession", this.AdsWatched.ToString());
        dmm.Analytics.CreateEvent("videoads_play", analytics);
      }

      return new DrillModelCommandRespond(this, DrillModelResult.OK);
		}
	}
}
