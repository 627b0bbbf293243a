/*
 * Builds the voucher for an authorized handpay. Create runs the base Create, then a private helper
 * turns the handpay input parameters, calculated amounts, handpay record, updated id and optional
 * ticket into the voucher's input parameters. The print mode, a taxes HTML block and the provider
 * report column name are set afterwards. A card data factory, built once per instance, converts
 * account data loaded in the helper.
 */
using System.Data.SqlClient;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System;
using static WELVOLIA.Common.Handpays;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherHandpayAuthorizedFactory : VoucherInformationFactory<VoucherHandpayAuthorizedDto>
  {
    private readonly CardDataFactory _cardDataFactory;

    public VoucherHandpayAuthorizedFactory()
    {
      _cardDataFactory = new CardDataFactory();
    }

    public VoucherHandpayAuthorizedDto Create(PrintMode printMode, OperationCode operationCode, Handpays.HandpayAuthorizedInputParams handpayAuthorizedInputParams, Handpays.HPAmountsCalculated hPAmountsCalculated, HandPayCommon handpay, long hpIdUpdated, Ticket ticket, SqlTransaction sqlTransaction)
    {
      // Overload without an operation id; it sends 0 as the operation id to the full Create.
      return Create(0, printMode, operationCode, handpayAuthorizedInputParams, hPAmountsCalculated, handpay, hpIdUpdated, ticket, sqlTransaction);
    }

    public VoucherHandpayAuthorizedDto Create(long operationId, PrintMode printMode, OperationCode operationCode, Handpays.HandpayAuthorizedInputParams handpayAuthorizedInputParams, Handpays.HPAmountsCalculated hPAmountsCalculated, HandPayCommon handpay, long hpIdUpdated, Ticket ticket, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, operationCode, sqlTransaction);

      VoucherInformation.InputParams = CreateVoucherHandpayAuthorizedInputParams(handpayAuthorizedInputParams, hPAmountsCalculated, handpay, hpIdUpdated, ticket);
      // Must follow the helper, which always sets Mode to Duplicate; without this line every
      // voucher would carry Duplicate whatever printMode was.
      VoucherInformation.InputParams.Mode = printMode;
      // With floor dual currency enabled, the total redeemed stands in as the tax base; otherwise
      // the handpay's own tax base amount is used.
      Currency taxBaseAmount = Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled()
          ? VoucherInformation.InputParams.TotalRedeemed
          : VoucherInformation.InputParams.TaxBaseAmount;
      // A zero tax amount sends a tax base of 0 whatever was chosen above. For example, TaxAmount
      // 0 with TaxBaseAmount 500 still passes 0, while TaxAmount 50 passes the chosen base.
      VoucherInformation.TaxesHtml = DevolutionPrizeParts.GetTaxesHtml((decimal)VoucherInformation.InputParams.TaxAmount != 0 ? taxBaseAmount : (Currency)0m, true, true, false, true, operationCode, VoucherInformation.InputParams.TaxType, VoucherInformation.InputParams.CountryId);
      VoucherInformation.ReportColumnName = TerminalReport.GetReportColumnName(ReportColumn.Provider); 

      return VoucherInformation;
    }

    /// <summary>
    /// Copies eleven fields straight from the handpay input parameters, then takes the redeemed,
    /// tax and paid totals from the cash-redeem calculation before adding card, barcode, country
    /// and id data.
    /// </summary>
    private Bralavia.Vouchers.Application.VoucherHandpayAuthorizedInputParams CreateVoucherHandpayAuthorizedInputParams(Handpays.HandpayAuthorizedInputParams handpayAuthorizedInputParams, Handpays.HPAmountsCalculated hPAmountsCalculated, HandPayCommon handpay, long hpIdUpdated, Ticket ticket)
    {
      Bralavia.Vouchers.Application.VoucherHandpayAuthorizedInputParams inputParams = new Bralavia.Vouchers.Application.VoucherHandpayAuthorizedInputParams()
      {
        TerminalName = handpayAuthorizedInputParams.TerminalName,
        TerminalProvider = handpayAuthorizedInputParams.TerminalProvider,
        TypeName = handpayAuthorizedInputParams.TypeName,
        TaxBaseAmount = handpayAuthorizedInputParams.TaxBaseAmount,
        TaxAmount = handpayAuthorizedInputParams.TaxAmount,
        TaxPct = handpayAuthorizedInputParams.TaxPct,
        TerminalId = handpayAuthorizedInputParams.TerminalId,
        DenominacionStr = handpayAuthorizedInputParams.DenominacionStr,
        DenominacionValue = handpayAuthorizedInputParams.DenominacionValue,
        SessionPlayedAmount = handpayAuthorizedInputParams.SessionPlayedAmount,
        TaxType = handpayAuthorizedInputParams.TaxType
      };

      inputParams.TotalRedeemed = hPAmountsCalculated.CashRedeem.TotalRedeemed;
      // CardData is never set by the initializer above, so this block runs whenever the handpay
      // has a card. It loads the account outside the caller's transaction.
      if (inputParams.CardData == null && handpay.Card != null)
      {
        CardData cd = new CardData();
        CardData.DB_CardGetAllData(handpay.Card.AccountId, cd, false);
        inputParams.CardData = _cardDataFactory.Create(cd);
      }
      inputParams.Taxes = hPAmountsCalculated.CashRedeem.TotalTaxes;
      inputParams.TotalToPay = hPAmountsCalculated.CashRedeem.TotalPaid;
      inputParams.Mode = Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode.Duplicate;
      // Defaults for the no-ticket case are a shown but empty barcode. With a ticket, the number
      // is formatted from its validation number, and the flag is cleared when the handpay type's
      // barcode is printable.
      inputParams.PrintBarCodeNumber = true;
      inputParams.BarCodeNumber = String.Empty;

      if (ticket != null)
      {
        inputParams.BarCodeNumber = WELVOLIA.Common.VoucherValidationNumber.GetFormatedValidationNumber(ticket.ValidationNumber);
        if (WELVOLIA.CommonA.PaymentTicket.BarcodePrintable(handpayAuthorizedInputParams.HpType))
        {
          inputParams.PrintBarCodeNumber = false;
        }
      }

      // Country stays 0 when the handpay has no card; with a card, it comes from the related
      // player's country.
      inputParams.CountryId = 0;
      if (handpay.Card != null)
      {
        inputParams.CountryId = handpay.Card.GetRelatedPlayerCountry;
      }
      inputParams.Id = hpIdUpdated;

      return inputParams;
    }
  }
}
