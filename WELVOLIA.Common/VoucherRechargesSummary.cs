/*
 * Builds a kiosk recharges summary voucher. The constructor loads the "Voucher.Recharges.Summary"
 * template, applies the BralaviaKiosk header and footer parameters, stores the account id, loads
 * the general data, and then adds the account lines, the title and label texts, the notes list and
 * the total recharged. All the work happens in the constructor, and the template is loaded before
 * anything is written into it.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class VoucherRechargesSummary : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Convenience overload that delegates with an operation id of 0.
    /// </summary>
    public VoucherRechargesSummary(String[] VoucherAccountInfo,
                                   String[] NotesList,
                                   Currency TotalRecharges,
                                   Int64 AccountId,
                                   PrintMode Mode,
                                    SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, NotesList, TotalRecharges, AccountId, Mode, SQLTransaction)
    { }

    /// <summary>
    /// Uses the base constructor that takes no voucher type.
    /// </summary>
    public VoucherRechargesSummary(Int64 OperationId,
                                   String[] VoucherAccountInfo,
                                   String[] NotesList,
                                   Currency TotalRecharges,
                                   Int64 AccountId,
                                   PrintMode Mode,
                                   SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      LoadVoucher("Voucher.Recharges.Summary");

      LoadHeader(GeneralParam.Value("BralaviaKiosk", "Voucher.Recharges.Header"));
      // The recharges footer parameter is the first LoadFooter argument, with an empty second.
      LoadFooter(GeneralParam.Value("BralaviaKiosk", "Voucher.Recharges.Footer"),
                 "");
      SetValue("CV_ACCOUNT_ID", AccountId);
      LoadVoucherGeneralData(true);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      AddString("VOUCHER_RECHARGES_SUMMARY_TITLE", Resource.String("STR_VOUCHER_RECHARGES_SUMMARY_TITLE"));
      AddString("VOUCHER_RECHARGES_SUMMARY_LIST",  Resource.String("STR_VOUCHER_RECHARGES_SUMMARY_LIST"));
      AddString("VOUCHER_RECHARGES_SUMMARY_NAME",  Resource.String("STR_VOUCHER_RECHARGES_SUMMARY_NAME"));
      // Each entry of NotesList becomes one line under the VOUCHER_NOTES_LIST key.
      AddMultipleLineString("VOUCHER_NOTES_LIST", NotesList);
      AddCurrency("VOUCHER_TOTAL_RECHARGES", TotalRecharges);
    }
  }
}
