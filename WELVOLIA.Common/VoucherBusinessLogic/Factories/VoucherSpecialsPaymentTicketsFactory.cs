/*
 * Builds the specials voucher for payment tickets. Two shorter Create overloads default the
 * operation id to 0 and the operation code to NOT_SET and forward to the full one. That overload
 * maps the caller's operation result into the form the base Create takes and runs the shared
 * specials setup. It then adds the operation code, the print-only flag from the payment ticket
 * mode and the ticket id.
 */
using Bralavia.Vouchers.Application;
using Bralavia.Vouchers.Application.Common.Enums.SharedDefinitions;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common.VoucherBusinessLogic.Mappers;
using WELVOLIA.CommonA;
using System.Data.SqlClient;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public class VoucherSpecialsPaymentTicketsFactory : VoucherSpecialsBaseFactory<VoucherSpecialsPaymentTicketsDto>
    {
        #region Attributes

        /// <summary>
        /// Created once in the constructor and reused for every Create call on this factory.
        /// </summary>
        private readonly CashierConceptMapper _cashierConceptMapper;

        #endregion

        #region Constructors

        public VoucherSpecialsPaymentTicketsFactory()
        {
            _cashierConceptMapper = new CashierConceptMapper();
        }

        #endregion

        #region Public Methods
        
        public VoucherSpecialsPaymentTicketsDto Create(Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, CashierConceptOperationResult cashierConceptOperationResult,
            CageConceptInformation cageConcept, long ticketId, SqlTransaction sqlTransaction)
        {
            return Create(0, printMode, OperationCode.NOT_SET, cashierConceptOperationResult, cageConcept, ticketId, sqlTransaction);
        }

        public VoucherSpecialsPaymentTicketsDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, CashierConceptOperationResult cashierConceptOperationResult,
            CageConceptInformation cageConcept, long ticketId, SqlTransaction sqlTransaction)
        {
            return Create(operationId, printMode, OperationCode.NOT_SET, cashierConceptOperationResult, cageConcept, ticketId, sqlTransaction);
        }

        public VoucherSpecialsPaymentTicketsDto Create(long operationId, Vouchers.Application.Common.Enums.VoucherBusinessLogic.PrintMode printMode, OperationCode operationCode,
            CashierConceptOperationResult cashierConceptOperationResult, CageConceptInformation cageConcept, long ticketId, SqlTransaction sqlTransaction)
        {
            // With five arguments this can only be the protected base overload; its return value
            // is not needed because VoucherInformation is read afterwards.
            Create(operationId, printMode, _cashierConceptMapper.Map(cashierConceptOperationResult), cageConcept, sqlTransaction);

            // Set after the base call, which never receives the operation code.
            VoucherInformation.OperationCode = operationCode;
            VoucherInformation.PrintOnlyVoucher = PaymentTicket.GetPaymentTicketMode() == PaymentTicket.PaymentTicketMode.PrintOnlyVoucher;
            VoucherInformation.TicketId = ticketId;

            return VoucherInformation;
        }

        #endregion
    }
}
