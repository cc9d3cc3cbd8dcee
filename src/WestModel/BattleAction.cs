/*
 * Records one command issued during a raid: its kind (action, deployment or end marker), the
 * matching command object, its time and its sequence number. ToString prints the number and time.
 */
using System;
using Newtonsoft.Json;

namespace WestModel
{
	public class BattleAction
	{
		public enum BattleActionType
		{
			Action,
			Deploy,
			EndRaid
		}
		
		public UseBattleActionCommand UseBattleActionCommand;
		
		public DeployTroopsCommand DeployTroopsCommand;
		
		public BattleAction.BattleActionType CommandType;
		
		public long BattleActionTime;
		
		public int BattleActionNumber;
		
        public BattleAction ()
        {
        }

        public override string ToString ()
        {
            return "Nbr:" + this.BattleActionNumber + " Time:" + this.BattleActionTime;
        }
	}
}
