/*
 * Builds a card replacement voucher. It maps the replacement parameters into the voucher's type
 * and records whether the card was paid, after the base set-up with operation code and voucher
 * type.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherCardReplacementFactory: VoucherInformationFactory<VoucherCardReplacementDto>
  {    
    private readonly TypeCardReplacementMapper _typeCardReplacementMapper;
    public VoucherCardReplacementFactory()
    {
      _typeCardReplacementMapper = new TypeCardReplacementMapper();
    }
    public VoucherCardReplacementDto Create(long operationId, PrintMode mode, OperationCode operationCode, CashierVoucherType cashierVoucherType, TYPE_CARD_REPLACEMENT paramsReplacement, bool cardPaid, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, mode, operationCode, cashierVoucherType, sqlTransaction);

      // The legacy replacement structure is converted, while CardPaid is copied as given.
      VoucherInformation.Params = _typeCardReplacementMapper.Map(paramsReplacement);
      VoucherInformation.CardPaid = cardPaid;

      return VoucherInformation;
    }
  }
}
