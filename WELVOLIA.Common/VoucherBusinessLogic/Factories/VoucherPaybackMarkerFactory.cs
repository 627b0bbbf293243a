/*
 * Builds the payback-marker voucher DTO. After base.Create fills the common fields, it stores the
 * account lines and the amount as given. It then converts the credit line into the DTO's own
 * credit-line section, using a mapper held by the factory.
 */
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherPaybackMarkerFactory : VoucherInformationFactory<VoucherPaybackMarkerDto>
  {
    private readonly CreditLineInformationMapper _creditLineInformationMapper;

    public VoucherPaybackMarkerFactory()
    {
      _creditLineInformationMapper = new CreditLineInformationMapper();
    }

    public VoucherPaybackMarkerDto Create(long operationId, PrintMode printMode, string[] voucherAccountInfo, Currency creditGiven, CreditLines.CreditLine creditLine, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, sqlTransaction);
      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      // The creditGiven argument is what ends up in AmountPaid.
      VoucherInformation.AmountPaid = creditGiven;
      // The mapper instance is created in the constructor and reused across calls.
      VoucherInformation.CreditLineInformation = _creditLineInformationMapper.Map(creditLine);
      return VoucherInformation;
    }
  }
}
