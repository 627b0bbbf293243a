/*
 * Builds the payment ticket voucher for a machine refill. The base Create fills the data for the
 * operation, then the caller's title, terminal name, ticket id, amount and ISO code are stored.
 * Three values are read at call time: whether the currency exchange type counts as chips, the
 * payment ticket mode and the payment ticket name.
 */
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using _Application = Bralavia.Vouchers.Application;
  using PaymentTicket = WELVOLIA.CommonA.PaymentTicket;
  public class VoucherPaymentTicketsEGMRefillFactory : VoucherInformationFactory<Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherPaymentTicketsEGMRefillDto>
  {
    /// <summary>
    /// Virtual, so a derived factory can replace how the refill voucher is filled.
    /// </summary>
    public virtual VoucherPaymentTicketsEGMRefillDto Create(long operationId, 
                                                           _Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode,
                                                            string voucherTitle, 
                                                            string terminalName, 
                                                            CurrencyExchangeType currencyExchangeType, 
                                                            string isoCode,
                                                            long ticketId, 
                                                            decimal amount,
                                                            SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, sqlTransaction);

      VoucherInformation.VoucherTitle = voucherTitle;
      VoucherInformation.TerminalName = terminalName;
      VoucherInformation.IsChipsType = FeatureChips.IsChipsType(currencyExchangeType);
      // True only when the payment ticket mode read at this moment is PrintOnlyVoucher; any other
      // mode gives false.
      VoucherInformation.PrintOnlyVoucher = PaymentTicket.GetPaymentTicketMode() == PaymentTicket.PaymentTicketMode.PrintOnlyVoucher;
      VoucherInformation.TicketId = ticketId;
      // The item name comes from the payment ticket settings, while the item amount comes from the
      // caller.
      VoucherInformation.ItemName = PaymentTicket.GetPaymentTicketName();
      VoucherInformation.ItemAmount = amount;
      VoucherInformation.IsoCode = isoCode;

      return VoucherInformation;
    }
  }
}
