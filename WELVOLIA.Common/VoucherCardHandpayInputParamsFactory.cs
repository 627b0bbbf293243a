/*
 * Assembles the input parameters for a card handpay voucher. One overload copies every value the
 * caller passes. The other takes most values from a handpay register-or-cancel parameter set and
 * derives the rest: the type name from the handpay type and level, the gross-amount flag only in
 * payment-ticket mode for a ticket payment, and deductions only when taxes apply. Both overloads
 * fill the accounting denomination through a shared helper that falls back to "---".
 */
using System;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace WELVOLIA.Common
{
  public sealed class VoucherCardHandpayInputParamsFactory
  {
    /// <summary>
    /// Every argument is stored as given: typeName is not derived from handpayType, and handpayType
    /// goes into Type. Only the accounting denomination is computed.
    /// </summary>
    public VoucherCardHandpayInputParams Create(Int32 terminalId,
                                                String[] voucherAccountInfo,
                                                Boolean isPaymentByTicket,
                                                Boolean isGrossAmount,
                                                Int32 countryId,
                                                Decimal deductions,
                                                Decimal taxPct,
                                                Decimal taxAmount,
                                                Decimal taxBaseAmount,
                                                Decimal initialAmount,
                                                VoucherValidationNumber validationNumber,
                                                Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode,
                                                String denominacionStr,
                                                String denominacionValue,
                                                Currency sessionPlayedAmount,
                                                Decimal amount,
                                                Currency cardBalance,
                                                String typeName,
                                                String terminalProvider,
                                                String terminalName,
                                                HANDPAY_TYPE handpayType,
                                                ENUM_TAX_TYPE taxType)
    {
      String _accountingDenomination = GetAccountingDenomination(terminalId);

      return new VoucherCardHandpayInputParams
      {
        VoucherAccountInfo = voucherAccountInfo,
        TaxType = taxType,
        IsPaymentByTicket = isPaymentByTicket,
        IsGrossAmount = isGrossAmount,
        CountryId = countryId,
        TerminalId = terminalId,
        Deductions = deductions,
        TaxPct = taxPct,
        TaxAmount = taxAmount,
        TaxBaseAmount = taxBaseAmount,
        InitialAmount = initialAmount,
        ValidationNumber = validationNumber,
        Mode = mode,
        DenominacionValue = denominacionValue,
        DenominacionStr = denominacionStr,
        SessionPlayedAmount = sessionPlayedAmount,
        Amount = amount,
        CardBalance = cardBalance,
        TypeName = typeName,
        Type = handpayType,
        TerminalProvider = terminalProvider,
        TerminalName = terminalName,
        AccountingDenomination = _accountingDenomination
      };
    }

    /// <summary>
    /// TaxBasePct from the parameter set is stored as TaxPct. The caller still supplies account
    /// info, ticket flag, initial amount, validation number, print mode, amount and card balance.
    /// </summary>
    public VoucherCardHandpayInputParams Create(String[] voucherAccountInfo,
                                                Boolean isPaymentByTicket,
                                                Currency initialAmount,
                                                VoucherValidationNumber validationNumber,
                                                Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode mode,
                                                Decimal amount,
                                                Currency cardBalance,
                                                Handpays.HandpayRegisterOrCancelParameters handpayRegisterOrCancelParameters)
    {
      // IsGrossAmount, Deductions and AccountingDenomination are not set here; the steps below set
      // them.
      VoucherCardHandpayInputParams _params = new VoucherCardHandpayInputParams {
        VoucherAccountInfo = voucherAccountInfo,
        TaxType = handpayRegisterOrCancelParameters.TaxType,
        IsPaymentByTicket = isPaymentByTicket,
        CountryId = handpayRegisterOrCancelParameters.CountryId,
        TerminalId = handpayRegisterOrCancelParameters.TerminalId,
        TaxPct = handpayRegisterOrCancelParameters.TaxBasePct,
        TaxAmount = handpayRegisterOrCancelParameters.TaxAmount,
        TaxBaseAmount = handpayRegisterOrCancelParameters.TaxBaseAmount,
        InitialAmount = initialAmount,
        ValidationNumber = validationNumber,
        Mode = mode,
        DenominacionValue = handpayRegisterOrCancelParameters.DenominationValue,
        DenominacionStr = handpayRegisterOrCancelParameters.DenominationStr,
        SessionPlayedAmount = handpayRegisterOrCancelParameters.SessionPlayedAmount,
        Amount = amount,
        CardBalance = cardBalance,
        TypeName = Handpays.HandpayTypeString(handpayRegisterOrCancelParameters.HandpayType, handpayRegisterOrCancelParameters.Level),
        Type = handpayRegisterOrCancelParameters.HandpayType,
        TerminalProvider = handpayRegisterOrCancelParameters.TerminalProvider,
        TerminalName = handpayRegisterOrCancelParameters.TerminalName
      };

      // Both conditions must hold. If payment-ticket mode is off or the handpay is not paid with a
      // payment ticket, IsGrossAmount keeps its initial value.
      if (WELVOLIA.CommonA.PaymentTicket.IsPaymentTicketModeEnabled() && handpayRegisterOrCancelParameters.IsPayWithPaymentTicket)
      {
        // The handpay type is read back from _params.Type, which the initializer copied from
        // HandpayType.
        _params.IsGrossAmount = HandPayCommon.IsInGrossAmount(_params.Type);
      }

      // Without applied taxes, Deductions is left unset even though TaxAmount and TaxBaseAmount
      // were still copied.
      if (handpayRegisterOrCancelParameters.IsApplyTaxes)
      {
        _params.Deductions = handpayRegisterOrCancelParameters.TaxAmount;
      }

      _params.AccountingDenomination = GetAccountingDenomination(handpayRegisterOrCancelParameters.TerminalId);
      return _params;
    }

    /// <summary>
    /// Returns the terminal's accounting denomination as text, or "---" when the lookup reports
    /// none.
    /// </summary>
    private String GetAccountingDenomination(Int32 terminalId)
    {
      Decimal _accountingDenom;

      if (WELVOLIA.CommonA.Misc.GetTerminalAccountingDenomination(terminalId, out _accountingDenom))
      {
        // The denomination is formatted by Currency.Format with an empty second argument, then
        // converted to a string.
        return Currency.Format(_accountingDenom, String.Empty).ToString();
      }

      return "---";
    }
  }
}
