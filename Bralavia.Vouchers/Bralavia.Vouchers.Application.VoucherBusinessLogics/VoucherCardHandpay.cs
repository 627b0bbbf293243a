using System;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Handpay paid to the card: terminal, handpay type and amount, taxes, the card balance before and
  // after, and the ticket validation number when the handpay came with one.
  public class VoucherCardHandpay : Voucher
  {
    public VoucherCardHandpay(VoucherCardHandpayDto VoucherInformation, SqlTransaction SQLTransaction)
      : base(VoucherInformation.OperationId, VoucherInformation.Mode, VoucherInformation.OperationCode, SQLTransaction)
    {
      // The voucher the local payment system made (Online, on its data thread) keeps that voucher's id, which it
      // prints and is saved under, as VoucherHandpayAuthorized does; Offline keeps the voucher's own.
      if (VoucherInformation.WorkMode == VoucherWorkModes.Online && VoucherInformation.VoucherId > 0)
      {
        VoucherId = VoucherInformation.VoucherId;
      }

      LoadVoucherTemplate("VoucherCardHandpay");
      LoadVoucherResources(VoucherInformation);
    } // VoucherCardHandpay

    private void LoadVoucherResources(VoucherCardHandpayDto VoucherInformation)
    {
      VoucherCardHandpayInputParams _params;
      String _taxes;
      String _validation;

      _params = VoucherInformation.InputParams;

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _params.VoucherAccountInfo ?? new String[] { "" });
      AddString("STR_VOUCHER_CARD_HANDPAY_TITLE", Resource.String("STR_VOUCHER_CARD_HANDPAY_TITLE"));
      AddString("STR_VOUCHER_TERMINAL_NAME", Resource.String("STR_VOUCHER_TERMINAL_NAME") + ":");
      AddString("VOUCHER_TERMINAL_NAME", _params.TerminalName);
      AddString("STR_VOUCHER_TERMINAL_PROVIDER", (VoucherInformation.TerminalReportProviderColumnName ?? "") + ":");
      AddString("VOUCHER_TERMINAL_PROVIDER", _params.TerminalProvider);
      AddString("STR_VOUCHER_HANDPAY_TYPE", Resource.String("STR_VOUCHER_HANDPAY_TYPE") + ":");
      AddString("VOUCHER_HANDPAY_TYPE", _params.TypeName);
      AddString("STR_VOUCHER_HANDPAY_AMOUNT", Resource.String("STR_VOUCHER_HANDPAY_AMOUNT") + ":");
      AddCurrency("VOUCHER_HANDPAY_AMOUNT", _params.Amount);
      AddString("STR_VOUCHER_BALANCE_INITIAL", Resource.String("STR_VOUCHER_BALANCE_INITIAL") + ":");
      AddCurrency("VOUCHER_BALANCE_INITIAL", _params.InitialAmount);
      AddString("STR_VOUCHER_BALANCE_FINAL", Resource.String("STR_VOUCHER_BALANCE_FINAL") + ":");
      AddCurrency("VOUCHER_BALANCE_FINAL", _params.CardBalance);

      // Taxes: the caller's taxes HTML of the tax base, or nothing when no tax applies.
      _taxes = "";
      if (VoucherInformation.GetTaxesHtml != null && _params.TaxAmount != 0)
      {
        _taxes = VoucherInformation.GetTaxesHtml(_params.TaxBaseAmount, true, true, false, true, VoucherInformation.OperationCode, _params.TaxType, _params.CountryId);
      }
      AddStringHTML("VOUCHER_TAXES", _taxes);

      _validation = "";
      if (_params.ValidationNumber != null && _params.ValidationNumber.ValidationNumber > 0)
      {
        _validation = VoucherInformation.FormatValidationNumber != null
                    ? VoucherInformation.FormatValidationNumber(_params.ValidationNumber.ValidationNumber, _params.ValidationNumber.CreatedTerminalType, false, false)
                    : WELVOLIA.Common.VoucherValidationNumber.GetFormatedValidationNumber(_params.ValidationNumber.ValidationNumber);
      }
      AddString("VOUCHER_VALIDATION_NUMBER", _validation);
    } // LoadVoucherResources
  } // VoucherCardHandpay
}
