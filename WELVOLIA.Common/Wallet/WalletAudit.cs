/*
 * Writes one audit row to WAM_AUDIT that links an external transaction id to an operation, an
 * account and an action code, with an optional card number and type plus the card amount and
 * charges. The insert runs inside the caller's transaction, so the row is kept only if the caller
 * commits. The timestamp comes from the database server's GETDATE(), not the application clock.
 * Failures, whether an unexpected row count or an exception, are logged and returned as false, and
 * nothing is thrown to the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.Wallet
{
    public static class WalletAudit
    {
        /// <summary>
        /// OperationType is stored in WAU_ACTION. SqlTrx must be open, since its connection runs
        /// the command.
        /// </summary>
        public static bool RegisterTransactionIdWithOperationId(String TransactionId, Int64 OperationId, Int64 AccountId, Int32 OperationType, String CardNumber, String CardType, Decimal CardOperationAmount, Decimal CardOperationCharges, SqlTransaction SqlTrx)
        {
            StringBuilder _sb;

            try
            {

                _sb = new StringBuilder();

                _sb.AppendLine(" INSERT INTO    WAM_AUDIT          ");
                _sb.AppendLine("              ( WAU_TRANSACTION_ID ");
                _sb.AppendLine("              , WAU_OPERATION_ID   ");
                _sb.AppendLine("              , WAU_ACCOUNT_ID     ");
                _sb.AppendLine("              , WAU_ACTION         ");
                _sb.AppendLine("              , WAU_DATETIME      ");
                _sb.AppendLine("              , WAU_CARD_NUMBER    ");
                _sb.AppendLine("              , WAU_CARD_TYPE      ");
                _sb.AppendLine("              , WAU_CARD_OPERATION_AMOUNT ");
                _sb.AppendLine("              , WAU_CARD_OPERATION_CHARGES )");
                _sb.AppendLine("      VALUES                       ");
                _sb.AppendLine("              ( @pTransactionId    ");
                _sb.AppendLine("              , @pOperationId      ");
                _sb.AppendLine("              , @pAccountId        ");
                _sb.AppendLine("              , @pAction           ");
                _sb.AppendLine("              , GETDATE()         ");
                _sb.AppendLine("              , @pCardNumber       ");
                _sb.AppendLine("              , @pCardType         ");
                _sb.AppendLine("              , @pOperationAmount  ");
                _sb.AppendLine("              , @pOperationCharges )");

                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // NVarChar parameters given without a size take their length from the value.
                    _cmd.Parameters.Add("@pTransactionId", SqlDbType.NVarChar).Value = TransactionId;
                    _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
                    _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
                    _cmd.Parameters.Add("@pAction", SqlDbType.Int).Value = OperationType;
                    // Check if CardNumber is null.
                    _cmd.Parameters.Add("@pCardNumber", SqlDbType.NVarChar).Value = (CardNumber == null) ? (object)DBNull.Value : CardNumber;
                    // Uses the same null-to-DBNull mapping as the card number, so a missing card
                    // type is stored as SQL NULL.
                    _cmd.Parameters.Add("@pCardType", SqlDbType.NVarChar).Value = (CardType == null) ? (object)DBNull.Value : CardType;
                    _cmd.Parameters.Add("@pOperationAmount", SqlDbType.Money).Value = CardOperationAmount;
                    _cmd.Parameters.Add("@pOperationCharges", SqlDbType.Money).Value = CardOperationCharges;

                    // Any result other than exactly one inserted row counts as a failure and is
                    // reported through WriteLog at error level with the identifying values.
                    if (_cmd.ExecuteNonQuery() != 1)
                    {
                        WELVOLIA.CommonA.Misc.WriteLog(String.Format("WalletAudit.RegisterTransferOperation - Error inserting into WAM_AUDIT table. TransactionId: {0}, OperationId: {1}, AccountId: {2}, Action: {3}", TransactionId, OperationId, AccountId, OperationType), Log.Type.Error);

                        return false;
                    }
                }
            }
            catch (Exception _ex)
            {
                // The exception path logs the same identifying values and then the exception
                // itself before returning false.
                Log.Error(String.Format("WalletAudit.RegisterTransferOperation -> TransactionId: {0}, OperationId: {1}, AccountId: {2}, Action: {3}", TransactionId, OperationId, AccountId, OperationType));
                Log.Exception(_ex);

                return false; 
            }

            return true;
        }
    }
}
