using System.Collections.Generic;
using UnityEngine;
using WestModel;

/// <summary>
/// Free card pick: draws the source's reward cards, lays them out, and grants the one the player
/// taps. The source is told about a failed draw, the picked card, and the close after the fade.
/// </summary>
public class CardReward : GUIController
{
	public GameObject RecruitCardPrefab;
	public GameObject CardContainer;
	public float CardSpacing = 120f;
	public int DrawCount = 3;

	private ICardRewardSource source;
	private List<RecruitCard> cards = new List<RecruitCard>();
	private bool picked;

	protected override void Start()
	{
		base.Start();
		Close(false);
	}

	public void Open(ICardRewardSource source)
	{
		this.source = source;
		GameManager gm = GameManager.instance;
		RecruitModel recruit = gm.playerModel.Recruit;
		DrawCardRewardCommand draw = new DrawCardRewardCommand(recruit);
		draw.DeckType = source.DeckType;
		draw.DrawCount = DrawCount;
		DrillModelResult result = (gm.modelManager.ExecuteCommand(draw) as DrillModelCommandRespond).GetModelResult();
		if (result != DrillModelResult.OK)
		{
			source.OnDrawCommandFailed(result);
			return;
		}
		ClearCards();
		picked = false;
		List<string> rewards = recruit.CardRewards;
		for (int i = 0; i < rewards.Count; i++)
		{
			GameObject go = Helpers.InstantiateToParent(RecruitCardPrefab, CardContainer);
			// Cards are centred on the container, e.g. three cards sit at -120, 0 and 120.
			go.transform.localPosition = new Vector3((i - (rewards.Count - 1) * 0.5f) * CardSpacing, 0f, 0f);
			RecruitCard card = go.GetComponent<RecruitCard>();
			card.SetType(rewards[i]);
			SetEventHandler(go.GetComponent<GUIEventTarget>(), (target, eventType) => OnCardClicked(card));
			cards.Add(card);
		}
		Open(true);
	}

	private void OnCardClicked(RecruitCard card)
	{
		if (picked)
		{
			return;
		}
		picked = true;
		GetCardRewardCommand command = source.CreateRewardCommand();
		command.CardId = card.CardId;
		DrillModelResult result = (GameManager.instance.modelManager.ExecuteCommand(command) as DrillModelCommandRespond).GetModelResult();
		if (result != DrillModelResult.OK)
		{
			source.OnDrawCommandFailed(result);
		}
		else
		{
			source.OnCardClicked(card);
			GameManager.instance.playerModel.ForceUpdate();
		}
		ICardRewardSource closingSource = source;
		Close(true, (target, eventType) => closingSource.OnClose());
	}

	protected override void OnCloseComplete()
	{
		ClearCards();
	}

	private void ClearCards()
	{
		for (int i = 0; i < cards.Count; i++)
		{
			if (cards[i] != null)
			{
				Destroy(cards[i].gameObject);
			}
		}
		cards.Clear();
	}
}
