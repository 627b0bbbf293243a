/*
 * Builds the tax-custody voucher DTO. base.Create fills the common fields, then the account lines
 * and custody amount are copied. The split definitions are converted with a mapper held by the
 * factory, and the custody name and concept are read from CommonA.Misc at build time. The same
 * VoucherInformation instance is returned.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherTaxCustodyFactory : VoucherInformationFactory<VoucherTaxCustodyDto>
  {
    private readonly TypeSplitsMapper _typeSplitsMapper;

    public VoucherTaxCustodyFactory()
    {
      _typeSplitsMapper = new TypeSplitsMapper();
    }

    /// <summary>
    /// Overload without an operation id; it forwards 0.
    /// </summary>
    public VoucherTaxCustodyDto Create(PrintMode printMode, string[] voucherAccountInfo, TypeSplitsDto typeSplits, Currency taxCustody, SqlTransaction sqlTransaction)
      => Create(0, printMode, voucherAccountInfo, typeSplits, taxCustody, sqlTransaction);

    public VoucherTaxCustodyDto Create(long operationId, PrintMode printMode, string[] voucherAccountInfo, TypeSplitsDto typeSplits, Currency taxCustody, SqlTransaction sqlTransaction)
    {
      base.Create(operationId, printMode, sqlTransaction);
      VoucherInformation.VoucherAccountInfo = voucherAccountInfo;
      // Converts the tax split DTO into the voucher's own split type; the mapper is created once
      // in the constructor.
      VoucherInformation.Splits = _typeSplitsMapper.Map(typeSplits);
      VoucherInformation.TaxCustody = taxCustody;
      // Name and concept come from CommonA.Misc on each call, not from the arguments, so two calls
      // can differ if those values change between them.
      VoucherInformation.TaxCustodyName = CommonA.Misc.TaxCustodyName();
      VoucherInformation.TaxCustodyConcept = CommonA.Misc.TaxCustodyConcept();
      return VoucherInformation;
    }
  }
}
