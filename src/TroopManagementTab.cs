/*
 * Start labels three tabs with fixed English titles; SetTitles later rewrites each with its count
 * in brackets, e.g. 4 troops gives "Your Troops (4)".
 */
using UnityEngine;

public class TroopManagementTab : MonoBehaviour
{
	public UILabel troopsTitle;
	public UILabel instantTitle;
	public UILabel collectibleTitle;
	
	void Start ()
	{
		troopsTitle.text = "Your Troops";
		instantTitle.text = "Instant Cards";
		collectibleTitle.text = "Collectibles";
	}
	
	public void SetTitles (int troopsAmount, int instantAmount, int collectiblesAmount)
	{
		troopsTitle.text = "Your Troops (" + troopsAmount + ")";
		instantTitle.text = "Instant Cards (" + instantAmount + ")";
		collectibleTitle.text = "Collectibles (" + collectiblesAmount + ")";
	}
}
