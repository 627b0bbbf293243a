/*
 * Shared base for "specials" vouchers tied to a cage concept. The protected Create runs the base
 * setup, maps the cage concept into the DTO and stores the operation result. It derives the chip
 * type flag and description from the result's currency type and ISO code, then picks the concept
 * name. The overload without an operation id uses 0.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using WELVOLIA.CommonA;
using System.Data.SqlClient;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public abstract class VoucherSpecialsBaseFactory<T> : VoucherInformationFactory<T> where T : VoucherSpecialsDto, new()
    {
        private readonly CageConceptMapper _cageConceptMapper;

        protected VoucherSpecialsBaseFactory()
        {
            _cageConceptMapper = new CageConceptMapper();
        }

        protected virtual T Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, Bralavia.Vouchers.Application.CashierConceptOperationResult cashierConceptOperationResult,
            CageConceptInformation cageConcept, SqlTransaction sqlTransaction)
        {
            return Create(0, printMode, cashierConceptOperationResult, cageConcept, sqlTransaction);
        }

        protected virtual T Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, Bralavia.Vouchers.Application.CashierConceptOperationResult cashierConceptOperationResult,
            CageConceptInformation cageConcept, SqlTransaction sqlTransaction)
        {
            base.Create(operationId, printMode, sqlTransaction);

            VoucherInformation.CageConcept = _cageConceptMapper.Map(cageConcept);

            VoucherInformation.Result = cashierConceptOperationResult;

            // cashierConceptOperationResult is dereferenced here and below, so a null result
            // throws.
            VoucherInformation.IsChipsType = FeatureChips.IsChipsType(cashierConceptOperationResult.CurrencyType);
            VoucherInformation.ChipTypeDescription = FeatureChips.GetChipTypeDescription(cashierConceptOperationResult.CurrencyType, cashierConceptOperationResult.IsoCode);
            // Payment by ticket shows the configured payment ticket name; otherwise the cage
            // concept's own name is used, so cageConcept.Name is read only on that branch.
            VoucherInformation.ConceptName = cashierConceptOperationResult.isPaymentByTicket
                ? PaymentTicket.GetPaymentTicketName()
                : cageConcept.Name;

            return VoucherInformation;
        }
    }
}
