/*
 * Builds the TITO ticket operation voucher DTO. base.Create fills the common fields, then the
 * validation numbers are stored twice: once as the raw list and once as formatted strings. An
 * optional ticket is converted by a mapper held by the factory. All values are written onto the
 * same VoucherInformation instance, which is returned.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;
using System.Collections.Generic;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using WELVOLIA.CommonA.TITO;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTitoTicketOperationFactory : VoucherInformationFactory<VoucherTitoTicketOperationDto>
  {
    private readonly TicketMapper _ticketMapper;

    public VoucherTitoTicketOperationFactory()
    {
      _ticketMapper = new TicketMapper();
    }

    /// <summary>
    /// Print mode comes before operation id here, the reverse of most sibling factories. The
    /// ticket, footer and terminal-name settings are optional.
    /// </summary>
    public VoucherTitoTicketOperationDto Create(PrintMode printMode, long operationId, OperationCode operationCode, string[] voucherAccountInfo,
      bool isDiscardOperation, List<VoucherValidationNumber> voucherValidationNumbers, SqlTransaction sqlTransaction, Ticket ticket = null, bool addFooter = true, bool showTerminalName = false)
    {
      base.Create(operationId, printMode, operationCode, sqlTransaction);
      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      VoucherInformation.IsDiscardOperation = isDiscardOperation;
      VoucherInformation.ValidationNumbers = voucherValidationNumbers;
      // A fresh list is created on each call, so formatted numbers from an earlier call are not
      // carried over.
      VoucherInformation.ValidationNumber = new List<string>();

      // Produces one formatted string per input entry, in list order; a null
      // voucherValidationNumbers list throws here.
      voucherValidationNumbers.ForEach(vvn => VoucherInformation.ValidationNumber.Add(ValidationNumberManager.FormatValidationNumber(vvn.ValidationNumber, (int)vvn.ValidationType, true, true)));
      // The mapper receives null when no ticket is given.
      VoucherInformation.Ticket = _ticketMapper.Map(ticket);
      VoucherInformation.AddFooter = addFooter;
      VoucherInformation.ShowTerminalName = showTerminalName;

      return VoucherInformation;
    }
  }
}
