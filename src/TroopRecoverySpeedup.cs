using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// The medicine wagon's healing queue, one card per character type. A card pays for its type;
/// "heal all" pays for the whole queue through FinishPartyCommand. Closes once nothing is left.
/// </summary>
public class TroopRecoverySpeedup : GUIController
{
	public GameObject cardPrefab;
	public GameObject cardContainer;
	public float cardSpacing = 110f;
	public UILabel totalCost;
	public GUIEventTarget clickableHealAll;
	public GUIEventTarget clickableClose;

	private List<TroopRecoveryCard> cards = new List<TroopRecoveryCard>();

	protected override void Start()
	{
		base.Start();
		Close(false);
		SetEventHandler(clickableHealAll, OnClickHealAll);
		SetEventHandler(clickableClose, (target, eventType) => Close(true));
	}

	protected override void OnOpen()
	{
		for (int i = 0; i < cards.Count; i++)
		{
			Destroy(cards[i].gameObject);
		}
		cards.Clear();
		PlayerModel player = GameManager.instance.playerModel;
		List<CharacterType> types = player.Troops.GetCharacterTypesInHealingQueue();
		for (int i = 0; i < types.Count; i++)
		{
			TroopRecoveryCard card = Helpers.InstantiateToParent(cardPrefab, cardContainer).GetComponent<TroopRecoveryCard>();
			card.SetCharacterType(types[i], player, true, this);
			cards.Add(card);
		}
		LayoutCards();
	}

	private void Update()
	{
		if (isOpen && totalCost != null)
		{
			totalCost.text = Helpers.FormatNumber(GameManager.instance.playerModel.Troops.GetPartyFinishCost(CharacterType.None));
		}
	}

	/// <summary>
	/// Called by a card that has nothing left to heal, as it removes itself.
	/// </summary>
	public void UpdateCardPositions(TroopRecoveryCard removed)
	{
		cards.Remove(removed);
		LayoutCards();
		if (cards.Count == 0 && isOpen)
		{
			Close(true);
		}
	}

	private void LayoutCards()
	{
		for (int i = 0; i < cards.Count; i++)
		{
			cards[i].transform.localPosition = new Vector3((i - (cards.Count - 1) * 0.5f) * cardSpacing, 0f, 0f);
		}
	}

	private void OnClickHealAll(GUIEventTarget target, string eventType)
	{
		TroopsModel troops = GameManager.instance.playerModel.Troops;
		FinishPartyCommand command = new FinishPartyCommand(troops);
		command.CharacterType = CharacterType.None;
		command.CostDiamonds = troops.GetPartyFinishCost(CharacterType.None);
		GameManager.instance.ExecuteConsumeCurrencyCommand(command, delegate(DrillModelResult result) {
			if (result == DrillModelResult.OK)
			{
				Close(true);
			}
		}, this, false);
	}
}
