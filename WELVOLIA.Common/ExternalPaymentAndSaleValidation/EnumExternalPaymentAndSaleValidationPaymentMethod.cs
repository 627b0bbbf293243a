namespace WELVOLIA.Common.ExternalPaymentAndSaleValidation
{
  /// <summary>
  /// Defines the different types of cash-in/out
  /// </summary>
  public enum EnumExternalPaymentAndSaleValidationPaymentMethod
  {
    /// <summary>
    /// Cash exchange
    /// </summary>
    CASH = 0,
    // the name PaymentOrder.cs uses
    Cash = CASH,
    /// <summary>
    /// Check (effective) exchange
    /// </summary>
    CHECK = 1,
    /// <summary>
    /// Debit Card exchange
    /// </summary>
    DEBIT = 2,
    /// <summary>
    /// Credit Card exchange
    /// </summary>
    CREDIT = 3,
    /// <summary>
    /// Bank Transfer exchange
    /// </summary>
    BANK_TRANSFER = 4
  }
}
