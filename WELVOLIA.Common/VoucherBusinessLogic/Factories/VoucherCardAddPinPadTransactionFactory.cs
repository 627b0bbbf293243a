/*
 * Builds the voucher for a card add paid through a pin pad. It stores the exchange result, the
 * mapped pin pad output and the copy type. It then picks a header and footer pair from general
 * parameters. The choice depends on a CompanyA setting whose default changes with the voucher
 * mode.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardAddPinPadTransactionFactory : VoucherInformationFactory<VoucherCardAddPinPadTransactionDto>
  {
    private readonly PinPadMapper _pinPadMapper;

    public VoucherCardAddPinPadTransactionFactory()
    {
      _pinPadMapper = new PinPadMapper();
    }

    public VoucherCardAddPinPadTransactionDto Create(long operationId, PrintMode printMode, CurrencyExchangeResult exchangeResult, bool showOnlyComission, PinPad.PinPadOutput voucherData, VoucherPinPadCopyType voucherPinPadCopyType, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, sqlTransaction);

      VoucherInformation.ExchangeResult = exchangeResult;
      VoucherInformation.ShowOnlyComission = showOnlyComission;
      // Pin pad output is converted to the voucher's own data shape, and every other input is
      // stored as passed.
      VoucherInformation.VoucherData = _pinPadMapper.Map(voucherData);
      VoucherInformation.CopyType = voucherPinPadCopyType;

      // HEADER AND FOOTER
      bool _value_A = true;
      // The default only matters when the CompanyA parameter is absent: in TV voucher mode the
      // default becomes false.
      if (Bralavia.Vouchers.Application.Misc.IsVoucherModeTV()) { _value_A = false; }
      // Example: in TV mode with no CompanyA parameter configured, the default false is returned,
      // so the B header and footer are used; a configured value overrides either default.
      bool _set_company_A = GeneralParam.GetBoolean("Cashier.Voucher", "CompanyA", _value_A);

      if (_set_company_A)
      {
        VoucherInformation.Header = GeneralParam.GetString("Cashier.Voucher", "Voucher.A.Header");
        VoucherInformation.Footer = GeneralParam.GetString("Cashier.Voucher", "Voucher.A.Footer");
      }
      else
      {
        VoucherInformation.Header = GeneralParam.GetString("Cashier.Voucher", "Voucher.B.Header");
        VoucherInformation.Footer = GeneralParam.GetString("Cashier.Voucher", "Voucher.B.Footer");
      }

      return VoucherInformation ;
    }
  }
}
