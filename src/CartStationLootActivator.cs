/*
 * On start, shows the loot pile for the visited raid site's reward: the gold pile for a cow and
 * the gem pile for a horse.
 */
using UnityEngine;
using WestModel;

public class CartStationLootActivator : MonoBehaviour
{
	public GameObject GoldPile;
	public GameObject GemPile;

    void Start()
    {
		//probably shouldn't hardcode this to cow, but the net result is the same.
        WestModel.LivestockType reward = WestModel.LivestockType.Cow;

		// A missing tile or site info, a None reward or any other type activates neither pile.
		if (GameManager.instance.visitTile != null &&
		    GameManager.instance.visitTile.RaidSiteInfo != null &&
		    GameManager.instance.visitTile.RaidSiteInfo.RewardType != WestModel.LivestockType.None) {
			reward = GameManager.instance.visitTile.RaidSiteInfo.RewardType;
				
				if (reward == WestModel.LivestockType.Cow) {
					GoldPile.SetActive (true);
				} else if (reward == WestModel.LivestockType.Horse) {
					GemPile.SetActive (true);
				}
			} 
		}
	
}
