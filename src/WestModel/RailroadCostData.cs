/*
 * Holds cost entries keyed by distance and looks one up by exact distance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace WestModel {
	/// <summary>
	/// Represents the cost data of the railroad
	/// </summary>
	public class RailroadCostData {
	
		public RailroadCostData() {
			CostData = new List<RailroadCostDistanceData>();
		}
		
		public List<RailroadCostDistanceData> CostData { get; set; }

		public RailroadCostDistanceData GetCostData(int distance) {
			for(int i = 0; i < CostData.Count; i++) {
				if(CostData[i].Distance == distance) {
					return CostData[i];
				}
			}
			// With no exact match, the last entry in list order is used; an empty list yields
			// null.
			return CostData.Count > 0 ? CostData[CostData.Count - 1] : null;
		}
	}
	

}
