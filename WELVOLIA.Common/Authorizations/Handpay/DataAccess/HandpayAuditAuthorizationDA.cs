/*
 * Writes one authorization audit record to the authorization_audit table. The single method binds
 * each field of an AuthorizationAudit to a named parameter and runs the insert inside its own
 * DB_TRX, then commits it. Any exception is logged and rethrown, so the caller sees the failure.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.Authorizations.Entities;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
    public class HandpayAuditAuthorizationDA : IHandpayAuditAuthorizationDA
    {
        public void CreateHandpayAuditAuthorization(AuthorizationAudit audit)
        {
            // Each @p name in the VALUES list must match a parameter added below character for
            // character, including the spellings @pProdileId and @pLimitMaxAmountp. Renaming one
            // side alone leaves the statement referring to an undeclared variable, and the insert
            // fails.
            String strSQL = @"   INSERT INTO authorization_audit
                                   (aa_user_id
                                   ,aa_profile_id
                                   ,aa_authorizer_user_id
                                   ,aa_authorizer_user_name                                    
                                   ,aa_authorizer_profile_id
                                   ,aa_amount
                                   ,aa_limit_min_amount
                                   ,aa_limit_max_amount
                                   ,aa_date
                                   ,aa_type
                                   ,aa_type_identifier
                                   ,aa_operation_id)
                             VALUES
                                   (@pUserId
                                   ,@pProdileId
                                   ,@pAuthorizedUserId
                                   ,@pAuthorizedUserName
                                   ,@pAuthorizedProfileId
                                   ,@pAmount
                                   ,@pLimitMinAmount
                                   ,@pLimitMaxAmountp
                                   ,@pDate
                                   ,@pType
                                   ,@pIdentifier
                                   ,@pOperationId)";

            try
            {
                using (DB_TRX _trx = new DB_TRX())
                {
                    using (SqlCommand sqlComm = new SqlCommand(strSQL, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
                    {
                        sqlComm.Parameters.AddWithValue("@pUserId", audit.UserId);
                        sqlComm.Parameters.AddWithValue("@pProdileId", audit.ProfileId);
                        sqlComm.Parameters.AddWithValue("@pAuthorizedUserId", audit.AuthorizerUserId);
                        sqlComm.Parameters.AddWithValue("@pAuthorizedUserName", audit.AuthorizerUserName);
                        sqlComm.Parameters.AddWithValue("@pAuthorizedProfileId", audit.AuthorizerProfileId);
                        sqlComm.Parameters.AddWithValue("@pAmount", audit.Amount);
                        sqlComm.Parameters.AddWithValue("@pLimitMinAmount", audit.LimitMinAmount);
                        sqlComm.Parameters.AddWithValue("@pLimitMaxAmountp", audit.LimitMaxAmount);
                        sqlComm.Parameters.AddWithValue("@pDate", audit.Created);
                        // The enum is cast to int so that its numeric value is stored in aa_type.
                        sqlComm.Parameters.AddWithValue("@pType", (int)audit.Type);
                        sqlComm.Parameters.AddWithValue("@pIdentifier", audit.Identifier);
                        sqlComm.Parameters.AddWithValue("@pOperationId", audit.OperationId);

                        sqlComm.ExecuteNonQuery();
                    }
                    // Commit is reached only when ExecuteNonQuery returned without throwing. On an
                    // exception, control jumps to the catch block and the transaction is disposed
                    // uncommitted.
                    _trx.Commit();
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }
    }
}
