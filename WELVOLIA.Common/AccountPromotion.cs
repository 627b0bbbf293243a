/*
 * Copies account promotion rows between in-memory DataTables and the ACCOUNT_PROMOTIONS table, and
 * keeps related PROMOTIONS scheduling columns up to date. Every database method runs on the
 * connection of a SqlTransaction it is given and reads column values by the ACP_* and PM_* names
 * the tables use. Inserting sends each DataTable row through a SqlDataAdapter whose column list
 * depends on whether the process runs as the multisite center. The lookup methods find an existing
 * matching row per promotion and write its ACP_UNIQUE_ID back into the DataTable. Status values
 * assigned to rows come from constants the class inherits from Promotion.TYPE_PROMOTION_DATA.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using Bralavia.Logger;

    public partial class AccountPromotion : Promotion.TYPE_PROMOTION_DATA
    {      
        #region Account_promotions

        //------------------------------------------------------------------------------
        // PURPOSE: Inserts account promotions from Site Database to center database
        //
        //  PARAMS:
        //     - INPUT: 
        //           - Datatable with the accounts promotions to insert.
        //           - SQL Transaction 
        // 
        //     - OUTPUT:
        //           - Unique id of the last inserted promotion
        //
        // RETURNS: True if the accounts promotions were inserted.
        //
        public static Boolean InsertAccountMultisitePromotions(DataTable AccountsPromotions, out Int64 UniqueId, SqlTransaction SqlTrx)
        {
            // Any exception in the body is logged and turns into a false result, so callers only
            // see success or failure.
            StringBuilder _sb;
            SqlParameter _param_unique_id;
            DataRow[] _rows;
            Int32 _nr;

            // UniqueId is zero unless the whole batch is inserted, so a caller reading it after a
            // false return gets 0.
            UniqueId = 0;
            // _nr is never changed below, so the success check compares the inserted count with
            // the full row count.
            _nr = 0;
            try
            {
                // Select() with no filter returns every row of the table (rows already marked
                // deleted are left out), and this array is what the adapter will insert.
                _rows = AccountsPromotions.Select();

                _sb = new StringBuilder();
                _sb.Length = 0;
                // The SQL is an INSERT ... SELECT with one value per column. The column list, the
                // SELECT list and the parameter set below must stay in the same order and under
                // the same IsMultisiteCenter switch, or the column and value counts stop matching
                // and SQL Server rejects the statement.
                _sb.AppendLine("INSERT INTO   ACCOUNT_PROMOTIONS                      ");
                _sb.AppendLine("            ( ACP_CREATED                             ");
                _sb.AppendLine("            , ACP_ACCOUNT_ID                          ");
                _sb.AppendLine("            , ACP_ACCOUNT_LEVEL                       ");
                _sb.AppendLine("            , ACP_PROMO_TYPE                          ");
                _sb.AppendLine("            , ACP_PROMO_ID                            ");
                _sb.AppendLine("            , ACP_PROMO_NAME                          ");
                _sb.AppendLine("            , ACP_OPERATION_ID                        ");
                _sb.AppendLine("            , ACP_CREDIT_TYPE                         ");
                _sb.AppendLine("            , ACP_EXPIRATION                          ");
                _sb.AppendLine("            , ACP_INI_BALANCE                         ");
                _sb.AppendLine("            , ACP_INI_WITHHOLD                        ");
                _sb.AppendLine("            , ACP_INI_WONLOCK                         ");
                _sb.AppendLine("            , ACP_BALANCE                             ");
                _sb.AppendLine("            , ACP_WITHHOLD                            ");
                _sb.AppendLine("            , ACP_WONLOCK                             ");
                _sb.AppendLine("            , ACP_PLAYED                              ");
                _sb.AppendLine("            , ACP_WON                                 ");
                _sb.AppendLine("            , ACP_STATUS                              ");
                _sb.AppendLine("            , ACP_UPDATED                             ");
                _sb.AppendLine("            , ACP_RECOMMENDED_ACCOUNT_ID              ");
                _sb.AppendLine("            , ACP_DETAILS                             ");
                _sb.AppendLine("            , ACP_PROMO_DATE                          ");
                _sb.AppendLine("            , ACP_CASH_IN                             ");
                _sb.AppendLine("            , ACP_POINTS                              ");
                _sb.AppendLine("            , ACP_PROMO_CATEGORY_ID                   ");
                _sb.AppendLine("            , ACP_PRIZE_TYPE                          ");
                _sb.AppendLine("            , ACP_PRIZE_GROSS                         ");
                _sb.AppendLine("            , ACP_PRIZE_TAX1                          ");
                _sb.AppendLine("            , ACP_PRIZE_TAX2                          ");
                _sb.AppendLine("            , ACP_PRIZE_TAX3                          ");
                _sb.AppendLine("            , ACP_PYRAMID_PRIZE                       ");
                _sb.AppendLine("            , ACP_TOTAL_PRIZE                         ");
                _sb.AppendLine("            , ACP_DRAW_PRICE                          ");

                // Outside the multisite center the statement also fills the lock, reward,
                // weighting and token columns. On the center it stops after
                // ACP_PROMOGAME_RETURN_PRICE_PCT, so those columns are left to their table
                // defaults.
                if (!WELVOLIA.CommonA.Misc.IsMultisiteCenter())
                {
                    _sb.AppendLine("            , ACP_PROMOGAME_RETURN_PRICE_PCT        ");
                    _sb.AppendLine("            , ACP_LOCK_ENABLED                      ");
                    _sb.AppendLine("            , ACP_LOCK_BALANCE_FACTOR               ");
                    _sb.AppendLine("            , ACP_LOCK_BALANCE_AMOUNT               ");
                    _sb.AppendLine("            , ACP_LOCK_COIN_IN_FACTOR               ");
                    _sb.AppendLine("            , ACP_LOCK_COIN_IN_AMOUNT               ");
                    _sb.AppendLine("            , ACP_LOCK_AVERAGE_BET                  ");
                    _sb.AppendLine("            , ACP_LOCK_PLAYS                        ");
                    _sb.AppendLine("            , ACP_LOCK_MAX_PAYABLE_FACTOR_ENABLED   ");
                    _sb.AppendLine("            , ACP_LOCK_MAX_PAYABLE_FACTOR           ");
                    _sb.AppendLine("            , ACP_LOCK_MAX_PAYABLE_AMOUNT_ENABLED   ");
                    _sb.AppendLine("            , ACP_LOCK_MAX_PAYABLE_AMOUNT           ");
                    _sb.AppendLine("            , ACP_LOCK_MIN_PAYABLE_AMOUNT           ");
                    _sb.AppendLine("            , ACP_CASH_IN_MAX_REWARD                ");
                    _sb.AppendLine("            , ACP_MIN_CASH_IN_REWARD                ");
                    _sb.AppendLine("            , ACP_WEIGHTS_ID                        ");

                    _sb.AppendLine("            , ACP_TOTAL_PLAYED_WEIGHTED             ");
                    _sb.AppendLine("            , ACP_TOTAL_WON_WEIGHTED                ");
                    _sb.AppendLine("            , ACP_TOTAL_PLAYS                       ");
                    _sb.AppendLine("            , ACP_AWARDED_PROMOTION_DISCOUNTED      ");
                    _sb.AppendLine("            , ACP_AUTO_CONVERSION                   ");
                    _sb.AppendLine("            , ACP_INCLUDE_RECHARGE                  ");
                    _sb.AppendLine("            , ACP_MIN_CASH_IN                       ");
                    _sb.AppendLine("            , ACP_MIN_SPENT                         ");
                    _sb.AppendLine("            , ACP_MIN_SPENT_REWARD                  ");

                    _sb.AppendLine("            , ACP_NUM_TOKENS                        ");
                    _sb.AppendLine("            , ACP_NUM_USED_TOKENS                   ");
                    // The closing parenthesis of the column list sits on the last column of
                    // whichever branch runs.
                    _sb.AppendLine("            , ACP_TOKEN_REWARD)                     ");
                }
                else
                {
                    // On the center this single column closes the column list, matching the
                    // shorter value list and parameter set below.
                    _sb.AppendLine("            , ACP_PROMOGAME_RETURN_PRICE_PCT)       ");
                }

                // Values are listed in the same order as the columns above, so each position pairs
                // with the column at that position.
                _sb.AppendLine(" SELECT      @Created                                 ");
                _sb.AppendLine("            , @AccountId                              ");
                _sb.AppendLine("            , @AccountLevel                           ");
                _sb.AppendLine("            , @PromoType                              ");
                _sb.AppendLine("            , @PromoId                                ");
                _sb.AppendLine("            , @PromoName                              ");
                _sb.AppendLine("            , @OperationId                            ");
                _sb.AppendLine("            , @CreditType                             ");
                _sb.AppendLine("            , @Expiration                             ");
                // ACP_INI_BALANCE, ACP_INI_WITHHOLD and ACP_INI_WONLOCK get the same @Balance,
                // @Withhold and @Wonlock as the current-value columns that follow. A new row
                // therefore starts with its initial amounts equal to its current amounts, for
                // example a balance of 50 is stored as 50 in both ACP_INI_BALANCE and ACP_BALANCE.
                _sb.AppendLine("            , @Balance                                ");
                _sb.AppendLine("            , @Withhold                               ");
                _sb.AppendLine("            , @Wonlock                                ");
                _sb.AppendLine("            , @Balance                                ");
                _sb.AppendLine("            , @Withhold                               ");
                _sb.AppendLine("            , @Wonlock                                ");
                _sb.AppendLine("            , @Played                                 ");
                _sb.AppendLine("            , @Won                                    ");
                _sb.AppendLine("            , @Status                                 ");
                // ACP_UPDATED is taken from the server clock at insert time rather than from the
                // DataTable.
                _sb.AppendLine("            , GETDATE()                               ");
                _sb.AppendLine("            , @RecommendedAccountId                   ");
                _sb.AppendLine("            , @Details                                ");
                _sb.AppendLine("            , @Date                                   ");
                _sb.AppendLine("            , @CashIn                                 ");
                _sb.AppendLine("            , @Points                                 ");
                // ACP_PROMO_CATEGORY_ID is written as the literal 0 for every row, whatever the
                // source row holds.
                _sb.AppendLine("            , 0                                       ");
                // A null prize type in the row is stored as 0.
                _sb.AppendLine("            , ISNULL(@PrizeType, 0)                   ");
                _sb.AppendLine("            , @PrizeGross                             ");
                _sb.AppendLine("            , @PrizeTax1                              ");
                _sb.AppendLine("            , @PrizeTax2                              ");
                _sb.AppendLine("            , @PrizeTax3                              ");
                _sb.AppendLine("            , @PyramidPrice                           ");
                _sb.AppendLine("            , @TotalPrice                             ");
                _sb.AppendLine("            , @DrawPrice                              ");
                // @PromoGameReturnPricePct is the last value shared by both branches, matching
                // ACP_PROMOGAME_RETURN_PRICE_PCT, the last shared column.
                _sb.AppendLine("            , @PromoGameReturnPricePct                ");

                // Uses the same IsMultisiteCenter test as the column list, so both lists grow or
                // stay short together.
                if (!WELVOLIA.CommonA.Misc.IsMultisiteCenter())
                {
                    _sb.AppendLine("            , @LockEnabled                            ");
                    _sb.AppendLine("            , @LockBalanceFactor                      ");
                    _sb.AppendLine("            , @LockBalanceAmount                      ");
                    _sb.AppendLine("            , @LockCoinInFactor                       ");
                    _sb.AppendLine("            , @LockCoinInAmount                       ");
                    _sb.AppendLine("            , @LockAverageBet                         ");
                    _sb.AppendLine("            , @LockPlays                              ");
                    _sb.AppendLine("            , @LockMaxPayableFactorEnabled            ");
                    _sb.AppendLine("            , @LockMaxPayableFactor                   ");
                    _sb.AppendLine("            , @LockMaxPayableAmountEnabled            ");
                    _sb.AppendLine("            , @LockMaxPayableAmount                   ");
                    _sb.AppendLine("            , @LockMinPayableAmount                   ");
                    _sb.AppendLine("            , @CashInMaxReward                        ");
                    _sb.AppendLine("            , @CashInMinReward                        ");
                    _sb.AppendLine("            , @WeightsId                              ");

                    _sb.AppendLine("            , @TotalPlayedWeighted                    ");
                    _sb.AppendLine("            , @TotalWonWeighted                       ");
                    _sb.AppendLine("            , @TotalPlays                             ");
                    _sb.AppendLine("            , @AwardedPromotionDiscounted             ");
                    _sb.AppendLine("            , @AutoConversion                         ");
                    _sb.AppendLine("            , @IncludeRecharge                        ");
                    _sb.AppendLine("            , @MinCashIn                              ");
                    _sb.AppendLine("            , @MinSpent                               ");
                    _sb.AppendLine("            , @MinSpentReward                         ");
                    _sb.AppendLine("            , @NumTokens                              ");
                    _sb.AppendLine("            , @NumTokensUsed                          ");
                    _sb.AppendLine("            , @TokenReward                            ");
                }

                // After the insert, SCOPE_IDENTITY() gives the identity just generated in this
                // statement's scope and hands it back through the @pUniqueId output parameter.
                _sb.AppendLine("SET @pUniqueId = SCOPE_IDENTITY()");

                // The command runs on the caller's transaction, so the inserts are committed or
                // rolled back together with anything else done on SqlTrx.
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // SourceColumn tells the adapter which DataTable column to read for each row,
                    // so one command is reused for every row with fresh values. All these source
                    // columns must exist in the table, or the adapter fails and the method returns
                    // false.
                    _sql_cmd.Parameters.Add("@Created", SqlDbType.DateTime).SourceColumn = "ACP_CREATED";
                    _sql_cmd.Parameters.Add("@AccountId", SqlDbType.BigInt).SourceColumn = "ACP_ACCOUNT_ID";
                    _sql_cmd.Parameters.Add("@AccountLevel", SqlDbType.Int).SourceColumn = "ACP_ACCOUNT_LEVEL";
                    _sql_cmd.Parameters.Add("@PromoType", SqlDbType.Int).SourceColumn = "ACP_PROMO_TYPE";
                    _sql_cmd.Parameters.Add("@PromoId", SqlDbType.BigInt).SourceColumn = "ACP_PROMO_ID";
                    _sql_cmd.Parameters.Add("@PromoName", SqlDbType.NVarChar).SourceColumn = "ACP_PROMO_NAME";
                    _sql_cmd.Parameters.Add("@OperationId", SqlDbType.BigInt).SourceColumn = "ACP_OPERATION_ID";
                    _sql_cmd.Parameters.Add("@CreditType", SqlDbType.Int).SourceColumn = "ACP_CREDIT_TYPE";
                    _sql_cmd.Parameters.Add("@Expiration", SqlDbType.DateTime).SourceColumn = "ACP_EXPIRATION";
                    _sql_cmd.Parameters.Add("@IniBalance", SqlDbType.Money).SourceColumn = "ACP_BALANCE";
                    // @Balance, @Withhold and @Wonlock each feed two columns in the SQL, the
                    // initial and the current amount, from one source column.
                    _sql_cmd.Parameters.Add("@Balance", SqlDbType.Money).SourceColumn = "ACP_BALANCE";
                    _sql_cmd.Parameters.Add("@IniWithhold", SqlDbType.Money).SourceColumn = "ACP_WITHHOLD";
                    _sql_cmd.Parameters.Add("@Withhold", SqlDbType.Money).SourceColumn = "ACP_WITHHOLD";
                    _sql_cmd.Parameters.Add("@IniWonlock", SqlDbType.Money).SourceColumn = "ACP_WONLOCK";
                    _sql_cmd.Parameters.Add("@Wonlock", SqlDbType.Money).SourceColumn = "ACP_WONLOCK";
                    _sql_cmd.Parameters.Add("@Status", SqlDbType.Int).SourceColumn = "ACP_STATUS";
                    _sql_cmd.Parameters.Add("@RecommendedAccountId", SqlDbType.BigInt).SourceColumn = "ACP_RECOMMENDED_ACCOUNT_ID";
                    _sql_cmd.Parameters.Add("@Details", SqlDbType.NVarChar).SourceColumn = "ACP_DETAILS";
                    _sql_cmd.Parameters.Add("@Date", SqlDbType.DateTime).SourceColumn = "ACP_PROMO_DATE";
                    _sql_cmd.Parameters.Add("@CashIn", SqlDbType.Money).SourceColumn = "ACP_CASH_IN";
                    _sql_cmd.Parameters.Add("@Points", SqlDbType.Money).SourceColumn = "ACP_POINTS";
                    _sql_cmd.Parameters.Add("@PrizeType", SqlDbType.Int).SourceColumn = "ACP_PRIZE_TYPE";
                    _sql_cmd.Parameters.Add("@PrizeGross", SqlDbType.Money).SourceColumn = "ACP_PRIZE_GROSS";
                    _sql_cmd.Parameters.Add("@PrizeTax1", SqlDbType.Money).SourceColumn = "ACP_PRIZE_TAX1";
                    _sql_cmd.Parameters.Add("@PrizeTax2", SqlDbType.Money).SourceColumn = "ACP_PRIZE_TAX2";
                    _sql_cmd.Parameters.Add("@PrizeTax3", SqlDbType.Money).SourceColumn = "ACP_PRIZE_TAX3";
                    _sql_cmd.Parameters.Add("@PyramidPrice", SqlDbType.Money).SourceColumn = "ACP_PYRAMID_PRIZE";
                    _sql_cmd.Parameters.Add("@TotalPrice", SqlDbType.Money).SourceColumn = "ACP_TOTAL_PRIZE";
                    _sql_cmd.Parameters.Add("@DrawPrice", SqlDbType.Money).SourceColumn = "ACP_DRAW_PRICE";
                    _sql_cmd.Parameters.Add("@PromoGameReturnPricePct", SqlDbType.Decimal).SourceColumn = "ACP_PROMOGAME_RETURN_PRICE_PCT";

                    // These parameters only exist outside the center, matching the extra SQL
                    // columns appended under the same test.
                    if (!WELVOLIA.CommonA.Misc.IsMultisiteCenter())
                    {
                        _sql_cmd.Parameters.Add("@LockEnabled", SqlDbType.Int).SourceColumn = "ACP_LOCK_ENABLED";
                        _sql_cmd.Parameters.Add("@LockBalanceFactor", SqlDbType.Int).SourceColumn = "ACP_LOCK_BALANCE_FACTOR";
                        _sql_cmd.Parameters.Add("@LockBalanceAmount", SqlDbType.Money).SourceColumn = "ACP_LOCK_BALANCE_AMOUNT";
                        _sql_cmd.Parameters.Add("@LockCoinInFactor", SqlDbType.Int).SourceColumn = "ACP_LOCK_COIN_IN_FACTOR";
                        _sql_cmd.Parameters.Add("@LockCoinInAmount", SqlDbType.Money).SourceColumn = "ACP_LOCK_COIN_IN_AMOUNT";
                        _sql_cmd.Parameters.Add("@LockAverageBet", SqlDbType.Money).SourceColumn = "ACP_LOCK_AVERAGE_BET";
                        _sql_cmd.Parameters.Add("@LockPlays", SqlDbType.Int).SourceColumn = "ACP_LOCK_PLAYS";
                        _sql_cmd.Parameters.Add("@LockMaxPayableFactorEnabled", SqlDbType.Int).SourceColumn = "ACP_LOCK_MAX_PAYABLE_FACTOR_ENABLED";
                        _sql_cmd.Parameters.Add("@LockMaxPayableFactor", SqlDbType.Decimal).SourceColumn = "ACP_LOCK_MAX_PAYABLE_FACTOR";
                        _sql_cmd.Parameters.Add("@LockMaxPayableAmountEnabled", SqlDbType.Int).SourceColumn = "ACP_LOCK_MAX_PAYABLE_AMOUNT_ENABLED";
                        _sql_cmd.Parameters.Add("@LockMaxPayableAmount", SqlDbType.Money).SourceColumn = "ACP_LOCK_MAX_PAYABLE_AMOUNT";
                        _sql_cmd.Parameters.Add("@LockMinPayableAmount", SqlDbType.Money).SourceColumn = "ACP_LOCK_MIN_PAYABLE_AMOUNT";
                        _sql_cmd.Parameters.Add("@CashInMaxReward", SqlDbType.Money).SourceColumn = "ACP_CASH_IN_MAX_REWARD";
                        _sql_cmd.Parameters.Add("@CashInMinReward", SqlDbType.Money).SourceColumn = "ACP_MIN_CASH_IN_REWARD";
                        _sql_cmd.Parameters.Add("@WeightsId", SqlDbType.Int).SourceColumn = "ACP_WEIGHTS_ID";
                    }

                    // @Played and @Won have a fixed Value and no SourceColumn, so every inserted
                    // row starts with zero played and zero won.
                    _sql_cmd.Parameters.Add("@Played", SqlDbType.Money).Value = 0;
                    _sql_cmd.Parameters.Add("@Won", SqlDbType.Money).Value = 0;

                    if (!WELVOLIA.CommonA.Misc.IsMultisiteCenter())
                    {
                        // The weighted totals and play count also start at zero for every row,
                        // while the flags and reward amounts after them come from the row.
                        _sql_cmd.Parameters.Add("@TotalPlayedWeighted", SqlDbType.Money).Value = 0;
                        _sql_cmd.Parameters.Add("@TotalWonWeighted", SqlDbType.Money).Value = 0;
                        _sql_cmd.Parameters.Add("@TotalPlays", SqlDbType.Int).Value = 0;
                        _sql_cmd.Parameters.Add("@AwardedPromotionDiscounted", SqlDbType.Bit).SourceColumn = "ACP_AWARDED_PROMOTION_DISCOUNTED";
                        _sql_cmd.Parameters.Add("@AutoConversion", SqlDbType.Bit).SourceColumn = "ACP_AUTO_CONVERSION";
                        _sql_cmd.Parameters.Add("@IncludeRecharge", SqlDbType.Bit).SourceColumn = "ACP_INCLUDE_RECHARGE";
                        // @MinCashIn is declared as Money, so ACP_MIN_CASH_IN keeps its amount.
                        _sql_cmd.Parameters.Add("@MinCashIn", SqlDbType.Money).SourceColumn = "ACP_MIN_CASH_IN"; 
                        _sql_cmd.Parameters.Add("@MinSpent", SqlDbType.Money).SourceColumn = "ACP_MIN_SPENT";   
                        _sql_cmd.Parameters.Add("@MinSpentReward", SqlDbType.Money).SourceColumn = "ACP_MIN_SPENT_REWARD";                        
                        _sql_cmd.Parameters.Add("@NumTokens", SqlDbType.Money).SourceColumn = "ACP_NUM_TOKENS";
                        _sql_cmd.Parameters.Add("@NumTokensUsed", SqlDbType.Money).SourceColumn = "ACP_NUM_USED_TOKENS";
                        _sql_cmd.Parameters.Add("@TokenReward", SqlDbType.Money).SourceColumn = "ACP_TOKEN_REWARD";
                    }

                    // @pUniqueId is an output parameter; its SourceColumn ACP_UNIQUE_ID is where
                    // the new identity is copied back into each row.
                    _param_unique_id = _sql_cmd.Parameters.Add("@pUniqueId", SqlDbType.BigInt);
                    _param_unique_id.SourceColumn = "ACP_UNIQUE_ID";
                    _param_unique_id.Direction = ParameterDirection.Output;

                    // OutputParameters makes the adapter write @pUniqueId into the row's
                    // ACP_UNIQUE_ID after each insert, so every row in the DataTable ends up
                    // carrying its new database id.
                    _sql_cmd.UpdatedRowSource = UpdateRowSource.OutputParameters;

                    // Only InsertCommand is set, so the adapter can handle rows in the Added
                    // state; rows in other states are either skipped or need a command the adapter
                    // does not have.
                    using (SqlDataAdapter _sql_update = new SqlDataAdapter())
                    {
                        _sql_update.InsertCommand = _sql_cmd;

                        // Update returns how many rows were affected across the batch. The insert
                        // counts as successful only when that equals the number of selected rows,
                        // for example 3 rows selected and 3 inserted; if only 2 are inserted, the
                        // method falls through and returns false.
                        if (_sql_update.Update(_rows) == (_rows.Length - _nr))
                        {
                            // After the batch, the output parameter holds the identity from the
                            // last row the adapter inserted, which is why UniqueId is described as
                            // the last inserted id.
                            UniqueId = _param_unique_id.Value == null ? 0 : (Int64)_param_unique_id.Value;
                            // On success this method commits the caller's transaction itself, so
                            // SqlTrx cannot be used for more work afterwards. On failure it
                            // neither commits nor rolls back, and that is left to the caller.
                            SqlTrx.Commit();

                            return true;
                        }
                    }
                }
            }
            catch (Exception _ex)
            {
                // Errors are only logged here; the transaction stays open and the caller sees a
                // false return.
                Log.Exception(_ex);

            }

            // Reached after a logged exception or when the inserted count differs from the row
            // count.
            return false;
        } // InsertAccountMultisitePromotions

        /// <summary>
        /// Set next promotion status depends on the game promotion attributes
        /// </summary>
        /// <param name="AccountsPromotions"></param>
        /// <returns></returns>
        private static DataRow[] SetNextStatus_PromoGamePromotions(DataTable AccountsPromotions)
        {
            // Set next promotion status depends on the game promotion attributes
            foreach (DataRow row in AccountsPromotions.Select())
            {
                // Only rows whose PM_PROMOGAME_ID is greater than 1 get a new status; the rest
                // keep ACP_STATUS as it is. The column must hold a boxed Int64 for this cast to
                // succeed.
                if ((Int64)row["PM_PROMOGAME_ID"] > 1)
                {
                    // The boxed ACP_PROMO_TYPE value is unboxed straight to the enum, so the
                    // column must hold a value of the enum's underlying type.
                    Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE _promo_type = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)row["ACP_PROMO_TYPE"];
                    if (_promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.WONLOCK ||
                        _promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.REDEEMABLE ||
                        _promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.REPORT_WEEKLY ||
                        _promo_type == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.POINTS_ENTRANCE)
                    {
                        // The four listed types get the inherited SQL_COLUMN_ACP_WONLOCK value as
                        // their status, and every other type gets SQL_COLUMN_ACP_STATUS.
                        row["ACP_STATUS"] = SQL_COLUMN_ACP_WONLOCK;
                    }
                    else
                    {
                        row["ACP_STATUS"] = SQL_COLUMN_ACP_STATUS;
                    }
                }
            }

            // A fresh Select() returns all rows, both the changed ones and the untouched ones,
            // ready to be passed to the insert.
            return AccountsPromotions.Select();
        }

        /// <summary>
        /// Read Promotion Unique Id.
        /// </summary>
        /// <param name="AccountsPromotions"></param>
        /// <returns></returns>
        public static Boolean ReadPromotionsUniqueId(DataTable AccountsPromotions, SqlTransaction SqlTrx)
        {
            
            try
            {
                Object _scalar;
                StringBuilder _sb;

                //First, check if it is an assigned promotion
                _sb = new StringBuilder();
                // One lookup query is built and run per row, and the builder is emptied after each
                // row so the next query does not carry the previous text. The first row without a
                // match ends the loop with false, and rows handled before it keep the ids already
                // written into them.
                foreach (DataRow _row in AccountsPromotions.Rows)
                {               
                    // TOP 1 with the ascending ORDER BY picks the oldest matching row, the lowest
                    // ACP_UNIQUE_ID, when several rows share promotion, status, account and
                    // balance.
                    _sb.AppendLine("  SELECT   TOP 1 ACP_UNIQUE_ID ");
                    _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
                    _sb.AppendLine("  INNER JOIN PROMOTIONS ");
                    _sb.AppendLine("     ON PM_PROMOTION_ID = ACP_PROMO_ID");
                    _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
                    _sb.AppendLine("     AND   ACP_STATUS     = @pStatus     ");
                    _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId  ");
                    _sb.AppendLine("     AND   ACP_BALANCE    = @pBalance ");
                    // Prize coupons are judged valid by their own ACP_EXPIRATION, and all other
                    // types by the promotion's PM_DATE_FINISH.
                    if (_row["ACP_PROMO_TYPE"].Equals((Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PRIZE_COUPON)) // For prize coupon use ACP_EXPIRATION instead of PM_DATE_FINISH
                    {
                        // ISNULL swaps a missing date for the current time, and since the
                        // comparison is strict, a row with a null date is not treated as still
                        // valid.
                        _sb.AppendLine("     AND   GETDATE() < ISNULL(ACP_EXPIRATION, GETDATE()) ");
                    }
                    else
                    {
                        _sb.AppendLine("     AND   GETDATE() < ISNULL(PM_DATE_FINISH, GETDATE()) ");
                    }
                    _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");

                    using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                    {
                        _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = _row["ACP_PROMO_ID"];
                        _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _row["ACP_ACCOUNT_ID"];
                        // The balance is matched by exact equality, so a row whose stored balance
                        // differs by any amount, even 0.01, is not found.
                        _sql_cmd.Parameters.Add("@pBalance", SqlDbType.Decimal).Value = _row["ACP_BALANCE"];
                        _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = _row["ACP_STATUS"];

                        // ExecuteScalar returns null when the query yields no row, which here
                        // means no matching promotion exists.
                        _scalar = _sql_cmd.ExecuteScalar();
                        if (_scalar == null)
                        {
                            return false;
                        }

                        // DBNull means a row came back but its ACP_UNIQUE_ID was null; this is
                        // handled like a missing match.
                        if (_scalar == DBNull.Value)
                        {
                            return false;
                        }

                        // The found id is written into the source row, which is what later steps
                        // use to refer to the existing promotion.
                        _row["ACP_UNIQUE_ID"] = _scalar;
                    }
                    //Clean 
                    _sb.Length = 0;
                }

              
                // True only when every row in the table found a match, and also when the table has
                // no rows.
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Read preassigned promotion unique id .
        ///     - First, check if promotion is preassigned.
        ///     - Second, check if it was preassigned but it was updated to not preassigned.
        /// </summary>
        /// <param name="AccountsPromotions"></param>
        /// <returns></returns>
        private static Boolean ReadPreassignedPromotionsUniqueId(DataTable AccountsPromotions, SqlTransaction SqlTrx)
        {

            try
            {
                Object _scalar;
                StringBuilder _sb;

                _sb = new StringBuilder();

                // Rows whose type is not one of the three checked below are skipped, keep their
                // status and get no id, and still allow a true result.
                foreach (DataRow _row in AccountsPromotions.Rows)
                {
                    // Only points entrance, internet foreign currency and prize coupon promotions
                    // go through the preassigned lookup.
                    if (_row["ACP_PROMO_TYPE"].Equals((Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.POINTS_ENTRANCE) ||
                        _row["ACP_PROMO_TYPE"].Equals((Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.FOREIGN_CURRENCY_INTERNET) ||
                        _row["ACP_PROMO_TYPE"].Equals((Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PRIZE_COUPON))
                    {
                        //First, check if it is an preassigned promotion
                        _sb.AppendLine("DECLARE @_unique_id BIGINT ");
                        // The batch declares @_unique_id and fills it with two SELECT assignments.
                        // If no row matches an assignment, the variable keeps its earlier value,
                        // which is what the IF test after the first search depends on.
                        _sb.AppendLine("  SELECT   TOP 1 @_unique_id = ACP_UNIQUE_ID ");
                        _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
                        _sb.AppendLine("  INNER JOIN PROMOTIONS ");
                        _sb.AppendLine("     ON PM_PROMOTION_ID = ACP_PROMO_ID");
                        _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
                        _sb.AppendLine("     AND   ACP_STATUS     = @pStatusPreassigned ");
                        _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId ");
                        _sb.AppendLine("     AND   ACP_BALANCE    = @pBalance ");
                        if (_row["ACP_PROMO_TYPE"].Equals((Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PRIZE_COUPON)) // For prize coupon use ACP_EXPIRATION instead of PM_DATE_FINISH
                        {
                            _sb.AppendLine("     AND   GETDATE() < ISNULL(ACP_EXPIRATION, GETDATE()) ");
                        }
                        else
                        {
                            _sb.AppendLine("     AND   GETDATE() < ISNULL(PM_DATE_FINISH, GETDATE()) ");
                        }
                        _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");

                        //Second, check if it was preassigned but it was updated to not preassigned.
                        _sb.AppendLine("IF @_unique_id IS NULL ");
                        // This second search only runs when the first found nothing. It accepts
                        // any status other than the preassigned one, so a promotion whose status
                        // was changed afterwards is still found.
                        _sb.AppendLine("  SELECT   TOP 1 @_unique_id = ACP_UNIQUE_ID ");
                        _sb.AppendLine("    FROM   ACCOUNT_PROMOTIONS ");
                        _sb.AppendLine("  INNER JOIN PROMOTIONS ");
                        _sb.AppendLine("     ON PM_PROMOTION_ID = ACP_PROMO_ID");
                        _sb.AppendLine("   WHERE   ACP_PROMO_ID   = @pPromoId ");
                        _sb.AppendLine("     AND   ACP_STATUS    <> @pStatusPreassigned ");
                        _sb.AppendLine("     AND   ACP_ACCOUNT_ID = @pAccountId ");
                        _sb.AppendLine("     AND   ACP_BALANCE    = @pBalance ");
                        if (_row["ACP_PROMO_TYPE"].Equals((Int32)Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PRIZE_COUPON)) // For prize coupon use ACP_EXPIRATION instead of PM_DATE_FINISH
                        {
                            _sb.AppendLine("     AND   GETDATE() < ISNULL(ACP_EXPIRATION, GETDATE()) ");
                        }
                        else
                        {
                            _sb.AppendLine("     AND   GETDATE() < ISNULL(PM_DATE_FINISH, GETDATE()) ");
                        }
                        _sb.AppendLine("ORDER BY   ACP_UNIQUE_ID ASC ");
                        // The final SELECT always returns exactly one row, so a failed search
                        // comes back as DBNull rather than null.
                        _sb.AppendLine("SELECT @_unique_id ");

                        // The row's status is set to the inherited SQL_COLUMN_ACP_WITHHOLD before
                        // the query, and that value becomes @pStatusPreassigned. It therefore
                        // decides what counts as preassigned, and it stays on the row even when
                        // the lookup fails.
                        _row["ACP_STATUS"] = SQL_COLUMN_ACP_WITHHOLD;
                        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                        {
                            _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = _row["ACP_PROMO_ID"];
                            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = _row["ACP_ACCOUNT_ID"];
                            _sql_cmd.Parameters.Add("@pBalance", SqlDbType.Decimal).Value = _row["ACP_BALANCE"];
                            _sql_cmd.Parameters.Add("@pStatusPreassigned", SqlDbType.Int).Value = _row["ACP_STATUS"];

                            _scalar = _sql_cmd.ExecuteScalar();
                            // With the trailing SELECT @_unique_id this null branch is not
                            // expected, but it is still treated as no match.
                            if (_scalar == null)
                            {
                                return false;
                            }

                            // DBNull here means neither search found a row, so the method stops
                            // and returns false for the whole table.
                            if (_scalar == DBNull.Value)
                            {
                                return false;
                            }

                            _row["ACP_UNIQUE_ID"] = _scalar;
                        }
                        //Clean 
                        _sb.Length = 0;
                    }
                }


                // True when every checked row got an id, including when no row was of a checked
                // type.
                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Return query for request of promotion status
        /// </summary>
        /// <param name="AccountId"></param>
        /// <returns></returns>
        private static String PromotionStatusSqlQuery(Int64 AccountId)
        {

            // The query returns one row per promotion of the account created within the last 30
            // days with a nonzero initial balance, newest first. The SQL uses @pCreditTypeFun but
            // no parameter is added here, so the command that runs it must supply that parameter.
            StringBuilder _sb = new StringBuilder();
            _sb.AppendLine("SELECT      ");
            _sb.AppendLine("ACP_PROMO_ID PromotionId, ");
            _sb.AppendLine("ACP_STATUS AS Status, ");
            // Status codes are grouped into three description labels; any status value outside the
            // two listed groups is reported as 'Consumed'.
            _sb.AppendLine("CASE  ");
            _sb.AppendLine("WHEN ACP_STATUS = 2 OR ACP_STATUS = 5 OR ACP_STATUS = 20 Then ");
            _sb.AppendLine("'Active'");
            _sb.AppendLine("WHEN ACP_STATUS = 1 OR ACP_STATUS = 6 OR ACP_STATUS = 11 Then ");
            _sb.AppendLine("'Pending'");
            _sb.AppendLine("Else ");
            _sb.AppendLine("'Consumed'");
            _sb.AppendLine("End AS StatusDescription, ");
            // For promo type 111 the name comes from the PROMOTIONS table (PM_NAME) instead of the
            // name stored on the account promotion.
            _sb.AppendLine("CASE   WHEN acp_promo_type = 111 Then PM_NAME   Else ACP_PROMO_NAME   End As Name, ");
            _sb.AppendLine("ACP_CREDIT_TYPE AS CreditType,  ");
            _sb.AppendLine("ACP_INI_BALANCE, ");
            // The same initial balance is split across the Redeemable, NonRedeemable, Points and
            // FunCredits columns by credit type, so each row shows the amount in at most one of
            // them and 0 in the rest. For example a credit type 3 row with initial balance 20
            // reads Redeemable 20, NonRedeemable 0, Points 0.
            _sb.AppendLine("CASE");
            _sb.AppendLine("    WHEN (ACP_CREDIT_TYPE = 3)  THEN ACP_INI_BALANCE     ");   //   ACP_CREDIT_TYPE_REDEEM
            _sb.AppendLine("    ELSE 0 ");
            _sb.AppendLine(" END AS Redeemable, ");
            _sb.AppendLine("CASE ");
            _sb.AppendLine("    WHEN (ACP_CREDIT_TYPE = 1 or ACP_CREDIT_TYPE = 2 )  THEN ACP_INI_BALANCE     ");   //   ACP_CREDIT_TYPE_NR
            _sb.AppendLine("    ELSE 0 ");
            _sb.AppendLine("END AS NonRedeemable, ");
            _sb.AppendLine("CASE ");
            _sb.AppendLine("    WHEN (ACP_CREDIT_TYPE = 4 )  THEN ACP_INI_BALANCE     ");        //   ACP_CREDIT_TYPE_POINT
            _sb.AppendLine("    ELSE 0 ");
            _sb.AppendLine("END AS Points, ");

            // Fun play credits
            _sb.AppendLine("CASE ");
            _sb.AppendLine("    WHEN (ACP_CREDIT_TYPE = @pCreditTypeFun )  THEN ACP_INI_BALANCE  ");
            _sb.AppendLine("    ELSE 0 ");
            _sb.AppendLine("END AS FunCredits, ");

            _sb.AppendLine("ACP_CREATED AS Created, ");
            _sb.AppendLine("ACP_BALANCE AS Balance, ");
            _sb.AppendLine("ACP_ACTIVATION AS Requested ");
            // The table hint forces the IX_acp_created_status index; SQL Server rejects the query
            // if that index does not exist.
            _sb.AppendLine("FROM   ACCOUNT_PROMOTIONS WITH (INDEX(IX_acp_created_status))  ");
            _sb.AppendLine("JOIN PROMOTIONS     ON  ACP_PROMO_ID = PM_PROMOTION_ID  ");
            _sb.AppendLine("WHERE ");
            // The 30-day window is measured from the server's current time, in whole days back
            // from now.
            _sb.AppendLine("ACP_CREATED >= dateadd(d,-30,getdate())  ");
            _sb.AppendLine("AND ACP_INI_BALANCE <> 0.00");
            // The account id is written into the SQL text as a number rather than as a parameter,
            // so each account produces a different query string.
            _sb.AppendLine("AND acp_account_id = " + AccountId);

            // Exclude fun credits when the fun plays feature is disabled
            if (!(FeatureFunPlays.IsFeatureFunPlaysEnabled()))
            {
                _sb.AppendLine(" AND ACP_CREDIT_TYPE <> @pCreditTypeFun ");
            }
            _sb.AppendLine(" ORDER BY  ");
            // Rows created at the same time are ordered by name, promotion, level and account so
            // the order stays stable.
            _sb.AppendLine(" ACP_CREATED DESC,ACP_PROMO_NAME, ACP_PROMO_ID, ACP_ACCOUNT_LEVEL, ACP_ACCOUNT_ID ");

            return _sb.ToString();
        }

        /// <summary>
        /// Update promotion next execution
        /// </summary>
        /// <param name="PromotionId"></param>
        /// <param name="PromotionType"></param>
        /// <param name="ActualPromoDate"></param>
        /// <param name="PromoApplied"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public static Boolean UpdateNextExecution(Int64 PromotionId, Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE PromotionType, DateTime ActualPromoDate, Boolean PromoApplied, SqlTransaction SqlTrx)
        {
            StringBuilder _sb;
            DateTime _next_date;

            // ActualPromoDate is both the starting point for the next execution and the value
            // stored as the last execution.
            _next_date = ActualPromoDate;
            
            try
            {
                //Update next execution
                if (PromotionType == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.REPORT_WEEKLY)
                {
                    // REPORT_WEEKLY promotions are moved forward by one day, and every other type
                    // by one calendar month.
                    _next_date = _next_date.AddDays(1);
                }
                else
                {
                    // AddMonths keeps the day of month where it can and clamps it to the month's
                    // end otherwise, so a date on the 31st moved into a 30-day month lands on the
                    // 30th.
                    _next_date = _next_date.AddMonths(1);
                }

                _sb = new StringBuilder();
                _sb.AppendLine(" UPDATE   PROMOTIONS  ");
                _sb.AppendLine("    SET   PM_NEXT_EXECUTION  = @pNextExecution ");

                // PM_LAST_EXECUTED is only updated when the promotion was actually applied;
                // otherwise only the next run date moves.
                if (PromoApplied)
                {
                    _sb.AppendLine("        , PM_LAST_EXECUTED   = @pLastExecuted ");
                }

                _sb.AppendLine("  WHERE   PM_PROMOTION_ID    = @pPromotionId");

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pPromotionId", SqlDbType.BigInt).Value = PromotionId;
                    _sql_cmd.Parameters.Add("@pNextExecution", SqlDbType.DateTime).Value = _next_date;
                    // @pLastExecuted is added even when PromoApplied is false, and the statement
                    // then simply does not refer to it.
                    _sql_cmd.Parameters.Add("@pLastExecuted", SqlDbType.DateTime).Value = ActualPromoDate;

                    // True only if the promotion row exists and was updated; an unknown
                    // PromotionId updates nothing and gives false.
                    if (_sql_cmd.ExecuteNonQuery() > 0)
                    {
                        return true;
                    }
                }
            }
            catch (SqlException _sql_ex)
            {
                // SQL errors with Number -2 are not logged, and, like other SQL errors, they make
                // the method return false.
                if (_sql_ex.Number != -2)
                {
                    Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            // Reached after any caught exception or when no PROMOTIONS row matched PromotionId.
            return false;
        }

        #endregion
    }

}
