/*
 * Writes one authorization audit row per call. CreateHandpayAuditAuthorization maps every
 * AuthorizationAudit property except Id onto an authorization_audit column. It runs the insert in
 * a DB_TRX opened for that call and commits right after it.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common.Authorizations.Entities;

namespace WELVOLIA.Common.Authorizations.Handpay.DataAccess
{
  public class HandpayAuditAuthorizationDA : IHandpayAuditAuthorizationDA
  {
    
      public void CreateHandpayAuditAuthorization(AuthorizationAudit audit)
      {
        // Parameter names here must match the AddWithValue names below exactly, including
        // @pProdileId and @pLimitMaxAmountp; Identifier goes into aa_type_identifier.
        string sqlCommand = @"   INSERT INTO authorization_audit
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
                                   ,aa_type_identifier)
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
                                   ,@pIdentifier)";


      try
      {
        using (DB_TRX trx = new DB_TRX())
        {
          using (SqlCommand command = new SqlCommand(sqlCommand, trx.SqlTransaction.Connection, trx.SqlTransaction))
          {
            command.Parameters.AddWithValue("@pUserId", audit.UserId);
            command.Parameters.AddWithValue("@pProdileId", audit.ProfileId);
            command.Parameters.AddWithValue("@pAuthorizedUserId", audit.AuthorizerUserId);
            command.Parameters.AddWithValue("@pAuthorizedUserName", audit.AuthorizerUserName);
            command.Parameters.AddWithValue("@pAuthorizedProfileId", audit.AuthorizerProfileId);
            command.Parameters.AddWithValue("@pAmount", audit.Amount);
            command.Parameters.AddWithValue("@pLimitMinAmount", audit.LimitMinAmount);
            command.Parameters.AddWithValue("@pLimitMaxAmountp", audit.LimitMaxAmount);
            command.Parameters.AddWithValue("@pDate", audit.Created);
            // The enum is stored as its integer value in aa_type.
            command.Parameters.AddWithValue("@pType", (int)audit.Type);
            command.Parameters.AddWithValue("@pIdentifier", audit.Identifier);
            command.ExecuteNonQuery();
          }

          // Commit runs only after ExecuteNonQuery returns without throwing; an exception skips
          // it.
          trx.Commit();
        }
      }
      catch (Exception ex)
      {
        // Failures are logged and then rethrown unchanged, so callers such as
        // HandpayAuthorizationAudit see the original exception.
        Log.Exception(ex);
        throw;
      }
    }
  }
}
