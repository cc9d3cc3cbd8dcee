/*
 * A popup showing one ability card for each entry of a fixed ability list, laid out in a centred
 * row. OnOpen builds fresh cards and resets the scroll view, and the close click destroys them.
 * Update repositions cards every frame while any exist.
 */
using UnityEngine;
using System.Collections.Generic;

public class Fort : PopupController
{
    public GUIEventTarget ClickableDarken;
    public GUIEventTarget ClickableClose;

    public GameObject CardContainer;        
    public GameObject AbilityCardPrefab;
    public float CardHorizontalSpacing;
    public UIDragScrollView ContentPanel;

    private List<FortAbilityCard> cards;

    protected override void Start()
    {
        base.Start();

        SetEventHandler(ClickableDarken, OnClickClose);
        SetEventHandler(ClickableClose, OnClickClose);
        Close(false);
    }

    protected override void OnOpen()
    {
        AddCards();
        gameObject.SetActive(true);
        ContentPanel.scrollView.ResetPosition();
    }

    private void OnClickClose(GUIEventTarget target, string eventType)
    {
        Close();
        ClearCards();
    }

    private void AddCards()
    {
        // Reopening never stacks duplicates, because the old cards are destroyed before the new
        // list is built.
        ClearCards();

        cards = new List<FortAbilityCard>();

        // The None entry becomes a placeholder card that shows the coming-soon text.
        WestModel.BattleAbilityType[] types = { WestModel.BattleAbilityType.Deployment, WestModel.BattleAbilityType.Rally, WestModel.BattleAbilityType.None };

        for (int i = 0; i < types.Length; ++i)
        {
            GameObject card = Helpers.InstantiateToParent(AbilityCardPrefab, CardContainer);
            FortAbilityCard fortCard = card.GetComponent<FortAbilityCard>();
            // The fort and type must be set right after instantiation, because the card's Start
            // reads them.
            fortCard.SetFort(this);
            fortCard.SetBattleAbilityType(types[i]);
            cards.Add(fortCard);
        }

        UpdateCardPositions();
    }

    private void ClearCards()
    {
        if (cards != null)
        {
            for (int i = 0; i < cards.Count; ++i)
            {
                Destroy(cards[i].gameObject);
            }
            cards = null;
        }
    }

    void Update()
    {
        UpdateCardPositions();
    }

    private void UpdateCardPositions()
    {
        if (cards == null)
        {
            return;
        }

        // The row is centred on zero. With three cards x starts at −1, so the cards sit at −S, 0
        // and +S, where S is CardHorizontalSpacing.
        float x = -(cards.Count - 1) * 0.5f;
        for (int i = 0; i < cards.Count; ++i)
        {
            Vector3 pos = new Vector3(x * CardHorizontalSpacing, 0f, 0f);
            // The position is written only when it differs, which avoids touching the transform
            // every frame.
            if (pos != cards[i].transform.localPosition)
            {
                cards[i].transform.localPosition = pos;
            }
            x += 1f;
        }
    }
}
