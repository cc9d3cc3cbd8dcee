/*
 * Holds a raid site's livestock reward, wanted points, type and module ids. RaidState starts at 0,
 * and AttackCost and Cooldown start at -1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WestModel
{
	public class RaidSiteInfo
	{
		public LivestockType RewardType;
		
		public int RewardAmount;
		
		public int WantedPointsReward;
		
		public RaidSiteType RaidSiteType;
		
		public List<string> ModuleIds { get; set; }
		
		public int RaidState = 0;

		public int AttackCost = -1;
		
		public long Cooldown = -1;
		
		public RaidSiteInfo ()
		{
			
		}
	}
}
