namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlTypes;
  using System.Data.SqlClient;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;

  /// <summary>
  /// Summary receipt listing the player's recharges and their total.
  /// </summary>
  public class VoucherRechargesSummary : Voucher
  {

    #region " Constructor "

    /// <summary>
    /// Initializes a new instance of the VoucherRechargesSummary class using the specified voucher account information, notes list, total recharges, record id, printing debugging mode indicator,
    /// database transaction.
    /// </summary>
    /// <param name="VoucherAccountInfo">The voucher account information.</param>
    /// <param name="NotesList">The notes list.</param>
    /// <param name="TotalRecharges">The total recharges.</param>
    /// <param name="AccountId">The record id.</param>
    /// <param name="Mode">Printing mode for strings semantic debugging: Y - includes string ordering and column widths.</param>
    /// <param name="SQLTransaction">The database transaction.</param>
    public VoucherRechargesSummary(String[] VoucherAccountInfo,
                                  String[] NotesList,
                                  Currency TotalRecharges,
                                  Int64 AccountId,
                                  Voucher.PrintMode Mode,
                                  SqlTransaction SQLTransaction)
      : base(Mode, SQLTransaction)
    {
      LoadVoucher("Voucher.Recharges.Summary");
      // Header and footer come from the kiosk parameters, not the cashier ones.
      LoadHeader(GeneralParam.Value("BralaviaKiosk", "Voucher.Recharges.Header"));
      LoadFooter(GeneralParam.Value("BralaviaKiosk", "Voucher.Recharges.Footer"), "");

      // Account Id
      SetValue("CV_ACCOUNT_ID", AccountId);

      LoadVoucherGeneralData(true);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);
      AddString("VOUCHER_RECHARGES_SUMMARY_TITLE", Resource.String("STR_VOUCHER_RECHARGES_SUMMARY_TITLE"));
      AddString("VOUCHER_RECHARGES_SUMMARY_LIST", Resource.String("STR_VOUCHER_RECHARGES_SUMMARY_LIST"));
      AddString("VOUCHER_RECHARGES_SUMMARY_NAME", Resource.String("STR_VOUCHER_RECHARGES_SUMMARY_NAME"));
      AddMultipleLineString("VOUCHER_NOTES_LIST", NotesList);
      // The total is passed in by the caller; it is not recomputed from the notes list.
      AddCurrency("VOUCHER_TOTAL_RECHARGES", TotalRecharges);

    } // VoucherRechargesSummary

    #endregion

  }
}
