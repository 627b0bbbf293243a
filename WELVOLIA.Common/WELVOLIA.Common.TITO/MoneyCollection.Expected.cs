// MoneyCollection (TITO): one money collection read (by its id, or as a terminal's current one), its expected
// ticket totals (MC_EXPECTED_TICKET_*, MC_EXPECTED_RE_TICKET_*, MC_EXPECTED_PROMO_RE_TICKET_*) written back.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common.TITO
{
  public partial class MoneyCollection
  {
    /// <summary>
    /// DB_ReadOne fills these six from the MC_EXPECTED_* columns, reading NULL as 0.
    /// DB_UpdateExpectedValues writes all six back together, so a caller that sets one of them
    /// should have the others loaded first; otherwise they are overwritten with whatever the object
    /// holds, which is 0 on a new object.
    /// </summary>
    public Decimal ExpectedTicketAmount { get; set; }
    public Int32 ExpectedTicketCount { get; set; }
    public Decimal ExpectedRETicketAmount { get; set; }
    public Int32 ExpectedRETicketCount { get; set; }
    public Decimal ExpectedPromoRETicketAmount { get; set; }
    public Int32 ExpectedPromoRETicketCount { get; set; }

    //------------------------------------------------------------------------------
    // PURPOSE : The money collection of an id.
    //
    // RETURNS : The collection; null when there is none or on a database error.
    //
    public static MoneyCollection DB_Read(Int64 MoneyCollectionId, SqlTransaction Trx)
    {
      // Goes through DB_ReadOne, so a missing id and a database error both give null.
      return DB_ReadOne(" WHERE   MC_COLLECTION_ID = @pCollectionId ", Trx, new SqlParameter("@pCollectionId", SqlDbType.BigInt) { Value = MoneyCollectionId });
    } // DB_Read

    //------------------------------------------------------------------------------
    // PURPOSE : The latest money collection the condition (Where, with its Parameters) selects: its terminal,
    //           cashier session, stacker, status and expected ticket totals.
    //
    // RETURNS : The collection; null when there is none or on a database error.
    //
    private static MoneyCollection DB_ReadOne(String Where, SqlTransaction Trx, params SqlParameter[] Parameters)
    {
      StringBuilder _sb;
      MoneyCollection _collection;

      try
      {
        // The Where text is pasted as it is between FROM and ORDER BY, so it must begin with WHERE
        // and may name only the parameters passed in Parameters. Values go in through those
        // parameters, not through the text.
        _sb = new StringBuilder();
        // TOP 1 with ORDER BY MC_COLLECTION_ID DESC returns the highest id when the condition
        // matches several rows; for example, a terminal with OPEN collections 40 and 52 gets 52.
        _sb.AppendLine("SELECT   TOP 1 MC_COLLECTION_ID                           ");
        _sb.AppendLine("       , ISNULL(MC_TERMINAL_ID, 0)                        ");
        _sb.AppendLine("       , ISNULL(MC_CASHIER_SESSION_ID, 0)                 ");
        _sb.AppendLine("       , ISNULL(MC_STACKER_ID, 0)                         ");
        // MC_STATUS has no ISNULL default, so a NULL status fails in Convert.ToInt32 below; the
        // error is logged and the method returns null.
        _sb.AppendLine("       , MC_STATUS                                        ");
        _sb.AppendLine("       , ISNULL(MC_EXPECTED_TICKET_AMOUNT, 0)             ");
        _sb.AppendLine("       , ISNULL(MC_EXPECTED_TICKET_COUNT, 0)              ");
        _sb.AppendLine("       , ISNULL(MC_EXPECTED_RE_TICKET_AMOUNT, 0)          ");
        _sb.AppendLine("       , ISNULL(MC_EXPECTED_RE_TICKET_COUNT, 0)           ");
        _sb.AppendLine("       , ISNULL(MC_EXPECTED_PROMO_RE_TICKET_AMOUNT, 0)    ");
        _sb.AppendLine("       , ISNULL(MC_EXPECTED_PROMO_RE_TICKET_COUNT, 0)     ");
        _sb.AppendLine("  FROM   MONEY_COLLECTIONS                                ");
        _sb.AppendLine(Where);
        _sb.AppendLine(" ORDER BY MC_COLLECTION_ID DESC                           ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.AddRange(Parameters);

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            if (!_reader.Read())
            {
              return null;
            }

            _collection = new MoneyCollection();
            // The reads go by position (0 to 10) in the order of the select list above, so a new
            // column must be read at its own position.
            _collection.CollectionId = _reader.GetInt64(0);
            _collection.TerminalId = Convert.ToInt32(_reader[1]);
            _collection.CashierSessionId = Convert.ToInt64(_reader[2]);
            _collection.StackerId = Convert.ToInt64(_reader[3]);
            // Casting to the enum does not validate the number; an unknown status becomes an
            // unnamed enum value rather than an error.
            _collection.Status = (TITO_MONEY_COLLECTION_STATUS)Convert.ToInt32(_reader[4]);
            _collection.ExpectedTicketAmount = Convert.ToDecimal(_reader[5]);
            _collection.ExpectedTicketCount = Convert.ToInt32(_reader[6]);
            _collection.ExpectedRETicketAmount = Convert.ToDecimal(_reader[7]);
            _collection.ExpectedRETicketCount = Convert.ToInt32(_reader[8]);
            _collection.ExpectedPromoRETicketAmount = Convert.ToDecimal(_reader[9]);
            _collection.ExpectedPromoRETicketCount = Convert.ToInt32(_reader[10]);

            return _collection;
          }
        }
      }
      catch (Exception _ex)
      {
        // The error is logged and swallowed; the caller gets null, the same as when no row
        // matches.
        Log.Exception(_ex);
      }

      return null;
    } // DB_ReadOne

    //------------------------------------------------------------------------------
    // PURPOSE : Writes the collection's expected ticket amounts and counts.
    //
    // RETURNS : True: updated. False: no such collection or database error.
    //
    public Boolean DB_UpdateExpectedValues(SqlTransaction Trx)
    {
      StringBuilder _sb;

      try
      {
        // Overwrites all six expected columns from this object's properties. Status, stacker and
        // the other columns are left untouched.
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   MONEY_COLLECTIONS                                                 ");
        _sb.AppendLine("   SET   MC_EXPECTED_TICKET_AMOUNT          = @pTicketAmount               ");
        _sb.AppendLine("       , MC_EXPECTED_TICKET_COUNT           = @pTicketCount                ");
        _sb.AppendLine("       , MC_EXPECTED_RE_TICKET_AMOUNT       = @pReTicketAmount             ");
        _sb.AppendLine("       , MC_EXPECTED_RE_TICKET_COUNT        = @pReTicketCount              ");
        _sb.AppendLine("       , MC_EXPECTED_PROMO_RE_TICKET_AMOUNT = @pPromoReTicketAmount        ");
        _sb.AppendLine("       , MC_EXPECTED_PROMO_RE_TICKET_COUNT  = @pPromoReTicketCount         ");
        _sb.AppendLine(" WHERE   MC_COLLECTION_ID                   = @pCollectionId               ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The update is keyed only by CollectionId, so the object should come from DB_Read or
          // DB_ReadOne. A new object keeps CollectionId 0 and updates nothing unless a row has
          // that id.
          _cmd.Parameters.Add("@pCollectionId", SqlDbType.BigInt).Value = this.CollectionId;
          _cmd.Parameters.Add("@pTicketAmount", SqlDbType.Money).Value = this.ExpectedTicketAmount;
          _cmd.Parameters.Add("@pTicketCount", SqlDbType.Int).Value = this.ExpectedTicketCount;
          _cmd.Parameters.Add("@pReTicketAmount", SqlDbType.Money).Value = this.ExpectedRETicketAmount;
          _cmd.Parameters.Add("@pReTicketCount", SqlDbType.Int).Value = this.ExpectedRETicketCount;
          _cmd.Parameters.Add("@pPromoReTicketAmount", SqlDbType.Money).Value = this.ExpectedPromoRETicketAmount;
          _cmd.Parameters.Add("@pPromoReTicketCount", SqlDbType.Int).Value = this.ExpectedPromoRETicketCount;

          // True only when exactly one row matched; in SQL Server, rewriting the same values still
          // counts that row as affected.
          return _cmd.ExecuteNonQuery() == 1;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // Reached only after a logged exception.
      return false;
    } // DB_UpdateExpectedValues
  } // MoneyCollection
}
