/*
 * Builds the voucher for a product paid with points from a single DTO. The constructor hands the
 * DTO's operation id, print mode and operation code to the base voucher. It then loads the voucher
 * named VoucherPaymentWithPoints, adds the general data with the DTO's footer flag, and fills in
 * labels and values. Each label is the resource string of its own key plus a colon. Each value
 * goes under the same key without the STR_ prefix.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common
{
  // A product paid with points at the cashier: the account, the card, the product and its units, the points before
  // the payment, the points spent and the points left (CreatePaymentWithPointsFactory.CreatePaymentVoucher).
  public class VoucherPaymentWithPoints : WELVOLIA.CommonA.Voucher
  {
    public VoucherPaymentWithPoints(VoucherPaymentWithPointsDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, VoucherInformation.OperationCode, SQLTransaction)
    {
      LoadVoucher("VoucherPaymentWithPoints");
      LoadVoucherGeneralData(VoucherInformation.AddFooter, false);
      LoadVoucherResources(VoucherInformation);
    } // VoucherPaymentWithPoints

    private void LoadVoucherResources(VoucherPaymentWithPointsDto VoucherInformation)
    {
      // A null account info becomes one empty line, and a null track data or product description
      // becomes an empty string, so every key still gets a value.
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherInformation.VoucherAccountInfo ?? new String[] { "" });
      AddString("STR_VOUCHER_PAYMENT_WITH_POINTS_TITLE", Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_TITLE"));
      AddString("STR_VOUCHER_CARD_CARD_ID", Resource.String("STR_VOUCHER_CARD_CARD_ID") + ":");
      AddString("VOUCHER_CARD_CARD_ID", VoucherInformation.TrackData ?? "");
      AddString("STR_VOUCHER_PAYMENT_WITH_POINTS_PRODUCT", Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_PRODUCT") + ":");
      AddString("VOUCHER_PAYMENT_WITH_POINTS_PRODUCT", VoucherInformation.ProductDescription ?? "");
      AddString("STR_VOUCHER_PAYMENT_WITH_POINTS_UNITS", Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_UNITS") + ":");
      AddString("VOUCHER_PAYMENT_WITH_POINTS_UNITS", VoucherInformation.ProductUnits.ToString());
      AddString("STR_VOUCHER_POINTS_INITIAL", Resource.String("STR_VOUCHER_POINTS_INITIAL") + ":");
      AddPoint("VOUCHER_POINTS_INITIAL", VoucherInformation.InitialPoints);
      AddString("STR_VOUCHER_POINTS_SPENT", Resource.String("STR_VOUCHER_POINTS_SPENT") + ":");
      AddPoint("VOUCHER_POINTS_SPENT", VoucherInformation.SpentPoints);
      AddString("STR_VOUCHER_POINTS_FINAL", Resource.String("STR_VOUCHER_POINTS_FINAL") + ":");
      // The points left are derived here rather than read from the DTO: 500 initial minus 120
      // spent gives 380.
      AddPoint("VOUCHER_POINTS_FINAL", (Decimal)VoucherInformation.InitialPoints - (Decimal)VoucherInformation.SpentPoints);
    } // LoadVoucherResources
  } // VoucherPaymentWithPoints
}
