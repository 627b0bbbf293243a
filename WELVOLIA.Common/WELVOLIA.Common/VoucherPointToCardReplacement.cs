/*
 * Builds the card replacement voucher from separate arguments rather than a DTO. The base voucher
 * gets the operation id and print mode but no operation code. The voucher named
 * VoucherPointToCardReplacement is loaded, and the general data is added with true where the
 * DTO-based vouchers pass the DTO's footer flag. Then the account lines and three point amounts
 * are filled in.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

namespace WELVOLIA.Common
{
  // Card replacement paid with points: the account, the points before the replacement, the points spent
  // and the points left (VoucherBuilder.PointToCardReplacement).
  public class VoucherPointToCardReplacement : WELVOLIA.CommonA.Voucher
  {
    public VoucherPointToCardReplacement(Int64 OperationId,
                                         String[] VoucherAccountInfo,
                                         Points InitialPoints,
                                         Points SpentPoints,
                                         PrintMode Mode,
                                         SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      LoadVoucher("VoucherPointToCardReplacement");
      LoadVoucherGeneralData(true, false);
      LoadVoucherResources(VoucherAccountInfo, InitialPoints, SpentPoints);
    } // VoucherPointToCardReplacement

    private void LoadVoucherResources(String[] VoucherAccountInfo, Points InitialPoints, Points SpentPoints)
    {
      // A null account info becomes one empty line.
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo ?? new String[] { "" });
      AddString("STR_VOUCHER_POINT_TO_CARD_REPLACEMENT_TITLE", Resource.String("STR_VOUCHER_POINT_TO_CARD_REPLACEMENT_TITLE"));
      AddString("STR_VOUCHER_POINTS_INITIAL", Resource.String("STR_VOUCHER_POINTS_INITIAL") + ":");
      AddPoint("VOUCHER_POINTS_INITIAL", InitialPoints);
      AddString("STR_VOUCHER_POINTS_SPENT", Resource.String("STR_VOUCHER_POINTS_SPENT") + ":");
      AddPoint("VOUCHER_POINTS_SPENT", SpentPoints);
      AddString("STR_VOUCHER_POINTS_FINAL", Resource.String("STR_VOUCHER_POINTS_FINAL") + ":");
      // Both Points values are cast to Decimal to subtract them: 300 initial minus 50 spent gives
      // 250 left.
      AddPoint("VOUCHER_POINTS_FINAL", (Decimal)InitialPoints - (Decimal)SpentPoints);
    } // LoadVoucherResources
  } // VoucherPointToCardReplacement
}
