using System;
using WELVOLIA.Common.AutoPrint.Entities;

namespace WELVOLIA.Common
{
  // Cash out (card redeem) voucher of company A, built from the cash out entity: the account, the
  // balance before the redeem, how it is paid (cash, check and check code), the payment order barcode
  // and the TITO validation numbers of a ticket payment (VoucherBuilder.CashOut).
  public class VoucherCashOut : WELVOLIA.CommonA.Voucher
  {
    public VoucherCashOut(VoucherCashOutEntity VoucherCashoutEntity)
      : base(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.Mode, VoucherCashoutEntity.OperationCode, VoucherCashoutEntity.SQLTransaction)
    {
      // A reprint of the local payment system's voucher takes its id, which the voucher prints and is saved under
      // (as VoucherHandpayAuthorized keeps the id of a voucher printed in the data thread).
      if (VoucherCashoutEntity.WorkMode == (Int32)Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.VoucherMode.RePrintMode
          && VoucherCashoutEntity.VoucherId > 0)
      {
        VoucherId = VoucherCashoutEntity.VoucherId;
      }

      LoadVoucher("VoucherCashOut");

      LoadHeader(VoucherCashoutEntity.SplitInformation.company_a.header);
      LoadFooter(VoucherCashoutEntity.SplitInformation.company_a.footer, VoucherCashoutEntity.SplitInformation.company_a.footer_dev ?? "");
      LoadVoucherGeneralData(true, false);

      LoadVoucherResources(VoucherCashoutEntity);
    } // VoucherCashOut

    private void LoadVoucherResources(VoucherCashOutEntity VoucherCashoutEntity)
    {
      String _title;
      String _validation_numbers;

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherCashoutEntity.VoucherAccountInfo ?? new String[] { "" });

      _title = Resource.String("STR_VOUCHER_CARD_REDEEM_TOTAL_TITLE");
      if (!String.IsNullOrEmpty(VoucherCashoutEntity.SplitInformation.company_a.cash_out_voucher_title))
      {
        _title = VoucherCashoutEntity.SplitInformation.company_a.cash_out_voucher_title;
      }
      AddString("VOUCHER_CASH_OUT_TITLE", _title);

      AddString("STR_VOUCHER_CARD_REDEEM_BALANCE_INITIAL", Resource.String("STR_VOUCHER_CARD_REDEEM_BALANCE_INITIAL") + ":");
      AddCurrency("VOUCHER_BALANCE_INITIAL", VoucherCashoutEntity.BalanceBeforeCashOut);

      AddString("STR_VOUCHER_CASH_PAYMENT", Resource.String("STR_VOUCHER_CASH_PAYMENT") + ":");
      AddCurrency("VOUCHER_CASH_PAYMENT", VoucherCashoutEntity.CashPayment);

      // The check lines print only when part of the redeem is paid by check.
      AddString("STR_VOUCHER_CHECK_PAYMENT", VoucherCashoutEntity.CheckPayment == 0 ? "" : Resource.String("STR_VOUCHER_CHECK_PAYMENT") + ":");
      AddStringIf("VOUCHER_CHECK_PAYMENT", VoucherCashoutEntity.CheckPayment.ToString(), VoucherCashoutEntity.CheckPayment != 0);
      AddStringIf("VOUCHER_CHECK_CODE", VoucherCashoutEntity.CheckCode, VoucherCashoutEntity.CheckPayment != 0);

      AddString("VOUCHER_BARCODE_EXTERNAL", VoucherCashoutEntity.BarCodeExternal ?? "");

      _validation_numbers = "";
      if (VoucherCashoutEntity.ValidationNumbers != null)
      {
        foreach (VoucherValidationNumber _number in VoucherCashoutEntity.ValidationNumbers)
        {
          _validation_numbers += VoucherValidationNumber.GetFormatedValidationNumber(_number.ValidationNumber) + " ";
        }
      }
      AddString("VOUCHER_VALIDATION_NUMBERS", _validation_numbers.Trim());

      AddString("STR_VOUCHER_CLIENT_SIGN", Resource.String("STR_VOUCHER_CLIENT_SIGN") + ":");
    } // LoadVoucherResources
  } // VoucherCashOut
}
