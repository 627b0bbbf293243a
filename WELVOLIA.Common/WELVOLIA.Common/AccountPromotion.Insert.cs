// AccountPromotion (part): InsertAccountPromotions, the insert of the promotions awarded to an account
// (the rows of CreateAccountPromotionTable) into ACCOUNT_PROMOTIONS inside the caller's transaction,
// with the helpers of AccountPromotion.cs: the preassigned ones are found, not inserted; the PromoGame
// ones take their next status first.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the account promotions (TerminalDraw, the promotion bonus spin).
    //
    public static Boolean InsertAccountPromotions(DataTable AccountPromotions, Boolean IsPreassigned, SqlTransaction SqlTrx, Boolean IsAutomaticInsert)
    {
      // Receives the unique id that the full overload outputs; this overload drops it.
      Int64 _unique_id;

      // WithPromoGame false keeps each PromoGame row's own status, and NumTokens 0 stores 0 in
      // ACP_NUM_TOKENS for every row.
      return InsertAccountPromotions(AccountPromotions, IsPreassigned, false, out _unique_id, SqlTrx, 0, IsAutomaticInsert);
    } // InsertAccountPromotions

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the account promotions, the PromoGame ones with their next status when WithPromoGame.
    //
    public static Boolean InsertAccountPromotions(DataTable AccountPromotions, Boolean IsPreassigned, Boolean WithPromoGame, SqlTransaction SqlTrx)
    {
      // Dropped as above; callers that need the id of the last row call the full overload.
      Int64 _unique_id;

      // IsAutomaticInsert false means there is no check for promotions already given: every row is
      // inserted, and NumTokens is 0.
      return InsertAccountPromotions(AccountPromotions, IsPreassigned, WithPromoGame, out _unique_id, SqlTrx, 0, false);
    } // InsertAccountPromotions

    //------------------------------------------------------------------------------
    // PURPOSE: Inserts the account promotions.
    //
    //  PARAMS:
    //     - INPUT:
    //           - AccountPromotions: rows of CreateAccountPromotionTable
    //           - IsPreassigned: the promotions stand already as preassigned: their unique ids are read, nothing is inserted
    //           - WithPromoGame: the PromoGame promotions take their next status (SetNextStatus_PromoGamePromotions)
    //           - NumTokens: the tokens of the recharge, stored on every promotion (ACP_NUM_TOKENS)
    //           - IsAutomaticInsert: the daily automatic insert: a promotion already given (same promotion, account,
    //             status and balance, still in force) is not inserted again
    //
    //     - OUTPUT:
    //           - UniqueId: unique id of the last promotion inserted (or found)
    //
    // RETURNS: True if every promotion was inserted (or found).
    //
    public static Boolean InsertAccountPromotions(DataTable AccountPromotions, Boolean IsPreassigned, Boolean WithPromoGame, out Int64 UniqueId,
                                                  SqlTransaction SqlTrx, Int32 NumTokens, Boolean IsAutomaticInsert)
    {
      StringBuilder _sb;
      DataRow[] _rows;
      Object _value;

      // Set before any return so the out value is defined on every path: it stays 0 on an empty
      // table, on a failure and when the automatic insert finds the promotions already given.
      UniqueId = 0;

      // A null or empty table counts as success and touches no database.
      if (AccountPromotions == null || AccountPromotions.Rows.Count == 0)
      {
        return true;
      }

      // Every exception below, whether SQL or a cast, is logged and ends in false. Rows already
      // inserted stay in the caller's transaction, so whether they last is up to the caller.
      try
      {
        // Preassigned rows already exist in ACCOUNT_PROMOTIONS, so they are looked up and not
        // inserted, and the rest of the method is skipped.
        if (IsPreassigned)
        {
          if (!ReadPreassignedPromotionsUniqueId(AccountPromotions, SqlTrx))
          {
            return false;
          }

          // The out id is the last row's, the same rule the insert loop follows. The unboxing cast
          // needs a boxed Int64: a DBNull or any other type in that cell throws, and the catch
          // returns false.
          UniqueId = (Int64)AccountPromotions.Rows[AccountPromotions.Rows.Count - 1]["ACP_UNIQUE_ID"];

          return true;
        }

        // The && means the lookup runs only for the automatic insert. A copy is handed over, so
        // whatever the lookup writes into its rows never reaches the caller's table. True means
        // the promotions are already there: nothing is inserted and UniqueId stays 0. False,
        // whether nothing was found or the lookup failed, goes on to the insert.
        if (IsAutomaticInsert && ReadPromotionsUniqueId(AccountPromotions.Copy(), SqlTrx))
        {
          Log.Message("InsertAccountPromotions: automatic insert, promotions already given.");

          return true;
        }

        // With WithPromoGame and a PM_PROMOGAME_ID column, the rows come from
        // SetNextStatus_PromoGamePromotions. Otherwise Select() with no filter returns every row,
        // which also happens when WithPromoGame is true but the column is missing.
        _rows = WithPromoGame && AccountPromotions.Columns.Contains("PM_PROMOGAME_ID")
              ? SetNextStatus_PromoGamePromotions(AccountPromotions)
              : AccountPromotions.Select();

        // The text is built once and reused by the command of every row; only the parameter values
        // change.
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   ACCOUNT_PROMOTIONS          ");
        _sb.AppendLine("            ( ACP_CREATED                 ");
        _sb.AppendLine("            , ACP_ACCOUNT_ID              ");
        _sb.AppendLine("            , ACP_ACCOUNT_LEVEL           ");
        _sb.AppendLine("            , ACP_PROMO_TYPE              ");
        _sb.AppendLine("            , ACP_PROMO_ID                ");
        _sb.AppendLine("            , ACP_PROMO_NAME              ");
        _sb.AppendLine("            , ACP_OPERATION_ID            ");
        _sb.AppendLine("            , ACP_CREDIT_TYPE             ");
        _sb.AppendLine("            , ACP_EXPIRATION              ");
        _sb.AppendLine("            , ACP_INI_BALANCE             ");
        _sb.AppendLine("            , ACP_INI_WITHHOLD            ");
        _sb.AppendLine("            , ACP_INI_WONLOCK             ");
        _sb.AppendLine("            , ACP_BALANCE                 ");
        _sb.AppendLine("            , ACP_WITHHOLD                ");
        _sb.AppendLine("            , ACP_WONLOCK                 ");
        _sb.AppendLine("            , ACP_PLAYED                  ");
        _sb.AppendLine("            , ACP_WON                     ");
        _sb.AppendLine("            , ACP_STATUS                  ");
        _sb.AppendLine("            , ACP_UPDATED                 ");
        _sb.AppendLine("            , ACP_RECOMMENDED_ACCOUNT_ID  ");
        _sb.AppendLine("            , ACP_DETAILS                 ");
        _sb.AppendLine("            , ACP_PROMO_DATE              ");
        _sb.AppendLine("            , ACP_CASH_IN                 ");
        _sb.AppendLine("            , ACP_POINTS                  ");
        _sb.AppendLine("            , ACP_PRIZE_TYPE              ");
        _sb.AppendLine("            , ACP_PRIZE_GROSS             ");
        _sb.AppendLine("            , ACP_PRIZE_TAX1              ");
        _sb.AppendLine("            , ACP_PRIZE_TAX2              ");
        _sb.AppendLine("            , ACP_PRIZE_TAX3              ");
        _sb.AppendLine("            , ACP_PYRAMID_PRIZE           ");
        _sb.AppendLine("            , ACP_TOTAL_PRIZE             ");
        _sb.AppendLine("            , ACP_DRAW_PRICE              ");
        _sb.AppendLine("            , ACP_PROMOGAME_RETURN_PRICE_PCT ");
        _sb.AppendLine("            , ACP_NUM_TOKENS )            ");
        // A NULL @Created, for example from a table with no ACP_CREATED column, takes the server's
        // current time.
        _sb.AppendLine("     VALUES ( ISNULL(@Created, GETDATE()) ");
        _sb.AppendLine("            , @AccountId                  ");
        _sb.AppendLine("            , @AccountLevel               ");
        _sb.AppendLine("            , @PromoType                  ");
        _sb.AppendLine("            , @PromoId                    ");
        _sb.AppendLine("            , @PromoName                  ");
        _sb.AppendLine("            , @OperationId                ");
        _sb.AppendLine("            , @CreditType                 ");
        _sb.AppendLine("            , @Expiration                 ");
        // @Balance fills both ACP_INI_BALANCE and ACP_BALANCE, and Withhold and Wonlock are also
        // written twice with NULL as 0, so the initial and current values start equal.
        _sb.AppendLine("            , @Balance                    ");
        _sb.AppendLine("            , ISNULL(@Withhold, 0)        ");
        _sb.AppendLine("            , ISNULL(@Wonlock, 0)         ");
        _sb.AppendLine("            , @Balance                    ");
        _sb.AppendLine("            , ISNULL(@Withhold, 0)        ");
        _sb.AppendLine("            , ISNULL(@Wonlock, 0)         ");
        // ACP_PLAYED and ACP_WON always start at 0, whatever the row holds.
        _sb.AppendLine("            , 0                           ");
        _sb.AppendLine("            , 0                           ");
        _sb.AppendLine("            , @Status                     ");
        _sb.AppendLine("            , GETDATE()                   ");
        _sb.AppendLine("            , @RecommendedAccountId       ");
        _sb.AppendLine("            , @Details                    ");
        _sb.AppendLine("            , @Date                       ");
        _sb.AppendLine("            , @CashIn                     ");
        _sb.AppendLine("            , @Points                     ");
        // ISNULL turns a missing prize type into 0. The other prize amounts stay NULL when the row
        // has none.
        _sb.AppendLine("            , ISNULL(@PrizeType, 0)       ");
        _sb.AppendLine("            , @PrizeGross                 ");
        _sb.AppendLine("            , @PrizeTax1                  ");
        _sb.AppendLine("            , @PrizeTax2                  ");
        _sb.AppendLine("            , @PrizeTax3                  ");
        _sb.AppendLine("            , @PyramidPrice               ");
        _sb.AppendLine("            , @TotalPrice                 ");
        _sb.AppendLine("            , @DrawPrice                  ");
        _sb.AppendLine("            , @PromoGameReturnPricePct    ");
        _sb.AppendLine("            , @NumTokens )                ");
        // SCOPE_IDENTITY gives the identity that this INSERT generated in its own scope, and the
        // output parameter @pUniqueId carries it back to the client.
        _sb.AppendLine(" SET @pUniqueId = SCOPE_IDENTITY()        ");

        // Rows are inserted one by one. A failure on any row returns false at once and leaves the
        // earlier rows inserted in the transaction.
        foreach (DataRow _row in _rows)
        {
          // A fresh command for each row keeps parameters from piling up; each one runs on the
          // caller's connection and transaction.
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
          {
            // A column missing from the table, or a null cell, becomes a NULL parameter, so tables
            // with fewer columns can still be inserted.
            AddRowParameter(_sql_cmd, "@Created", SqlDbType.DateTime, _row, "ACP_CREATED");
            AddRowParameter(_sql_cmd, "@AccountId", SqlDbType.BigInt, _row, "ACP_ACCOUNT_ID");
            AddRowParameter(_sql_cmd, "@AccountLevel", SqlDbType.Int, _row, "ACP_ACCOUNT_LEVEL");
            AddRowParameter(_sql_cmd, "@PromoType", SqlDbType.Int, _row, "ACP_PROMO_TYPE");
            AddRowParameter(_sql_cmd, "@PromoId", SqlDbType.BigInt, _row, "ACP_PROMO_ID");
            AddRowParameter(_sql_cmd, "@PromoName", SqlDbType.NVarChar, _row, "ACP_PROMO_NAME");
            AddRowParameter(_sql_cmd, "@OperationId", SqlDbType.BigInt, _row, "ACP_OPERATION_ID");
            AddRowParameter(_sql_cmd, "@CreditType", SqlDbType.Int, _row, "ACP_CREDIT_TYPE");
            AddRowParameter(_sql_cmd, "@Expiration", SqlDbType.DateTime, _row, "ACP_EXPIRATION");
            AddRowParameter(_sql_cmd, "@Balance", SqlDbType.Money, _row, "ACP_BALANCE");
            AddRowParameter(_sql_cmd, "@Withhold", SqlDbType.Money, _row, "ACP_WITHHOLD");
            AddRowParameter(_sql_cmd, "@Wonlock", SqlDbType.Money, _row, "ACP_WONLOCK");
            AddRowParameter(_sql_cmd, "@Status", SqlDbType.Int, _row, "ACP_STATUS");
            AddRowParameter(_sql_cmd, "@RecommendedAccountId", SqlDbType.BigInt, _row, "ACP_RECOMMENDED_ACCOUNT_ID");
            AddRowParameter(_sql_cmd, "@Details", SqlDbType.NVarChar, _row, "ACP_DETAILS");
            AddRowParameter(_sql_cmd, "@Date", SqlDbType.DateTime, _row, "ACP_PROMO_DATE");
            AddRowParameter(_sql_cmd, "@CashIn", SqlDbType.Money, _row, "ACP_CASH_IN");
            AddRowParameter(_sql_cmd, "@Points", SqlDbType.Money, _row, "ACP_POINTS");
            AddRowParameter(_sql_cmd, "@PrizeType", SqlDbType.Int, _row, "ACP_PRIZE_TYPE");
            AddRowParameter(_sql_cmd, "@PrizeGross", SqlDbType.Money, _row, "ACP_PRIZE_GROSS");
            AddRowParameter(_sql_cmd, "@PrizeTax1", SqlDbType.Money, _row, "ACP_PRIZE_TAX1");
            AddRowParameter(_sql_cmd, "@PrizeTax2", SqlDbType.Money, _row, "ACP_PRIZE_TAX2");
            AddRowParameter(_sql_cmd, "@PrizeTax3", SqlDbType.Money, _row, "ACP_PRIZE_TAX3");
            AddRowParameter(_sql_cmd, "@PyramidPrice", SqlDbType.Money, _row, "ACP_PYRAMID_PRIZE");
            AddRowParameter(_sql_cmd, "@TotalPrice", SqlDbType.Money, _row, "ACP_TOTAL_PRIZE");
            AddRowParameter(_sql_cmd, "@DrawPrice", SqlDbType.Money, _row, "ACP_DRAW_PRICE");
            AddRowParameter(_sql_cmd, "@PromoGameReturnPricePct", SqlDbType.Decimal, _row, "ACP_PROMOGAME_RETURN_PRICE_PCT");
            // NumTokens comes from the argument and not from the row, so every promotion of the
            // call stores the same token count.
            _sql_cmd.Parameters.Add("@NumTokens", SqlDbType.Int).Value = NumTokens;

            // Output only: SQL Server fills it from the SET at the end of the batch.
            SqlParameter _param_unique_id = _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt);
            _param_unique_id.Direction = ParameterDirection.Output;

            // Any affected-row count other than exactly 1 is a failure for this row: it is logged
            // with its account and promotion, and the method stops with false.
            if (_sql_cmd.ExecuteNonQuery() != 1)
            {
              Log.Error(String.Format("InsertAccountPromotions: promotion not inserted. AccountId: {0}, PromoId: {1}", _row["ACP_ACCOUNT_ID"], _row["ACP_PROMO_ID"]));

              return false;
            }

            // A null or DBNull output becomes 0. UniqueId is overwritten on each row, so it ends
            // as the id of the last row inserted.
            _value = _param_unique_id.Value;
            UniqueId = (_value == null || _value == DBNull.Value) ? 0 : Convert.ToInt64(_value);
            // The id is written back only when the table has the column, so the caller can read
            // the id of each row.
            if (AccountPromotions.Columns.Contains("ACP_UNIQUE_ID"))
            {
              _row["ACP_UNIQUE_ID"] = UniqueId;
            }
          }
        }

        // Reached only after every selected row inserted exactly one row.
        return true;
      }
      catch (Exception _ex)
      {
        // Logged only; control falls through to return false.
        Log.Exception(_ex);
      }

      return false;
    } // InsertAccountPromotions

    // The value of the row's column as the parameter (NULL when the table lacks the column or the row has none).
    private static void AddRowParameter(SqlCommand SqlCmd, String Name, SqlDbType Type, DataRow Row, String Column)
    {
      // Contains is checked first because DataRow.IsNull throws an ArgumentException for a column
      // the table lacks. For example, a table with no ACP_DETAILS column gives @Details NULL
      // instead of an exception.
      SqlCmd.Parameters.Add(Name, Type).Value = (Row.Table.Columns.Contains(Column) && !Row.IsNull(Column)) ? Row[Column] : DBNull.Value;
    } // AddRowParameter

  } // AccountPromotion
}
