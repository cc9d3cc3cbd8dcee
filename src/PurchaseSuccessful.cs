/*
 * Popup shown after an in-app purchase to display the product that was bought. Open(purchase)
 * looks the product up by the transaction's product identifier and hides every left-side visual.
 * It then shows a recruit card, a booster sprite or only the right image, depending on the
 * product, and sets the quantity label. Closing destroys the instantiated card.
 */
using UnityEngine;
using WestModel;

public class PurchaseSuccessful : PopupController
{
    public Clickable clickableBG;
    public Clickable clickableOK;

    public UISprite LeftDiamondSprite;
    public UISprite LeftExtraCardSprite;
    public UISprite LeftExtraDrawSprite;
    public UISprite LeftSilverPackSprite;
    public GameObject LeftCardHolder;
    public GameObject CardPrefab;
    
    public UISprite RightImage;
    public UILabel DiamondAmount;

    WestModel.IAPPurchase purchase = null;

    RecruitCard recruitCard = null;

    protected override void Start()
    {
        base.Start();

        SetEventHandler(clickableBG, new GUIEventHandler(OnCloseClick));
        SetEventHandler(clickableOK, new GUIEventHandler(OnCloseClick));

        // Closed right after setup so the popup stays hidden until Open(purchase) is called.
        Close(false, null);
    }

    public void Open(WestModel.IAPPurchase purchase) 
    {



        this.purchase = purchase;

        // All left visuals start hidden so that only the one matching this product is shown.
        LeftDiamondSprite.gameObject.SetActive(false);
        LeftExtraCardSprite.gameObject.SetActive(false);
        LeftExtraDrawSprite.gameObject.SetActive(false);
        LeftSilverPackSprite.gameObject.SetActive(false);
        LeftCardHolder.gameObject.SetActive(false);

        WestModel.InAppPurchaseProduct product = GameManager.instance.gameEconomyData.GetInAppPurchaseProduct(purchase.Transaction.ProductIdentifier);

        // Card products take priority over boosters; the card is built from the product's card
        // name and rank.
        if (product.CardName != WestModel.CardName.None)
        {
            LeftCardHolder.gameObject.SetActive(true);

            RightImage.spriteName = Helpers.GetImageName(product.Id);


            GameObject card = Helpers.InstantiateToParent(CardPrefab, LeftCardHolder);
            recruitCard = card.GetComponent<RecruitCard>();

            string id = WestModel.CardData.GetId(product.CardName, product.CardRank);

            recruitCard.SetType(id, true);
            recruitCard.SetBackface(false);
            recruitCard.SetMystery(false);
            recruitCard.SetDepth(20);
            
            recruitCard.EnableBigInfoCollider();          
        }
        else if (product.BoosterType != WestModel.BoosterType.None)
        {
            // Booster types other than these three show no left sprite.
            switch (product.BoosterType)
            {
                case WestModel.BoosterType.ExtraCard:

                    LeftExtraCardSprite.gameObject.SetActive(true);
                    break;

                case WestModel.BoosterType.ExtraDraw:

                    LeftExtraDrawSprite.gameObject.SetActive(true);
                    break;


                case WestModel.BoosterType.SilverPack:

                    LeftSilverPackSprite.gameObject.SetActive(true);
                    break;


            }

            RightImage.spriteName = Helpers.GetImageName(product.Id);
        }
        else if (product.CardName == WestModel.CardName.None && product.BoosterType == WestModel.BoosterType.None && !product.FillCoins && !product.FillGoods && !product.FillSteel)
        {

            // Reached only by products with no card, no booster and no fill flag; a product with a
            // fill flag keeps whatever RightImage sprite it already had.
            RightImage.spriteName = Helpers.GetImageName(product.Id);
        }
        
        // Set for every kind of product.
        DiamondAmount.text = product.Quantity.ToString();

        Open(true, null);

    }

    protected override void OnOpen()
    {
    }

    protected override void OnClose()
    {
        // Forgets the purchase and destroys the card instance so the next Open starts without one.
        purchase = null;

        //destroy cards
        if (recruitCard != null && recruitCard.gameObject != null)
        {
            Destroy(recruitCard.gameObject);
            recruitCard = null;
        }

        
    }

    public void OnCloseClick(GUIEventTarget eventTarget, string eventType)
    {
        Close(true, null);
    }
}
