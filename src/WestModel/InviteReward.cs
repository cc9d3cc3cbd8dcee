/*
 * A settable invite reward record: ID, diamonds for inviter and invitee, and an Active value.
 */
using UnityEngine;

namespace WestModel {
	public class InviteReward
	{
		public InviteReward ()
		{
		}
		
		public string ID  { get; set; }
		public int InviterDiamonds  { get; set; }
		public int InviteeDiamonds  { get; set; }
		public int Active  { get; set; }
		
    }
}
