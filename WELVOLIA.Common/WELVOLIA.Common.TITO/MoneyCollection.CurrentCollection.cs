// MoneyCollection (TITO), the collection as a row: a terminal's current (OPEN) collection read from
// MONEY_COLLECTIONS, and its move to pending when its stacker is taken out (TITO_ChangeStacker).
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  public partial class MoneyCollection
  {
    #region Properties

    public Int64 CollectionId { get; set; }
    public Int32 TerminalId { get; set; }
    public Int64 CashierSessionId { get; set; }
    // 0 when the collection has no stacker (MC_STACKER_ID NULL)
    public Int64 StackerId { get; set; }
    public TITO_MONEY_COLLECTION_STATUS Status { get; set; }

    #endregion

    //------------------------------------------------------------------------------
    // PURPOSE : The terminal's OPEN money collection (its latest one).
    //
    // RETURNS : The collection; null when the terminal has none open, or on a database error.
    //
    public static MoneyCollection DB_ReadCurrentMoneyCollection(Int32 TerminalId, SqlTransaction Trx)
    {
      return DB_ReadOne(" WHERE   MC_TERMINAL_ID = @pTerminalId   AND   MC_STATUS = @pStatus ", Trx,
                        new SqlParameter("@pTerminalId", SqlDbType.Int) { Value = TerminalId },
                        new SqlParameter("@pStatus", SqlDbType.Int) { Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN });
    } // DB_ReadCurrentMoneyCollection

    //------------------------------------------------------------------------------
    // PURPOSE : The OPEN collection goes to PENDING (the status the gaming hall and the cage read for a
    //           collection whose stacker was taken out), stamped with its extraction time.
    //
    // RETURNS : True: updated. False: the collection was not OPEN, not found, or database error.
    //
    public Boolean DB_ChangeStatusToPendingClosing(SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   MONEY_COLLECTIONS                           ");
        _sb.AppendLine("   SET   MC_STATUS              = @pPending          ");
        _sb.AppendLine("       , MC_EXTRACTION_DATETIME = GETDATE()          ");
        _sb.AppendLine(" WHERE   MC_COLLECTION_ID       = @pCollectionId     ");
        _sb.AppendLine("   AND   MC_STATUS              = @pOpen             ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pPending", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.PENDING;
          _cmd.Parameters.Add("@pOpen", SqlDbType.Int).Value = (Int32)TITO_MONEY_COLLECTION_STATUS.OPEN;
          _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = CollectionId;

          if (_cmd.ExecuteNonQuery() != 1)
          {
            return false;
          }
        }

        Status = TITO_MONEY_COLLECTION_STATUS.PENDING;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_ChangeStatusToPendingClosing
  } // MoneyCollection
}
