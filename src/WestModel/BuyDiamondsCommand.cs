namespace WestModel
{
  using BaseModel;

  public class BuyDiamondsCommand : ModelCommand
  {
    public BuyDiamondsCommand() : base()
    {
    }

    public BuyDiamondsCommand(PlayerModel player) : base(player)
    {
    }

    public IAPPurchase Purchase;

    /// <summary>
    /// Validates the receipt on the server before crediting diamonds, then saves the player.
    /// </summary>
    public override IModelCommandRespond Execute(ModelManager manager)
    {
      DrillModelManager dmm = manager as DrillModelManager;

      // note, that server call MUST happen first. IAP is not cancellable and when purchase is acknowledged in Unity,
      // we are certain that the purchase is charged. The player model will not update if server call fails.
      // With proper error messages, player is expected to try again and the receipt will be validated again.     
      var validateReceiptResult = false;

      if (dmm.ServerService != null)
      {
        validateReceiptResult = dmm.ServerService.ValidateReceipt(new InAppPurchaseReceipt()
        {
          ProductId = this.Purchase.Transaction.ProductIdentifier,
          Quantity = this.Purchase.Transaction.Quantity,
          ReceiptId = this.Purchase.Transaction.Base64EncodedTransactionReceipt,
          TransactionId = this.Purchase.Transaction.TransactionIdentifier
        });

        if (validateReceiptResult == false)
        {
          return new DrillModelCommandRespond(this, DrillModelResult.Error);
        }
      }
      else
      {
        dmm.Debug.Log("service null");
      }

      PlayerModel player = manager.GetModel<PlayerModel>(ModelId);      
      DrillModelResult result = player.BuyDiamonds(Purchase);

      // The player is saved straight away so a charged purchase is not lost, even when BuyDiamonds
      // did not return OK.
      dmm.Save(SaveType.Player);

      return new DrillModelCommandRespond(this, result);
    }
  }
}
