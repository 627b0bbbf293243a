// CardData (block and unblock of an account): stores the block state, reason and description that
// AccountBlockUnblock set on the card (AC_BLOCKED, AC_BLOCK_REASON, AC_BLOCK_DESCRIPTION of
// ACCOUNTS) and records the account movement of the change.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class CardData
  {
    /// <summary>
    /// MovementCode 0 records AccountBlocked or AccountUnblocked; any other code is the movement
    /// type the caller chose (C2GO or withhold block). Nothing is written when no row changes.
    /// </summary>
    public static Boolean DB_BlockUnblockCard(CardData Card, CashierSessionInfo SessionInfo, AccountBlockReason OldBlockReason, Int64 OperationId, AccountBlockUnblockSource BlockSource, Int64 MovementCode, SqlTransaction Trx)
    {
      StringBuilder _sb;
      AccountMovementsTable _account_movements;
      MovementType _movement_type;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   ACCOUNTS ");
        _sb.AppendLine("   SET   AC_BLOCKED           = @pBlocked ");
        _sb.AppendLine("       , AC_BLOCK_REASON      = @pBlockReason ");
        _sb.AppendLine("       , AC_BLOCK_DESCRIPTION = @pBlockDescription ");
        _sb.AppendLine(" WHERE   AC_ACCOUNT_ID        = @pAccountId ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pBlocked", SqlDbType.Bit).Value = Card.Blocked;
          _cmd.Parameters.Add("@pBlockReason", SqlDbType.Int).Value = (Int32)Card.BlockReason;
          _cmd.Parameters.Add("@pBlockDescription", SqlDbType.NVarChar).Value = String.IsNullOrEmpty(Card.BlockDescription) ? (Object)DBNull.Value : Card.BlockDescription;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = Card.AccountId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("DB_BlockUnblockCard: account {0} not updated. Source: {1}, previous reason: {2}.", Card.AccountId, BlockSource, OldBlockReason));

            return false;
          }
        }

        if (MovementCode != 0)
        {
          _movement_type = (MovementType)MovementCode;
        }
        else
        {
          _movement_type = Card.Blocked ? MovementType.AccountBlocked : MovementType.AccountUnblocked;
        }

        _account_movements = new AccountMovementsTable(SessionInfo);
        if (!_account_movements.Add(OperationId, Card.AccountId, _movement_type, (Decimal)Card.CurrentBalance, 0, 0, (Decimal)Card.CurrentBalance, Card.BlockDescription))
        {
          return false;
        }

        return _account_movements.Save(Trx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_BlockUnblockCard

    /// <summary>
    /// The holder's documents of the card (type, number), as PlayerTrackingData gives them.
    /// </summary>
    public Dictionary<int, string> GetAllHolderDocuments()
    {
      return PlayerTracking.GetAllHolderDocuments();
    } // GetAllHolderDocuments
  } // CardData
}
