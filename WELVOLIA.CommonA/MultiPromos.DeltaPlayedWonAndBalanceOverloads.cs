/*
 * Tracks what a play session has added to its account's in-session counters, and adjusts account
 * balances inside a caller's SQL transaction. The two delta readers each run one SQL batch. The
 * batch raises the account's in-session counters to the session's figures and returns how much
 * each counter rose, together with the balances. The TITO variant builds the same kind of deltas
 * straight from end-session meters, without touching the database. The many
 * Trx_UpdateAccountBalance overloads preset their out values, fill in defaults (no points, no
 * negative credits, an empty track string) and forward inward until they reach the AccountInfo
 * form, whose fields they copy back. The transfer check reads a general parameter to decide
 * whether credits move automatically.
 */
#region Using directives

using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

#endregion

namespace WELVOLIA.CommonA
{
    public static partial class MultiPromos
    {
        /// <summary>
        /// For the given play session, raises each in-session counter of the session's account to
        /// the session's current figure, never lowering one, and returns how much each counter
        /// rose. It also returns the account's in-session balances and the counters' values before
        /// the update. The new value is the larger of the old value and the session figure, so
        /// every delta is zero or positive. With AC_IN_SESSION_PLAYED 40 and PS_PLAYED_AMOUNT 55,
        /// the counter becomes 55 and DeltaPlayed is 15. With PS_PLAYED_AMOUNT 30, it stays 40 and
        /// DeltaPlayed is 0.
        /// </summary>
        public static Boolean Trx_GetDeltaPlayedWon(Int64 PlaySessionId, out WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters, SqlTransaction Trx)
        {
            // Assigned up front so every return path, including the exception path, hands the
            // caller an empty, non-null parameters object.
            InSessionParameters = new WELVOLIA.Common.MultiPromos.InSessionParameters();

            StringBuilder _sb;

            _sb = new StringBuilder();

            // The OUTPUT rows go into a table variable first, so the batch can check how many
            // accounts were touched before returning anything. The rows are later read by
            // position, so the column order here fixes the reader ordinals below.
            _sb.AppendLine("DECLARE @OutputTable TABLE ( DELTA_PLAYED                           MONEY                                                             ");
            _sb.AppendLine("                           , DELTA_WON                              MONEY                                                             ");
            _sb.AppendLine("                           , DELTA_PLAYS_COUNT                      INT                                                               ");
            _sb.AppendLine("                           , DELTA_CASH_IN                          MONEY                                                             ");
            _sb.AppendLine("                           , DELTA_PROMO_TICKET_RE_IN               MONEY                                                             ");
            _sb.AppendLine("                           , DELTA_PROMO_TICKET_NR_IN               MONEY                                                             ");
            _sb.AppendLine("                           , AC_IN_SESSION_RE_BALANCE               MONEY                                                             ");
            _sb.AppendLine("                           , AC_IN_SESSION_PROMO_RE_BALANCE         MONEY                                                             ");
            _sb.AppendLine("                           , AC_IN_SESSION_PROMO_NR_BALANCE         MONEY                                                             ");
            _sb.AppendLine("                           , AC_IN_SESSION_CASH_IN                  MONEY                                                             ");
            _sb.AppendLine("                           , AC_IN_SESSION_PROMO_TICKET_RE_IN       MONEY                                                             ");
            _sb.AppendLine("                           , AC_IN_SESSION_PROMO_TICKET_NR_IN       MONEY                                                             ");
            _sb.AppendLine("                           , AC_ACCOUNT_ID                          BIGINT                                                            ");
            _sb.AppendLine("                           , PS_TERMINAL_ID                         BIGINT);                                                          ");
            _sb.AppendLine("                                                                                                                                      ");
            // In UPDATE with FROM, the ACCOUNTS target binds to the ACC row joined to the session.
            // Only the account that owns the session is changed.
            _sb.AppendLine(" UPDATE   ACCOUNTS                                                                                                                    ");
            // Each SET uses CASE as a high-water mark: a counter only moves up to the session's
            // figure. Repeated calls for the same session therefore yield deltas only for what
            // changed since the previous call.
            _sb.AppendLine("    SET   AC_IN_SESSION_PLAYED              = CASE WHEN (PS_PLAYED_AMOUNT > AC_IN_SESSION_PLAYED)                                     ");
            _sb.AppendLine("                                      THEN PS_PLAYED_AMOUNT                                                                           ");
            _sb.AppendLine("                                      ELSE AC_IN_SESSION_PLAYED                                                                       ");
            _sb.AppendLine("                                 END                                                                                                  ");
            // Won excludes jackpot handpays. ISNULL turns a missing handpay amount into 0;
            // otherwise NULL would make the comparison unknown and the CASE would keep the old
            // value. Example: won 200 with handpays 150 compares 50 against the counter.
            _sb.AppendLine("        , AC_IN_SESSION_WON                 = CASE WHEN ((PS_WON_AMOUNT - ISNULL(PS_HANDPAYS_JKP_AMOUNT, 0))   > AC_IN_SESSION_WON)   ");
            _sb.AppendLine("                                      THEN (PS_WON_AMOUNT - ISNULL(PS_HANDPAYS_JKP_AMOUNT, 0))                                        ");
            _sb.AppendLine("                                      ELSE AC_IN_SESSION_WON                                                                          ");
            _sb.AppendLine("                                 END                                                                                                  ");
            _sb.AppendLine("        , AC_IN_SESSION_PLAYS_COUNT         = CASE WHEN (PS_PLAYED_COUNT > AC_IN_SESSION_PLAYS_COUNT)                                 ");
            _sb.AppendLine("                                      THEN PS_PLAYED_COUNT                                                                            ");
            _sb.AppendLine("                                      ELSE AC_IN_SESSION_PLAYS_COUNT                                                                  ");
            _sb.AppendLine("                                 END                                                                                                  ");
            // Cash-in is session cash plus redeemable tickets inserted. With PS_CASH_IN 100 and
            // PS_RE_TICKET_IN NULL, the figure is 100, not NULL.
            _sb.AppendLine("        , AC_IN_SESSION_CASH_IN             = CASE WHEN (PS_CASH_IN + ISNULL(PS_RE_TICKET_IN, 0) > AC_IN_SESSION_CASH_IN)             ");
            _sb.AppendLine("                                      THEN PS_CASH_IN + ISNULL(PS_RE_TICKET_IN, 0)                                                    ");
            _sb.AppendLine("                                      ELSE AC_IN_SESSION_CASH_IN                                                                      ");
            _sb.AppendLine("                                 END                                                                                                  ");
            // Promotional ticket-ins are tracked separately for the redeemable and non-redeemable
            // kinds, each with ISNULL, so a missing session value cannot block the comparison.
            _sb.AppendLine("        , AC_IN_SESSION_PROMO_TICKET_RE_IN  = CASE WHEN (ISNULL(PS_PROMO_RE_TICKET_IN, 0) > AC_IN_SESSION_PROMO_TICKET_RE_IN)         ");
            _sb.AppendLine("                                      THEN ISNULL(PS_PROMO_RE_TICKET_IN, 0)                                                           ");
            _sb.AppendLine("                                      ELSE AC_IN_SESSION_PROMO_TICKET_RE_IN                                                           ");
            _sb.AppendLine("                                 END                                                                                                  ");
            _sb.AppendLine("        , AC_IN_SESSION_PROMO_TICKET_NR_IN  = CASE WHEN (ISNULL(PS_PROMO_NR_TICKET_IN, 0) > AC_IN_SESSION_PROMO_TICKET_NR_IN)         ");
            _sb.AppendLine("                                      THEN ISNULL(PS_PROMO_NR_TICKET_IN, 0)                                                           ");
            _sb.AppendLine("                                      ELSE AC_IN_SESSION_PROMO_TICKET_NR_IN                                                           ");
            _sb.AppendLine("                                 END                                                                                                  ");
            // INSERTED holds the values after the SET and DELETED the values before it, so each
            // difference is the rise of that counter in this call.
            _sb.AppendLine(" OUTPUT   INSERTED.AC_IN_SESSION_PLAYED               - DELETED.AC_IN_SESSION_PLAYED                AS DELTA_PLAYED                   ");
            _sb.AppendLine("        , INSERTED.AC_IN_SESSION_WON                  - DELETED.AC_IN_SESSION_WON                   AS DELTA_WON                      ");
            _sb.AppendLine("        , INSERTED.AC_IN_SESSION_PLAYS_COUNT          - DELETED.AC_IN_SESSION_PLAYS_COUNT           AS DELTA_PLAYS_COUNT              ");
            _sb.AppendLine("        , INSERTED.AC_IN_SESSION_CASH_IN              - DELETED.AC_IN_SESSION_CASH_IN               AS DELTA_CASH_IN                  ");
            _sb.AppendLine("        , INSERTED.AC_IN_SESSION_PROMO_TICKET_RE_IN   - DELETED.AC_IN_SESSION_PROMO_TICKET_RE_IN    AS DELTA_PROMO_TICKET_RE_IN       ");
            _sb.AppendLine("        , INSERTED.AC_IN_SESSION_PROMO_TICKET_NR_IN   - DELETED.AC_IN_SESSION_PROMO_TICKET_NR_IN    AS DELTA_PROMO_TICKET_NR_IN       ");
            // Balances are taken from DELETED. This UPDATE does not set them, so they equal the
            // stored values.
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_RE_BALANCE                                                                                            ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_RE_BALANCE                                                                                      ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_NR_BALANCE                                                                                      ");
            // These pre-update counter values are the baseline the deltas were measured from.
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_CASH_IN                                                                                               ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_TICKET_RE_IN                                                                                    ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_TICKET_NR_IN                                                                                    ");
            _sb.AppendLine("        , DELETED.AC_ACCOUNT_ID                                                                                                       ");
            // The terminal comes from the joined session row, not from the account.
            _sb.AppendLine("        , PS.PS_TERMINAL_ID                                                                                                           ");
            _sb.AppendLine("   INTO   @OutputTable                                                                                                                ");
            _sb.AppendLine("   FROM   PLAY_SESSIONS AS PS INNER JOIN ACCOUNTS AS ACC ON PS.PS_ACCOUNT_ID = ACC.AC_ACCOUNT_ID                                      ");
            _sb.AppendLine("  WHERE   PS.PS_PLAY_SESSION_ID = @pPlaySessionId                                                                                     ");
            _sb.AppendLine("                                                                                                                                      ");
            // @@ROWCOUNT is read immediately after the UPDATE, because any statement in between
            // would reset it. If no single account was updated, no result set is produced and the
            // reader below finds no row. The UPDATE itself has already run inside the transaction
            // either way.
            _sb.AppendLine("IF ( @@ROWCOUNT = 1 )                                                                                                                 ");
            _sb.AppendLine("   SELECT * FROM @OutputTable                                                                                                         ");

            try
            {
                // The command runs on the transaction's connection and enlists in it, so the
                // counter changes commit or roll back with the caller's other work.
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    // The session id is passed as a typed BigInt parameter rather than written
                    // into the SQL text.
                    _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

                    using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
                    {
                        // No row means no single account was updated for this session; the empty
                        // object from the start is kept.
                        if (!_sql_reader.Read())
                        {
                            return false;
                        }

                        // Columns are read by ordinal in @OutputTable order, because the batch
                        // uses SELECT *. DELTA_PLAYS_COUNT is INT and is read with GetInt32; the
                        // MONEY columns come back as Decimal.
                        InSessionParameters = new WELVOLIA.Common.MultiPromos.InSessionParameters();
                        InSessionParameters.DeltaPlayed = _sql_reader.GetDecimal(0);
                        InSessionParameters.DeltaWon = _sql_reader.GetDecimal(1);
                        InSessionParameters.DeltaPlayedCount = _sql_reader.GetInt32(2);
                        InSessionParameters.DeltaCashIn = _sql_reader.GetDecimal(3);
                        InSessionParameters.DeltaTicketPromoReIn = _sql_reader.GetDecimal(4);
                        InSessionParameters.DeltaTicketPromoNrIn = _sql_reader.GetDecimal(5);
                        // Columns 6 to 8 are the redeemable, promotional redeemable and
                        // promotional non-redeemable in-session balances, passed in that order.
                        InSessionParameters.Balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_sql_reader.GetDecimal(6), _sql_reader.GetDecimal(7), _sql_reader.GetDecimal(8));
                        // Column 9 is the pre-update cash-in. The next two reads, and the account
                        // and terminal reads below, use the class constants DB_ACP_EXPIRATION,
                        // DB_ACP_OPERATION_ID, DB_ACP_CASH_IN and DB_ACP_POINTS as ordinals.
                        // Whatever values those constants hold decide which @OutputTable columns
                        // land in these fields.
                        InSessionParameters.BalanceIn = new WELVOLIA.Common.MultiPromos.InSessionBalanceIn(_sql_reader.GetDecimal(9), // Cash In
                                                                                                      _sql_reader.GetDecimal(DB_ACP_EXPIRATION), // Promo Ticket RE In
                                                                                                      _sql_reader.GetDecimal(DB_ACP_OPERATION_ID)); // Promo Ticket NR In
                        InSessionParameters.AccountId = _sql_reader.GetInt64(DB_ACP_CASH_IN); // Account Id
                        // The session id is taken from the argument; the batch does not return it.
                        InSessionParameters.PlaySessionId = PlaySessionId;
                        InSessionParameters.TerminalId = _sql_reader.GetInt64(DB_ACP_POINTS); // TerminalId

                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                // After logging, control falls through to return false with the empty object. The
                // UPDATE may already have run, so the caller's handling of the transaction decides
                // whether the counter changes persist.
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Updates the balance deltas into the database
        /// </summary>
        /// <param name="PlaySessionId"></param>
        /// <param name="InSessionParameters"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_GetDeltaPlayedWon3GS(Int64 PlaySessionId, out WELVOLIA.Common.MultiPromos.InSessionParameters InSessionParameters, SqlTransaction Trx)
        {
            // A reduced form of Trx_GetDeltaPlayedWon. Only played and won are raised and returned
            // as deltas, won keeps jackpot handpays in it, and the session's cash-in is folded
            // into the redeemable balance. The same rules apply: counters only move up, and true
            // comes back only when exactly one account row was updated.
            InSessionParameters = new WELVOLIA.Common.MultiPromos.InSessionParameters();

            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("DECLARE @OutputTable TABLE ( DELTA_PLAYED                   MONEY");
            _sb.AppendLine("                           , DELTA_WON                      MONEY");
            _sb.AppendLine("                           , AC_IN_SESSION_RE_BALANCE       MONEY");
            _sb.AppendLine("                           , AC_IN_SESSION_PROMO_RE_BALANCE MONEY");
            _sb.AppendLine("                           , AC_IN_SESSION_PROMO_NR_BALANCE MONEY");
            _sb.AppendLine("                           , BILL_IN                        MONEY");
            _sb.AppendLine("                           , AC_ACCOUNT_ID                  BIGINT);");
            _sb.AppendLine();

            #region ACCOUNTS

            _sb.AppendLine(" UPDATE   ACCOUNTS ");
            // Uses the same high-water-mark CASE as Trx_GetDeltaPlayedWon, limited to played and
            // won; PS_WON_AMOUNT is compared as it stands.
            _sb.AppendLine("    SET   AC_IN_SESSION_PLAYED = CASE WHEN (PS_PLAYED_AMOUNT > AC_IN_SESSION_PLAYED) THEN PS_PLAYED_AMOUNT ELSE AC_IN_SESSION_PLAYED END ");
            _sb.AppendLine("        , AC_IN_SESSION_WON    = CASE WHEN (PS_WON_AMOUNT    > AC_IN_SESSION_WON)    THEN PS_WON_AMOUNT    ELSE AC_IN_SESSION_WON    END ");
            _sb.AppendLine(" OUTPUT   INSERTED.AC_IN_SESSION_PLAYED - DELETED.AC_IN_SESSION_PLAYED AS DELTA_PLAYED ");
            _sb.AppendLine("        , INSERTED.AC_IN_SESSION_WON    - DELETED.AC_IN_SESSION_WON    AS DELTA_WON    ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_RE_BALANCE ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_RE_BALANCE ");
            _sb.AppendLine("        , DELETED.AC_IN_SESSION_PROMO_NR_BALANCE ");
            // OUTPUT INTO maps columns by position, so the session's ps_cash_in lands in the
            // BILL_IN column. It is the session's whole cash-in figure, not a delta.
            _sb.AppendLine("        , ps.ps_cash_in ");
            _sb.AppendLine("        , DELETED.AC_ACCOUNT_ID ");
            _sb.AppendLine("   INTO   @OutputTable ");
            _sb.AppendLine("   FROM   PLAY_SESSIONS AS PS INNER JOIN ACCOUNTS AS ACC ON PS.PS_ACCOUNT_ID = ACC.AC_ACCOUNT_ID ");
            _sb.AppendLine("  WHERE   PS.PS_PLAY_SESSION_ID = @pPlaySessionId ");
            _sb.AppendLine();

            #endregion

            // Read right after the UPDATE, as in the first method, so only a single-account update
            // produces a row.
            _sb.AppendLine("IF ( @@ROWCOUNT = 1 )");
            _sb.AppendLine("   SELECT * FROM @OutputTable");

            try
            {
                // Enlists in the caller's transaction on its connection, so the counter rise
                // shares the caller's commit or rollback.
                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
                {
                    _sql_cmd.Parameters.Add("@pPlaySessionId", SqlDbType.BigInt).Value = PlaySessionId;

                    using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
                    {
                        // No row means no single account was updated; the empty parameters from
                        // the start are kept.
                        if (!_sql_reader.Read())
                        {
                            return false;
                        }

                        InSessionParameters = new WELVOLIA.Common.MultiPromos.InSessionParameters();
                        InSessionParameters.DeltaPlayed = _sql_reader.GetDecimal(0);
                        InSessionParameters.DeltaWon = _sql_reader.GetDecimal(1);
                        // The redeemable part is the in-session redeemable balance plus the
                        // session cash-in; a 100 balance with 20 cash-in gives 120. The two
                        // promotional balances pass through unchanged.
                        InSessionParameters.Balance = new WELVOLIA.Common.MultiPromos.AccountBalance(_sql_reader.GetDecimal(2) + _sql_reader.GetDecimal(5), _sql_reader.GetDecimal(3), _sql_reader.GetDecimal(4));
                        // Column 6 is AC_ACCOUNT_ID. This method returns no terminal id, count or
                        // ticket deltas, so those fields keep their defaults.
                        InSessionParameters.AccountId = _sql_reader.GetInt64(6);
                        InSessionParameters.PlaySessionId = PlaySessionId;

                        return true;
                    }
                }
            }
            catch
            {
            }

            // Also reached after any exception, since the catch above has an empty body; the
            // caller sees only false and the empty parameters.
            return false;
        } // Trx_GetDeltaPlayedWon3GS

        /// <summary>
        /// Possible transfer credits from terminal
        /// </summary>
        /// <param name="TransferMode"></param>
        /// <param name="IsVirtualAccount"></param>
        /// <param name="PlaySessionnId"></param>
        /// <param name="AmountTotalBalance"></param>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        public static Boolean ProcessCashlessManualTransferCred(ref WELVOLIA.Common.StartSessionTransferMode TransferMode,
                                                                Boolean IsVirtualAccount,
                                                                Int64 PlaySessionnId,
                                                                Decimal AmountTotalBalance,
                                                                SqlTransaction SqlTrx)
        {

            // Returns true, and sets TransferMode to Automatic, only when all of these hold:
            // Misc.IsCashlessMode() is true, or Misc.IsMico2Mode() is true for a non-virtual
            // account; no session is open; the threshold is positive; and AmountTotalBalance
            // reaches the threshold. Otherwise TransferMode keeps the value the caller passed in.
            UInt64 _transfer_limit;
            String _transfer_limit_str;

            _transfer_limit_str = ReadGeneralParams("SasHost", "AutomaticCreditsTransferThresholdAmount", SqlTrx);
            // The parameter is parsed as a whole unsigned number. A missing value, text or a
            // decimal such as 10.5 fails TryParse, which leaves the limit at 0 and so rules out
            // automatic transfer.
            UInt64.TryParse(_transfer_limit_str, out _transfer_limit);

            // A session id of 0 is taken to mean no session is open.
            Boolean _no_open_session = PlaySessionnId == 0;
            Decimal _threshold = Convert.ToDecimal(_transfer_limit);

            // Example: threshold 50, no open session, cashless mode and a total balance of 50
            // gives true, because the comparison is inclusive; a balance of 49.99 gives false.
            Boolean _transfer_automatic = (Misc.IsCashlessMode() || (Misc.IsMico2Mode() && !IsVirtualAccount)) && _no_open_session && _transfer_limit > 0 && AmountTotalBalance >= _threshold;

            if (_transfer_automatic)
            {
                TransferMode = WELVOLIA.Common.StartSessionTransferMode.Automatic;
            }

            // The return value mirrors whether TransferMode was changed.
            return _transfer_automatic;
        }

        /// <summary>
        /// Get played/won deltas from the meters of an end session input
        /// </summary>
        /// <param name="Input"></param>
        /// <returns></returns>
        public static WELVOLIA.Common.MultiPromos.InSessionParameters TITO_GetDeltaPlayedWon(WELVOLIA.Common.MultiPromos.EndSessionInput Input)
        {
            // Builds the deltas purely from the end-session meters, with no database access; the
            // whole metered session counts as the delta.
            WELVOLIA.Common.MultiPromos.InSessionParameters _delta;

            _delta = new WELVOLIA.Common.MultiPromos.InSessionParameters();

            _delta.AccountId = Input.AccountId;
            _delta.PlaySessionId = Input.PlaySessionId;

            _delta.DeltaPlayedCount = (Int32)Input.Meters.PlayedCount;
            _delta.DeltaPlayed = Input.Meters.PlayedAmount;
            // Redeemable play combines the redeemable and non-restricted meters, and restricted
            // play is the non-redeemable part. Example: meters of 30 redeemable, 5 non-restricted
            // and 10 restricted give DeltaPlayedRe 35 and DeltaPlayedNr 10.
            _delta.DeltaPlayedRe = Input.Meters.PlayedReedemable + Input.Meters.PlayedNonRestrictedAmount;
            _delta.DeltaPlayedNr = Input.Meters.PlayedRestrictedAmount;
            _delta.DeltaWon = Input.Meters.WonAmount;
            // All winnings count as redeemable, so DeltaWonNr is fixed at 0.
            _delta.DeltaWonRe = Input.Meters.WonAmount;
            _delta.DeltaWonNr = 0;

            // The promotional redeemable slot of the played and won balances is 0 here.
            _delta.Played = new WELVOLIA.Common.MultiPromos.AccountBalance(_delta.DeltaPlayedRe, // Redeemable
                                                                      0, // Promotion Redeemable
                                                                      _delta.DeltaPlayedNr); // Restricted
            _delta.Won = new WELVOLIA.Common.MultiPromos.AccountBalance(_delta.DeltaWonRe, // Redeemable
                                                                   0, // Promotion Redeemable
                                                                   _delta.DeltaWonNr); // Restricted
            // No cash-in or ticket-in amounts are derived from the meters, so the balance-in
            // figures are zero.
            _delta.BalanceIn = WELVOLIA.Common.MultiPromos.InSessionBalanceIn.Zero;

            return _delta;
        }

        #region Points

        /// <summary>
        /// Update customer Points
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="PointsToAdd"></param>
        /// <param name="PointsToAddFinalBalance"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountPoints(Int64 AccountId, Decimal PointsToAdd, out Decimal PointsToAddFinalBalance, SqlTransaction Trx)
        {
            // Changes only points: the credits to add are AccountBalance.Zero, and the balance,
            // session id and cancellable outputs are discarded. The eight-argument overload taking
            // PointsToAdd is the one called, and it refuses negative credits.
            Common.MultiPromos.AccountBalance _nothing;
            Int64 _nothing2;
            Common.MultiPromos.AccountBalance _nothing3;

            return Trx_UpdateAccountBalance(AccountId,
                                              Common.MultiPromos.AccountBalance.Zero,
                                              PointsToAdd,
                                              out _nothing,
                                              out PointsToAddFinalBalance,
                                              out _nothing2,
                                              out _nothing3,
                                              Trx);
        }

        /// <summary>
        /// Update customer Points
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="PointsToAdd"></param>
        /// <param name="AllowNegativePoints"></param>
        /// <param name="PointsToAddFinalBalance"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountPoints(Int64 AccountId, Decimal PointsToAdd, Boolean AllowNegativePoints, out Decimal PointsToAddFinalBalance, SqlTransaction Trx)
        {
            // Forwards AllowNegativePoints to the overload that takes PointsToAdd before
            // AllowNegativePoints. Further down that path, negative credits are refused.
            Common.MultiPromos.AccountBalance _nothing;
            Int64 _nothing2;
            Common.MultiPromos.AccountBalance _nothing3;

            return Trx_UpdateAccountBalance(AccountId,
                                              Common.MultiPromos.AccountBalance.Zero,
                                              PointsToAdd,
                                              AllowNegativePoints,
                                              out _nothing,
                                              out PointsToAddFinalBalance,
                                              out _nothing2,
                                              out _nothing3,
                                              Trx);
        }
        #endregion

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
            , Decimal PointsToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , SqlTransaction Trx)
        {
            // Refuses negative credits; the next overload discards the session id and cancellable
            // balance.
            return Trx_UpdateAccountBalance(AccountId, ToAdd, false, PointsToAdd, out Final, out FinalPoints, Trx);
        }
        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd,
            bool AllowNegativeCredits,
            Decimal PointsToAdd,
            out Common.MultiPromos.AccountBalance Final,
            out Decimal FinalPoints,
            SqlTransaction Trx)
        {
            // Reaches the nine-argument overload that takes AllowNegativeCredits before
            // PointsToAdd, discarding the session id and cancellable balance.
            Common.MultiPromos.AccountBalance _nothing;
            Int64 _nothing2;

            return Trx_UpdateAccountBalance(AccountId, ToAdd, AllowNegativeCredits, PointsToAdd, out Final, out FinalPoints, out _nothing2, out _nothing, Trx);
        }


        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
          , Decimal PointsToAdd
          , Common.FlagBucketId IncludeBucket
          , out Common.MultiPromos.AccountBalance Final
          , out Decimal FinalPoints
          , SqlTransaction Trx)
        {
            // Final starts as null here, unlike the other overloads, which preset
            // AccountBalance.Zero. A caller reading Final after a false return therefore gets
            // null.
            Final = null;
            FinalPoints = 0;

            Common.MultiPromos.AccountInfo _account_info = null;

            // Passes false for negative points and forwards the bucket flag; the overload taking
            // IncludeBucket then adds false for negative credits. Outputs are copied only on
            // success.
            if (Trx_UpdateAccountBalance(AccountId, String.Empty, ToAdd, PointsToAdd, false, IncludeBucket, out _account_info, Trx))
            {
                Final = _account_info.FinalBalance;
                FinalPoints = _account_info.FinalPoints;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
          , out Common.MultiPromos.AccountBalance Final
          , SqlTransaction Trx)
        {
            // Defaults AllowNegativeCredits to false.
            return Trx_UpdateAccountBalance(AccountId, ToAdd, false, out Final, Trx);
        }
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
          , Boolean AllowNegativeCredits
          , out Common.MultiPromos.AccountBalance Final
          , SqlTransaction Trx)
        {
            // Adds no points (0) and discards the points, session id and cancellable outputs.
            Common.MultiPromos.AccountBalance _nothing;
            Decimal _nothing2;
            Int64 _nothing3;

            return Trx_UpdateAccountBalance(AccountId, ToAdd, AllowNegativeCredits, 0, out Final, out _nothing2, out _nothing3, out _nothing, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
          , out Common.MultiPromos.AccountBalance Final
          , out Int64 PlaySessionId
          , SqlTransaction Trx)
        {
            // Adds no points and refuses negative credits; only the balance and the session id
            // reach the caller.
            Decimal _nothing;
            Common.MultiPromos.AccountBalance _nothing2;

            return Trx_UpdateAccountBalance(AccountId, ToAdd, 0, out Final, out _nothing, out PlaySessionId, out _nothing2, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , SqlTransaction Trx)
        {
            // Defaults AllowNegativeCredits to false before the points-free overload.
            return Trx_UpdateAccountBalance(AccountId, ToAdd, false, out Final, out FinalPoints, out PlaySessionId, Trx);
        }

        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , out Decimal FinalFunCredits
            , SqlTransaction Trx)
        {
            // Defaults AllowNegativeCredits to false and keeps the fun-credits output.
            return Trx_UpdateAccountBalance(AccountId, ToAdd, false, out Final, out FinalPoints, out PlaySessionId, out FinalFunCredits, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
            , Boolean AllowNegativeCredits
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , SqlTransaction Trx)
        {
            // Adds no points and drops the cancellable balance.
            Common.MultiPromos.AccountBalance _nothing;

            return Trx_UpdateAccountBalance(AccountId, ToAdd, AllowNegativeCredits, 0, out Final, out FinalPoints, out PlaySessionId, out _nothing, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="AllowNegativeCredits"></param>
        /// <param name="Final"></param>
        /// <param name="FinalPoints"></param>
        /// <param name="PlaySessionId"></param>
        /// <param name="FinalFunCredits"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId, Common.MultiPromos.AccountBalance ToAdd
            , Boolean AllowNegativeCredits
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , out Decimal FinalFunCredits
            , SqlTransaction Trx)
        {
            // Adds no points and drops the cancellable balance. It calls the only overload in this
            // chain that reports FinalFunCredits.
            Common.MultiPromos.AccountBalance _nothing;

            return Trx_UpdateAccountBalance(AccountId, ToAdd, AllowNegativeCredits, 0, out Final, out FinalPoints, out PlaySessionId, out _nothing, out FinalFunCredits, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , Common.MultiPromos.AccountBalance ToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Int64 PlaySessionId
            , out Common.MultiPromos.AccountBalance Cancellable
            , SqlTransaction Trx)
        {
            // Adds no points. The overload taking PointsToAdd then defaults negative credits to
            // false.
            Decimal _nothing;

            return Trx_UpdateAccountBalance(AccountId, ToAdd, 0, out Final, out _nothing, out PlaySessionId, out Cancellable, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , Common.MultiPromos.AccountBalance ToAdd
            , Decimal PointsToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , out Common.MultiPromos.AccountBalance Cancellable
            , SqlTransaction Trx)
        {
            // Refuses negative credits.
            return Trx_UpdateAccountBalance(AccountId, ToAdd, false, PointsToAdd, out Final, out FinalPoints, out PlaySessionId, out Cancellable, Trx);
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , Common.MultiPromos.AccountBalance ToAdd
            , Boolean AllowNegativeCredits
            , Decimal PointsToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , out Common.MultiPromos.AccountBalance Cancellable
            , out Decimal FinalFunCredits
            , SqlTransaction Trx)
        {
            // Outputs are preset to zero values, so a false return still leaves defined, zero
            // results.
            Final = Common.MultiPromos.AccountBalance.Zero;
            FinalPoints = 0;
            PlaySessionId = 0;
            Cancellable = Common.MultiPromos.AccountBalance.Zero;
            FinalFunCredits = 0;

            Common.MultiPromos.AccountInfo _account_info = null;

            // The false argument is AllowNegativePoints and the next one is AllowNegativeCredits;
            // the track data is an empty string.
            if (!Trx_UpdateAccountBalance(AccountId, String.Empty, ToAdd, PointsToAdd, false, AllowNegativeCredits, out _account_info, Trx))
            {
                // On failure, the callee's AccountInfo carries any error text. It is logged only
                // when non-empty, and the outputs keep their zero presets.
                if (!String.IsNullOrEmpty(_account_info.ErrorMessage))
                {
                    Log.Error(_account_info.ErrorMessage);
                }

                return false;
            }

            Final = _account_info.FinalBalance;
            FinalPoints = _account_info.FinalPoints;
            PlaySessionId = _account_info.CurrentPlaySessionId;
            Cancellable = _account_info.CancellableBalance;
            // FinalFunCredits is filled only by this overload.
            FinalFunCredits = _account_info.FinalFunCredits;

            return true;
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , Common.MultiPromos.AccountBalance ToAdd
            , Boolean AllowNegativeCredits
            , Decimal PointsToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , out Common.MultiPromos.AccountBalance Cancellable
            , SqlTransaction Trx)
        {
            // Same as the fun-credits overload above, without FinalFunCredits; outputs are preset
            // to zero.
            Final = Common.MultiPromos.AccountBalance.Zero;
            FinalPoints = 0;
            PlaySessionId = 0;
            Cancellable = Common.MultiPromos.AccountBalance.Zero; ;

            Common.MultiPromos.AccountInfo _account_info = null;

            // Here too negative points are refused and only AllowNegativeCredits is forwarded.
            if (!Trx_UpdateAccountBalance(AccountId, String.Empty, ToAdd, PointsToAdd, false, AllowNegativeCredits, out _account_info, Trx))
            {
                if (!String.IsNullOrEmpty(_account_info.ErrorMessage))
                {
                    Log.Error(_account_info.ErrorMessage);
                }

                return false;
            }

            Final = _account_info.FinalBalance;
            FinalPoints = _account_info.FinalPoints;
            PlaySessionId = _account_info.CurrentPlaySessionId;
            Cancellable = _account_info.CancellableBalance;

            return true;
        }

        /// <summary>
        /// Update customer balance
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ToAdd"></param>
        /// <param name="AllowNegativeCredits"></param>
        /// <param name="PointsToAdd"></param>
        /// <param name="Final"></param>
        /// <param name="FinalPoints"></param>
        /// <param name="Trx"></param>
        /// <param name="Error"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , Common.MultiPromos.AccountBalance ToAdd
            , Boolean AllowNegativeCredits
            , Decimal PointsToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , SqlTransaction Trx
            , out String Error)
        {
            // Error is preset to empty; the overload called below assigns it again.
            Error = "";
            Common.MultiPromos.AccountBalance _nothing;
            Int64 _nothing2;
            return Trx_UpdateAccountBalance(AccountId, ToAdd, AllowNegativeCredits, PointsToAdd, out Final, out FinalPoints, out _nothing2, out _nothing, Trx, out Error);
        }

        /// <summary>
        /// Same as the nine-argument overload above, except that the failure text is returned in
        /// Error instead of being logged.
        /// </summary>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , Common.MultiPromos.AccountBalance ToAdd
            , Boolean AllowNegativeCredits
            , Decimal PointsToAdd
            , out Common.MultiPromos.AccountBalance Final
            , out Decimal FinalPoints
            , out Int64 PlaySessionId
            , out Common.MultiPromos.AccountBalance Cancellable
            , SqlTransaction Trx
            , out String Error)
        {
            Final = Common.MultiPromos.AccountBalance.Zero;
            FinalPoints = 0;
            PlaySessionId = 0;
            Cancellable = Common.MultiPromos.AccountBalance.Zero; ;
            Error = "";

            Common.MultiPromos.AccountInfo _account_info = null;

            if (!Trx_UpdateAccountBalance(AccountId, String.Empty, ToAdd, PointsToAdd, false, AllowNegativeCredits, out _account_info, Trx))
            {
                // Error stays empty when the callee supplies no message.
                if (!String.IsNullOrEmpty(_account_info.ErrorMessage))
                {
                    Error = _account_info.ErrorMessage;
                }

                return false;
            }

            Final = _account_info.FinalBalance;
            FinalPoints = _account_info.FinalPoints;
            PlaySessionId = _account_info.CurrentPlaySessionId;
            Cancellable = _account_info.CancellableBalance;

            return true;
        }

        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
          , Common.MultiPromos.AccountBalance ToAdd
          , out Common.MultiPromos.AccountBalance Final
          , SqlTransaction Trx
          , out String Error)
        {
            // Defaults AllowNegativeCredits to false and keeps the Error output.
            return Trx_UpdateAccountBalance(AccountId, ToAdd, false, out Final, Trx, out Error);
        }

        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
          , Common.MultiPromos.AccountBalance ToAdd
          , Boolean AllowNegativeCredits
          , out Common.MultiPromos.AccountBalance Final
          , SqlTransaction Trx
          , out String Error)
        {
            Common.MultiPromos.AccountBalance _nothing;
            Decimal _nothing2;
            Int64 _nothing3;

            // Adds no points and forwards to the Error-returning overload, discarding the points,
            // session id and cancellable outputs.
            return Trx_UpdateAccountBalance(AccountId,
                                            ToAdd,
                                            AllowNegativeCredits,
                                            0,
                                            out Final,
                                            out _nothing2,
                                            out _nothing3,
                                            out _nothing,
                                            Trx,
                                            out Error);
        }

        /// <summary>
        /// Lets the caller allow negative points. Negative credits are refused, because the
        /// AccountInfo overload it calls passes false for them.
        /// </summary>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
          , Common.MultiPromos.AccountBalance ToAdd
          , Decimal PointsToAdd
          , Boolean AllowNegativePoints
          , out Common.MultiPromos.AccountBalance Final
          , out Decimal FinalPoints
          , out Int64 PlaySessionId
          , out Common.MultiPromos.AccountBalance Cancellable
          , SqlTransaction Trx)
        {
            Final = Common.MultiPromos.AccountBalance.Zero;
            FinalPoints = 0;
            PlaySessionId = 0;
            Cancellable = Common.MultiPromos.AccountBalance.Zero;

            Common.MultiPromos.AccountInfo _account_info = null;

            if (!Trx_UpdateAccountBalance(AccountId, String.Empty, ToAdd
                , PointsToAdd, AllowNegativePoints, out _account_info, Trx))
            {
                // This failure returns false with zero outputs; no error text is logged or
                // returned.
                return false;
            }

            Final = _account_info.FinalBalance;
            FinalPoints = _account_info.FinalPoints;
            PlaySessionId = _account_info.CurrentPlaySessionId;
            Cancellable = _account_info.CancellableBalance;

            return true;
        }

        /// <summary>
        /// Obtain balance updated
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ExternalTrackData"></param>
        /// <param name="ToAdd"></param>
        /// <param name="PointsToAdd"></param>
        /// <param name="AllowNegativePoints"></param>
        /// <param name="AccountInfo"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , String ExternalTrackData
            , Common.MultiPromos.AccountBalance ToAdd
            , Decimal PointsToAdd
            , Boolean AllowNegativePoints
            , out Common.MultiPromos.AccountInfo AccountInfo
            , SqlTransaction Trx)
        {
            // Defaults AllowNegativeCredits to false.
            return Trx_UpdateAccountBalance(AccountId, ExternalTrackData, ToAdd, PointsToAdd,
                AllowNegativePoints, false, out AccountInfo, Trx);
        }

        /// <summary>
        /// Obtain balance updated
        /// </summary>
        /// <param name="AccountId"></param>
        /// <param name="ExternalTrackData"></param>
        /// <param name="ToAdd"></param>
        /// <param name="PointsToAdd"></param>
        /// <param name="AllowNegativePoints"></param>
        /// <param name="AllowNegativeCredits"></param>
        /// <param name="AccountInfo"></param>
        /// <param name="Trx"></param>
        /// <returns></returns>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , String ExternalTrackData
            , Common.MultiPromos.AccountBalance ToAdd
            , Decimal PointsToAdd
            , Boolean AllowNegativePoints
            , Boolean AllowNegativeCredits
            , out Common.MultiPromos.AccountInfo AccountInfo
            , SqlTransaction Trx)
        {
            // Passes the zero value of FlagBucketId as the bucket flag.
            return Trx_UpdateAccountBalance(AccountId, ExternalTrackData, ToAdd, PointsToAdd, AllowNegativePoints, AllowNegativeCredits, (Common.FlagBucketId)0, out AccountInfo, Trx);
        }

        /// <summary>
        /// Lets the caller choose the bucket flag, but always refuses negative credits.
        /// </summary>
        public static Boolean Trx_UpdateAccountBalance(Int64 AccountId
            , String ExternalTrackData
            , Common.MultiPromos.AccountBalance ToAdd
            , Decimal PointsToAdd
            , Boolean AllowNegativePoints
            , Common.FlagBucketId IncludeBucket
            , out Common.MultiPromos.AccountInfo AccountInfo
            , SqlTransaction Trx)
        {
            return Trx_UpdateAccountBalance(AccountId, ExternalTrackData, ToAdd, PointsToAdd, AllowNegativePoints, false, IncludeBucket, out AccountInfo, Trx);
        }
    }
}
