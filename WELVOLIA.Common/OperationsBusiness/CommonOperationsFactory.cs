using System;
using Bralavia.Database;
using WELVOLIA.Common.OperationsBusiness.Interfaces;

namespace WELVOLIA.Common.OperationsBusiness
{
    /// <summary>
    /// This class can be used to get an instance of OperationsFactory where cashiers sessions data is provided.
    /// </summary>
    public static partial class CommonOperationsFactory
    {
        /// <summary>
        /// Creates a new instance of IOperationsFactory with current CashierSession and Cashier Session info provided by cashierSessionId.
        /// </summary>
        /// <param name="cashierSessionId">cashierSessionId of the Cashier where operations are done.</param>
        /// <returns>IOperationsFactory</returns>
        public static IOperationsFactory Create(Int64 cashierSessionId)
        {
            OperationsFactory operationsFactory;
            // The same transaction serves the lookup of the session given by id; it is not
            // committed, since this only reads.
            using (var db = new DB_TRX())
            {
                var currentCashierSessionInfo = CommonCashierInformation.CashierSessionInfo();
                // Starts from the current session so that, if the lookup fills nothing useful, the
                // factory sees the current session twice.
                var cashierSessionInfo = currentCashierSessionInfo;
                if (!Cashier.GetCashierSessionById(cashierSessionId, out cashierSessionInfo, db.SqlTransaction))
                {
                    cashierSessionInfo = currentCashierSessionInfo;
                }

                // The first argument is the session of the running cashier, the second is the
                // session the operations belong to.
                operationsFactory = new OperationsFactory(
                    OperationsMapper.Map(currentCashierSessionInfo),
                    OperationsMapper.Map(cashierSessionInfo)
                );
            }

            return operationsFactory;
        }
    }
}
