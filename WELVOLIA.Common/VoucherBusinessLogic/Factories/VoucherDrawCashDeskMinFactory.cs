/*
 * Builds the minimal cash-desk draw voucher. After the inherited Create, it stores the draw result
 * converted by ResultMapper, the complementary flag and the draw configuration value passed as
 * cashDeskId. It also stores GetCashDeskPostfij and GetPrizeMode taken from
 * CashDeskDrawBusinessLogic.
 */
using System.Data.SqlClient;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
  using Bralavia.Constants.Legacy.CashDeskDraw;
  using Bralavia.Constants.Legacy;

  public sealed class VoucherDrawCashDeskMinFactory : VoucherPrinterFactory<VoucherDrawCashDeskMinDto>
  {
    /// <summary>
    /// Created once per factory and reused for every Create call.
    /// </summary>
    private readonly ResultMapper _resultMapper;

    public VoucherDrawCashDeskMinFactory()
    {
      _resultMapper = new ResultMapper();
    }
      
    public VoucherDrawCashDeskMinDto Create(Result cashDeskDrawResult,
                                            bool complementaryVoucher,
                                            ENUM_DRAW_CONFIGURATION cashDeskId)
    {
      Create();

      VoucherPrinter.CashDeskDrawResult = _resultMapper.Map(cashDeskDrawResult);
      VoucherPrinter.ComplementaryVoucher = complementaryVoucher;
      VoucherPrinter.CashDeskId = cashDeskId;
      VoucherPrinter.GetCashDeskPostfij = CashDeskDrawBusinessLogic.GetCashDeskPostfij;
      VoucherPrinter.GetPrizeMode = CashDeskDrawBusinessLogic.GetPrizeMode;
        
      return VoucherPrinter;
    }
  }
}
