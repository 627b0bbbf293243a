/*
 * Produces a CashierTransferInformation whose enabled flag and send and receive concepts are read
 * from the CashierTransfer settings each time Create runs.
 */
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common.VoucherBusinessLogic.Factories
{
    public sealed class CashierTransferInformationFactory
    {
        public CashierTransferInformation Create()
        {
            return new CashierTransferInformation
            {
                IsEnabled = CashierTransfer.IsEnabled(),
                ReceiveConcept = CashierTransferReceive.Concept(),
                SendConcept = CashierTransferSend.Concept(),
            };
        }
    }
}
