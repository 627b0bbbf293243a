/*
 * Fills a cash-desk draw voucher DTO. Create runs the base Create with only the print mode and
 * transaction, so no operation id is passed. It then stores the account lines, the draw result
 * converted by a ResultMapper, the complementary flag, the draw configuration value and four
 * lookup functions. The mapper is built once per factory instance.
 */
using System.Data.SqlClient;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Core.Application.Globalization;
using Bralavia.Customers.Application;
using Bralavia.Drawings.Application;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using VoucherBusinessLogicMappers = WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  /// <summary>
  /// Fills a cash-desk draw voucher. The Func arguments are kept as delegates keyed by a short, so
  /// titles, postfix and prize mode are looked up only when the voucher is rendered.
  /// </summary>
  public sealed class VoucherDrawCashDeskFactory : VoucherInformationFactory<VoucherDrawCashDeskDto>
  {
    /// <summary>
    /// Created once in the constructor and reused by every Create call on this instance; it turns
    /// the incoming draw Result into the form the DTO stores.
    /// </summary>
    private readonly WELVOLIA.Common.VoucherBusinessLogic.Mappers.ResultMapper resultMapper;

    public VoucherDrawCashDeskFactory()
    {
      resultMapper = new WELVOLIA.Common.VoucherBusinessLogic.Mappers.ResultMapper();
    }

    public VoucherDrawCashDeskDto Create(PrintMode mode, string[] voucherAccountInfo, Result cashDeskDrawResult, bool complementaryVoucher, ENUM_DRAW_CONFIGURATION cashDeskId, System.Func<short, string> getCashDeskPostfij, System.Func<short, PrizeMode> getPrizeMode, System.Func<short, string> getCashDeskDrawVoucherComplementaryTitle, System.Func<short, string> getCashDeskDrawVoucherTitle, SqlTransaction sqlTransaction)
    {
      base.Create(mode, sqlTransaction);

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.CashDeskDrawResult = resultMapper.Map(cashDeskDrawResult);
      VoucherInformation.ComplementaryVoucher = complementaryVoucher;
      // cashDeskId is an ENUM_DRAW_CONFIGURATION value and is copied unchanged.
      VoucherInformation.CashDeskId = cashDeskId;
      // None of the four Func arguments is invoked in this method, so a null delegate is stored
      // without error here.
      VoucherInformation.GetCashDeskPostfij = getCashDeskPostfij;
      VoucherInformation.GetPrizeMode = getPrizeMode;
      VoucherInformation.GetCashDeskDrawVoucherComplementaryTitle = getCashDeskDrawVoucherComplementaryTitle;
      VoucherInformation.GetCashDeskDrawVoucherTitle = getCashDeskDrawVoucherTitle;

      return VoucherInformation;
    }
  }
}
