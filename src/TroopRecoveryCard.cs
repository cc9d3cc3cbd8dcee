/*
 * Shows the troops of one character type waiting in the healing queue and the cost to finish them,
 * and opens the single recovery dialog on a pay click. Until SetCharacterType runs, player is null
 * and Update does nothing. Each frame the count and cost refresh; once the cost reaches zero the
 * card removes itself.
 */
using UnityEngine;
using WestModel;

public class TroopRecoveryCard : MonoBehaviour
{
    public CharacterType characterType { get; protected set; }
    public UILabel troopAmount;
    public UILabel troopCost;
    public UISprite troopSprite;
    public GameObject costArea;
    public GUIEventTarget payButton;
	TroopRecoverySpeedup troopRecoverySpeedup;
	PlayerModel player;
    bool enableClick;

    public void SetCharacterType(CharacterType characterType, PlayerModel player, bool enableClick, TroopRecoverySpeedup troopRecoverySpeedup)
    {
        this.characterType = characterType;
		this.player = player;
        this.enableClick = enableClick;
        this.troopRecoverySpeedup = troopRecoverySpeedup;
        troopSprite.spriteName = Helpers.GetMediumSpriteName(characterType);
        payButton.SetEventHandler(OnPayClick);
        // The cost area shows only when clicks are enabled, the same flag that OnPayClick checks.
        costArea.SetActive(enableClick);
    }

    public void OnPayClick(GUIEventTarget eventTarget, string eventType)
    {
        if (enableClick == true)
        {
            TownManager.instance.townView.hud.troopRecoverySingle.Open(characterType, troopRecoverySpeedup);
        }
    }

    public void Update()
    {
        if (player != null)
        {
            int totalCost = player.Troops.GetPartyFinishCost(characterType);
            if (totalCost > 0)
            {
                troopAmount.text = player.Troops.GetCharacterTypeAmountInHealingQueue(characterType).ToString();
                troopCost.text = Helpers.FormatNumber(totalCost);
            }
            else
            {
                // Destroy takes effect at the end of the frame, so the speedup still receives a
                // live card when re-laying its cards.
                Destroy(gameObject);
                troopRecoverySpeedup.UpdateCardPositions(this);
            }
        }
    }

}
