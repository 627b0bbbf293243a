/*
 * Builds the voucher for cancelling a bank transaction. The constructor loads the template named
 * VoucherCancelBankTransaction and adds the account id and the header and footer from the splits'
 * company_a part. It then adds general data, the account info lines and four amounts, and adds the
 * labels last. The shorter constructor forwards with operation id 0. Any exception raised while
 * the voucher is filled is logged and swallowed, so construction always completes, possibly with
 * only some of the values added.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using Bralavia.Logger;
  using WELVOLIA.CommonA;

  /// <summary>
  /// Cancel bank transaction voucher class
  /// defines the information used to generate the voucher
  /// </summary>
  public class VoucherCancelBankTransaction : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Flag that indicates whether the voucher is shown
    /// </summary>
    public Boolean Show { get; set; }

    #region CONSTRUCTORS

    /// <summary>
    /// Cancel account operation
    /// </summary>
    /// <param name="AccountId">Account Id data </param>
    /// <param name="Mode">Printing mode</param>
    /// <param name="Trx">SQL Transaction</param>
    public VoucherCancelBankTransaction(String[] VoucherAccountInfo, Int64 AccountId
                              , TYPE_SPLITS Splits
                              , Currency NetAmount
                              , Currency Comission
                              , Currency CardPrice
                              , Currency InAmount
                              , PrintMode Mode, SqlTransaction Trx
                              )
      : this(0, VoucherAccountInfo, AccountId, Splits
                              , NetAmount
                              , Comission
                              , CardPrice
                              , InAmount
                              , Mode, Trx)
    {
    } // VoucherCancelBankTransaction

    /// <summary>
    /// Cancel account operation
    /// </summary>
    /// <param name="OperationId">Operation Id data</param>
    /// <param name="AccountId">Account Id data </param>
    /// <param name="Mode">Printing mode</param>
    /// <param name="Trx">SQL Transaction</param>
    public VoucherCancelBankTransaction(Int64 OperationId, String[] VoucherAccountInfo, Int64 AccountId
                              , TYPE_SPLITS Splits
                              , Currency NetAmount
                              , Currency Comission
                              , Currency CardPrice
                              , Currency InAmount
                              , PrintMode Mode, SqlTransaction Trx
                              )
      : base(OperationId, Mode, Trx)
    {

      // Set before the try block, so Show is true even when filling the voucher fails below.
      this.Show = true;

      // Voucher FileName 
      String _voucher_description = "VoucherCancelBankTransaction";

      // Every exception from here on is caught and logged, not rethrown, so a caller gets the
      // voucher object either way and cannot tell from the constructor whether filling succeeded.
      try
      {

        LoadVoucher(_voucher_description);

        // The account id goes through SetValue, while the amounts below are added as strings.
        SetValue ("CV_ACCOUNT_ID", AccountId);

        // Load Header and Footer
        LoadHeader(Splits.company_a.header);
        // Both footers come from company_a only; no other part of the splits is read here.
        LoadFooter(Splits.company_a.footer, Splits.company_a.footer_cashin);

        // Load Voucher data
        LoadVoucherGeneralData(true, false);

        // Account Info
        this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

        // Each amount is turned into text with Currency's own ToString before it is added, so its
        // formatting is fixed at this point.
        this.AddString("VOUCHER_TOTAL_AMOUNT", NetAmount.ToString());
        this.AddString("VOUCHER_CARD_PRICE_AMOUNT", CardPrice.ToString());
        this.AddString("VOUCHER_COMISSION_AMOUNT", Comission.ToString());

        this.AddString("VOUCHER_IN_AMOUNT", InAmount.ToString());

        // Labels are added last, after every value; the Boolean this call returns is not checked.
        LoadVoucherResources();

      }
      catch (Exception _exception)
      {
        Log.Exception(_exception);
      }

    } // VoucherCancelBankTransaction

    #endregion // CONSTRUCTORS

    #region PRIVATE

    /// <summary>
    /// Load voucher resources
    /// </summary>
    private Boolean LoadVoucherResources()
    {
      String _item_str;

      // Each label below is a resource string with a colon appended, and the key added can differ
      // from the resource read: for example, STR_VOUCHER_IN_AMOUNT is labelled from
      // STR_VOUCHER_IN_CHARGED, and STR_VOUCHER_TOTAL_AMOUNT from STR_TOTAL_CANCELATION_AMOUT.
      this.AddString("STR_VOUCHER_TITLE", Resource.String("STR_VOUCHER_CANCEL_BANK_TRANSACTION"));

      _item_str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      this.AddString("STR_VOUCHER_SITE_ID", _item_str);

      _item_str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_USERNAME", _item_str);

      _item_str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      this.AddString("STR_VOUCHER_AUTHORIZED_BY", _item_str);

      _item_str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      this.AddString("STR_VOUCHER_TERMINAL_ID", _item_str);

      _item_str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      this.AddString("STR_VOUCHER_VOUCHER_ID", _item_str);

      _item_str = Resource.String("STR_VOUCHER_IN_CHARGED") + ":";
      this.AddString("STR_VOUCHER_IN_AMOUNT", _item_str);

      // The card price label comes from Misc.GetCardPlayerConceptName, not from a resource string.
      _item_str = WELVOLIA.CommonA.Misc.GetCardPlayerConceptName() + ":";
      this.AddString("STR_VOUCHER_CARD_PRICE", _item_str);

      _item_str = Resource.String("STR_VOUCHER_COMISSION") + ":";
      this.AddString("STR_VOUCHER_COMISSION", _item_str);

      _item_str = Resource.String("STR_TOTAL_CANCELATION_AMOUT") + ":";
      this.AddString("STR_VOUCHER_TOTAL_AMOUNT", _item_str);

      // Always returns true; nothing above checks whether a resource string was found.
      return true;
    } // LoadVoucherResources

    #endregion
  } // VoucherCancelBankTransaction

} // WELVOLIA.Common
