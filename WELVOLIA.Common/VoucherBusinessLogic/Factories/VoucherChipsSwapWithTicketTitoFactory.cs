/*
 * Builds the voucher DTO for a chips swap paid with TITO tickets. Create first runs the base
 * Create with the operation id, print mode and transaction. It then copies the tickets dictionary,
 * the dealer-copy flag and the account lines onto VoucherInformation, and fills splits and chips
 * data through two mappers. Both mappers are built once in the constructor and reused on every
 * call.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.CommonExtended;
using VoucherBusinessLogicMappers = WELVOLIA.Common.VoucherBusinessLogic.Mappers;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherChipsSwapWithTicketTitoFactory : VoucherInformationFactory<VoucherChipsSwapWithTicketTitoDto>
  {
    private readonly VoucherBusinessLogicMappers.TypeSplitsMapper _typeSplitsMapper;
    private readonly VoucherBusinessLogicMappers.ChipsInformationMapper _chipsInformationMapper;

    public VoucherChipsSwapWithTicketTitoFactory()
    {
      _typeSplitsMapper = new VoucherBusinessLogicMappers.TypeSplitsMapper();
      _chipsInformationMapper = new VoucherBusinessLogicMappers.ChipsInformationMapper();
    }

    public VoucherChipsSwapWithTicketTitoDto Create(long operationId, PrintMode printMode, string[] voucherAccountInfo, TypeSplitsDto typeSplits, FeatureChips.ChipsOperation chipsOperation, IDictionary<long, decimal> tickets, bool isDealerCopy, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, sqlTransaction);

      VoucherInformation.Tickets = tickets;
      VoucherInformation.IsDealerCopy = isDealerCopy;
      // FormatValidationNumber and LoadTicket are referenced with no argument list, so nothing is
      // formatted or loaded for a particular ticket here; the DTO holds what those members refer
      // to.
      VoucherInformation.FormatValidationNumber = WELVOLIA.CommonA.TITO.ValidationNumberManager.FormatValidationNumber;

      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.LoadTicket = WELVOLIA.CommonA.Ticket.LoadTicket;
      VoucherInformation.Splits = _typeSplitsMapper.Map(typeSplits);
      VoucherInformation.ChipsInformation = _chipsInformationMapper.Map(chipsOperation);

      return VoucherInformation;
    }
  }
}
