// Accounts (part): AddAccountFlag, one active unit of a flag given to an account (an ACCOUNT_FLAGS row valid from now,
// with no end, the columns that the library's other SQL reads: Promotion.GetActiveFlags, JunketsBusinessLogic), with
// the promotion, user and draw that gave it (AF_PROMOTION_ID, AF_USER_ID, AF_DRAW_ID, named as AF_OPERATION_ID is).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    public static Boolean AddAccountFlag(Int64 FlagId, Int64 AccountId, SqlTransaction SqlTrx, Int64 PromoId = 0, Int64 UserId = 0, Int64 DrawId = 0)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("INSERT INTO   ACCOUNT_FLAGS         ");
      _sb.AppendLine("            ( AF_ACCOUNT_ID         ");
      _sb.AppendLine("            , AF_FLAG_ID            ");
      _sb.AppendLine("            , AF_STATUS             ");
      _sb.AppendLine("            , AF_VALID_FROM         ");
      _sb.AppendLine("            , AF_VALID_TO           ");
      _sb.AppendLine("            , AF_PROMOTION_ID       ");
      _sb.AppendLine("            , AF_USER_ID            ");
      _sb.AppendLine("            , AF_DRAW_ID )          ");
      _sb.AppendLine("     VALUES ( @pAccountId           ");
      _sb.AppendLine("            , @pFlagId              ");
      _sb.AppendLine("            , @pStatus              ");
      _sb.AppendLine("            , GETDATE()             ");
      _sb.AppendLine("            , NULL                  ");
      _sb.AppendLine("            , @pPromotionId         ");
      _sb.AppendLine("            , @pUserId              ");
      _sb.AppendLine("            , @pDrawId )            ");

      try
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).Value = FlagId;
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)ACCOUNT_FLAG_STATUS.ACTIVE;
          // 0 (not given) and -1 (the draws' "none") leave the column empty.
          _cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = PromoId > 0 ? (Object)PromoId : DBNull.Value;
          _cmd.Parameters.Add("@pUserId", SqlDbType.BigInt).Value = UserId > 0 ? (Object)UserId : DBNull.Value;
          _cmd.Parameters.Add("@pDrawId", SqlDbType.BigInt).Value = DrawId > 0 ? (Object)DrawId : DBNull.Value;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AddAccountFlag

  } // Accounts
}
