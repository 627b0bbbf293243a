/*
 * Builds a promotional flyer voucher under the fixed multiple-buckets end-session operation code,
 * then loads the "Voucher.Junket" definition and its general data before filling in the account
 * lines and the flyer label, title, text and code.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Promotional flyer voucher, recorded under the end-session operation code.
  /// </summary>
  public partial class VoucherJunket : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// The caller supplies the operation id, print mode and transaction, but not the operation
    /// code.
    /// </summary>
    public VoucherJunket(String[]           VoucherAccountInfo,
                         String             FlyerTitle,
                         String             FlyerText,
                         String             FlyerCode, 
                         Int64              OperationId,
                         PrintMode          Mode,
                         SqlTransaction     SQLTransaction)
      : base(OperationId, Mode, OperationCode.MULTIPLE_BUCKETS_END_SESSION, SQLTransaction)
    {
      LoadVoucher("Voucher.Junket");
      LoadVoucherGeneralData(true, false);
      // The account lines are passed on as given, with no null check, unlike the cash out voucher,
      // which substitutes one empty line.
      this.AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // The label is the flyer title resource followed by a colon.
      this.AddString("LBL_VOUCHER_FLYER_CODE", Resource.String("STR_APP_JUNKET_FLYER_TITLE") + ":");
      this.AddString("VOUCHER_FLYER_TITLE"   , FlyerTitle);
      this.AddString("VOUCHER_FLYER_TEXT"    , FlyerText);
      this.AddString("VOUCHER_FLYER_CODE"    , FlyerCode);
    }
  }
}
