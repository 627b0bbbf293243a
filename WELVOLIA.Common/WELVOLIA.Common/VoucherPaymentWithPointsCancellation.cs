/*
 * Builds the cancellation voucher from the same DTO type as the payment voucher, in the same
 * order. The base voucher takes the DTO's operation id, mode and code, then the voucher named
 * VoucherPaymentWithPointsCancellation is loaded and the general data is added with the DTO's
 * footer flag. Finally the labels and values are filled in. Unlike the payment voucher, it prints
 * no card and no units.
 */
using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;

namespace WELVOLIA.Common
{
  // The cancellation of a product paid with points: the account, the product, the points before the cancellation,
  // the points given back and the points after it (CancelPaymentWithPointsFactory.CreatePaymentCancellationVoucher).
  public class VoucherPaymentWithPointsCancellation : WELVOLIA.CommonA.Voucher
  {
    public VoucherPaymentWithPointsCancellation(VoucherPaymentWithPointsDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, VoucherInformation.OperationCode, SQLTransaction)
    {
      LoadVoucher("VoucherPaymentWithPointsCancellation");
      LoadVoucherGeneralData(VoucherInformation.AddFooter, false);
      LoadVoucherResources(VoucherInformation);
    } // VoucherPaymentWithPointsCancellation

    private void LoadVoucherResources(VoucherPaymentWithPointsDto VoucherInformation)
    {
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherInformation.VoucherAccountInfo ?? new String[] { "" });
      AddString("STR_VOUCHER_PAYMENT_WITH_POINTS_CANCELLATION_TITLE", Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_CANCELLATION_TITLE"));
      AddString("STR_VOUCHER_PAYMENT_WITH_POINTS_PRODUCT", Resource.String("STR_VOUCHER_PAYMENT_WITH_POINTS_PRODUCT") + ":");
      AddString("VOUCHER_PAYMENT_WITH_POINTS_PRODUCT", VoucherInformation.ProductDescription ?? "");
      AddString("STR_VOUCHER_POINTS_INITIAL", Resource.String("STR_VOUCHER_POINTS_INITIAL") + ":");
      AddPoint("VOUCHER_POINTS_INITIAL", VoucherInformation.InitialPoints);
      AddString("STR_VOUCHER_POINTS_RETURNED", Resource.String("STR_VOUCHER_POINTS_RETURNED") + ":");
      // The DTO's SpentPoints is printed under the returned-points key.
      AddPoint("VOUCHER_POINTS_RETURNED", VoucherInformation.SpentPoints);
      AddString("STR_VOUCHER_POINTS_FINAL", Resource.String("STR_VOUCHER_POINTS_FINAL") + ":");
      // The final points add the returned points back: 380 initial plus 120 returned gives 500.
      // This is the reverse of the payment voucher's subtraction.
      AddPoint("VOUCHER_POINTS_FINAL", (Decimal)VoucherInformation.InitialPoints + (Decimal)VoucherInformation.SpentPoints);
    } // LoadVoucherResources
  } // VoucherPaymentWithPointsCancellation
}
