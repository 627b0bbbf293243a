/*
 * Builds the specials voucher DTO entirely through the specials base factory. Both overloads pass
 * the cashier concept result and cage concept straight through and return whatever the base
 * returns, adding no fields of their own.
 */
using Bralavia.Common.Shared;
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Vouchers.Application.BusinessLogics;
using Bralavia.Vouchers.Application.BusinessLogics.Command;
using Bralavia.Vouchers.Application.Common.Enums;
using Bralavia.Vouchers.Application.VoucherBusinessLogics;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
  public sealed class VoucherSpecialsFactory : VoucherSpecialsBaseFactory<VoucherSpecialsDto>
  {
    /// <summary>
    /// This overload forwards to the base overload without an operation id rather than passing 0 as
    /// most sibling factories do.
    /// </summary>
    public VoucherSpecialsDto Create(PrintMode printMode, CashierConceptOperationResult cashierConceptOperationResult, CageConceptInformation cageConcept, SqlTransaction sqlTransaction)
     => base.Create(printMode, cashierConceptOperationResult, cageConcept, sqlTransaction);

    /// <summary>
    /// Same pass-through, with an explicit operation id.
    /// </summary>
    public VoucherSpecialsDto Create(long operationId, PrintMode printMode, CashierConceptOperationResult cashierConceptOperationResult, CageConceptInformation cageConcept, SqlTransaction sqlTransaction) 
      => base.Create(operationId, printMode, cashierConceptOperationResult, cageConcept, sqlTransaction);
  }
}
