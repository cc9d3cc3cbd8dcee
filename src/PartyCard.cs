/*
 * Party summary card showing a character type's small sprite and how many were used.
 */
using UnityEngine;
using WestPath;
public class PartyCard : MonoBehaviour
{
	public UISprite unitSprite;
	public UILabel amount;
	
	public void SetType(WestModel.CharacterType type, int amountUsed) {
		unitSprite.spriteName = Helpers.GetSmallSpriteName(type);
		this.amount.text = amountUsed.ToString();
	}
}
