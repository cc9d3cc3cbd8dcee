/// <summary>
/// Gets a currency command's outcome, e.g. NotEnoughCurrency, or Cancelled when declined.
/// </summary>
public delegate void ConfirmationHandler(WestModel.DrillModelResult result);
