using System.Collections.Generic;

namespace WestModel
{
	/// <summary>
	/// Everything needed to re-run a PVP raid against the defender's starting state.
	/// </summary>
	public class ReplayData
	{
		//  ID of the raid result to match this replay with
		public string ReplayGuid;
		
		// GED hash will always need to match in client and server to ensure same outcome of raid,
		// if the hash differs the PVP check will fail if the client won or lost incorrectly because desync.
		public string ReplayGEDHash;
		
		// These needs to be saved as they may need to be resimulated in case of a desync.
		public long RaidStartTickTime;
		public long RaidEndTickTime;

		// JSON state of the attack target when the raid started
		public string AttackTargetStartStateJson;
		
		public long AttackTargetStartTickTime;
		
		// All player actions during the raid, back to start of raid
		public List<BattleAction> BattleActions;
		
		public ReplayData()
		{
		}
	}
}
