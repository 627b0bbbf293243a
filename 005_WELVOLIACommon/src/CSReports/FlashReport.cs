/*
 * Builds a one-day summary of cash and gaming figures as a DataTable of labelled rows.
 * GetFlashReport reads cashier session statistics and runs several aggregate queries inside one
 * transaction, storing their results in static fields. FlashReportValues then copies those
 * statistics and fields into lettered amounts, and its totals are computed properties. A fixed
 * sequence of Add* methods turns the amounts into rows through AddRow; each row carries a label, a
 * formula text, an identifier and an amount. Every step reads the shared static fields, so those
 * fields must be filled before FlashReportValues is built and before any rows are added.
 */
namespace WELVOLIA.Common.CSReports
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data;
    using System.Data.Common;
    using System.Text;
    using WELVOLIA.Common;
    using WELVOLIA.Common.TITA;
    using WELVOLIA.Common.Reports;

    /// <summary>
    /// Each call to GetFlashReport creates a new result table and overwrites every static field, so
    /// a table returned by an earlier call is not changed by a later call.
    /// </summary>
    public static class FlashReport
    {
        #region Enums

        /// <summary>
        /// Highlight for a report row. AddRow stores it in the Int32 COLOR column, so a reader of
        /// the table sees these numeric values.
        /// </summary>
        public enum RowColor
        {
            /// <summary>
            /// Default for every row that does not set Row_Color, including the provider header row
            /// and the provider detail rows.
            /// </summary>
            NONE = 0,
            /// <summary>
            /// Marks the subtotal rows A, B, G, J, K, L and Q.
            /// </summary>
            YELLOW = 1,
            /// <summary>
            /// Marks only the final difference row P.
            /// </summary>
            ORANGE = 2
        }
        #endregion

        #region Internal Classes
        /// <summary>
        /// Summary input values
        /// </summary>
        public class InputValues
        {
            /// <summary>
            /// Column captions for the provider block. Only the single header row built in
            /// AddProviders sets this field; every other row leaves it null.
            /// </summary>
            public List<String> Header;
            public RowColor Row_Color;
            public String Element;
            public String Detail;
            /// <summary>
            /// The nullable provider figures are copied into the row only when they hold a value.
            /// Rows outside the provider block therefore leave those cells as DBNull rather than 0.
            /// </summary>
            public int? TerminalsConnected;
            public int? TerminalsPlayed;
            public decimal? Cash_In;
            public decimal? Cash_Out;
            public decimal? Hold;
            /// <summary>
            /// Short code such as A1 or K that matches the letters used in the formula texts of the
            /// total rows. Provider detail rows and the header row leave it null.
            /// </summary>
            public String Identifier;
            /// <summary>
            /// Not nullable, so every row gets an amount, and the header row gets 0.
            /// </summary>
            public Decimal Amount;

            public InputValues()
            {
            }
        }

        // PURPOSE : Store data from GUI screen and from tables necessary for database request
        //
        //  NOTES :
        //
        public class FlashReportValues
        {
            /// <summary>
            /// Session statistics passed to the constructor. AssignValues reads every session-based
            /// amount from this value.
            /// </summary>
            private Cashier.TYPE_CASHIER_SESSION_STATS m_cashier_session_stats;

            #region Names and Identifiers

            /// <summary>
            /// Labels for the rows. TaxName comes from a general parameter that falls back to a
            /// resource string; the other names come from the session statistics.
            /// </summary>
            public String TaxName;
            public String CompanyAName;
            public String CompanyBName;
            public String Tax1Name;
            public String Tax2Name;
            public String Tax3Name;

            #endregion

            //INPUTS
            public decimal A1;              // Tax
            public decimal A2;              // Company A
            public decimal A3;              // Company B
            public decimal A4;              // Card payments
            public decimal A5;              // Others
            /// <summary>
            /// A6 is not part of A0. It is only subtracted in H, which takes card and check takings
            /// out of the cash movement.
            /// </summary>
            public decimal A6;              // Bank card and check

            /// <summary>
            /// Worked example used by the properties below: with A1 = 10, A2 = 500, A3 = 300, A4 =
            /// 20 and A5 = 5, A0 is 835.
            /// </summary>
            public decimal A0
            {
                get
                {
                    return A1 + A2 + A3 + A4 + A5;
                }
            }

            /// <summary>
            /// Removes A1, A4 and A5 again, so A always equals A2 + A3. With the numbers above, A
            /// is 800.
            /// </summary>
            public decimal A
            {
                get
                {
                    return A0 - (A1 + A5 + A4);
                }
            }

            //OUTPUTS
            public decimal B1;              // Company A
            public decimal B2;              // Prizes
            public decimal B3;              // Tax returning
            public decimal B4;              // Rounding decimal
            public decimal B5;              // Company B
            public decimal B6;              // Tax 1
            public decimal B7;              // Tax 2
            public decimal B8;              // Tax 3

            /// <summary>
            /// Used only by B. Its three parts are also shown as separate rows B6 to B8.
            /// </summary>
            private decimal SumOfTaxes
            {
                get
                {
                    return B6 + B7 + B8;
                }
            }

            /// <summary>
            /// The taxes B6 to B8 are not included here. With B1 = 200, B2 = 100, B3 = 0, B4 = 1
            /// and B5 = 50, B0 is 351.
            /// </summary>
            public decimal B0
            {
                get
                {
                    return B1 + B2 + B3 + B4 + B5;
                }
            }

            /// <summary>
            /// Subtracts the three prize taxes from B0. If the taxes total 30, B is 351 - 30 = 321.
            /// </summary>
            public decimal B
            {
                get
                {
                    return B0 - SumOfTaxes;
                }
            }

            //HANDPAYS
            public decimal C;               // Hamdpays

            //LIABILITIES
            public decimal D;               // Passive
            /// <summary>
            /// G1 and G2 are filled from the from and to liability snapshots of the session
            /// statistics. G3 comes from GetLiabilitiesGamingTables.
            /// </summary>
            public decimal G1;              // Liabilities from
            public decimal G2;              // Liabilities to
            public decimal G3;              // Liabilities gaming tables

            /// <summary>
            /// Change in liabilities between the two snapshots, plus the gaming table figure. With
            /// G1 = 1000, G2 = 1200 and G3 = 50, G is 250.
            /// </summary>
            public decimal G
            {
                get
                {
                    return G2 - G1 + G3;
                }
            }

            //TOTAL CASH
            public decimal H1;              // Cash desk deposit
            public decimal H2;              // Cash desk withdrawal
            public decimal H3;              // Bank Transfers

            /// <summary>
            /// Computed on each read, so it includes the H1 value that GetFlashReport assigns after
            /// the constructor. With A0 = 835, A6 = 40, B = 321, H1 = 100, H2 = 60 and H3 = 0, H is
            /// 835 - 40 - 321 + 40 = 514.
            /// </summary>
            public decimal H
            {
                get
                {
                    return A0 - A6 - B + (H1 - H2 + H3);
                }
            }

            public decimal I
            {
                get
                {
                    return A - B - D;
                }
            }

            /// <summary>
            /// Uses B0, so the taxes are still counted as payments here, unlike in I. With A = 800
            /// and B0 = 351, J is 449.
            /// </summary>
            public decimal J
            {
                get
                {
                    return A - B0;
                }
            }

            //PROVIDERS
            public decimal K;               // Gambling
            /// <summary>
            /// A plain field, not a computed property. AssignValues stores L1 + L2 + L3 - L4 + L5 +
            /// L6 once, and AddProviders then adds K - chipsSales to it. Later changes to L1 to L6
            /// therefore do not update L.
            /// </summary>
            public decimal L;               // Site
            public decimal L1;              // Prizes claimed C/S + Prize
            public decimal L2;              // Cash Draw terminals
            public decimal L3;              // Cash Draw tables
            public decimal L4;              // Cash reconversion
            public decimal L5;              // Decimals
            public decimal L6;              // Chips rounding
            /// <summary>
            /// Subtracted from the provider net win K when AddProviders adds to L.
            /// </summary>
            public decimal chipsSales;

            //PROMOTIONS
            public decimal M1;              // NR
            /// <summary>
            /// M1 to M3 are the non-redeemable promotion parts, and N is the redeemable promotion
            /// total. AssignValues removes the automatic cash desk draw promotions from M1 and N.
            /// </summary>
            public decimal M2;              // Expired
            public decimal M3;              // Cancelled
            public decimal N;               // RE

            /// <summary>
            /// With M1 = 100, M2 = 10 and M3 = 5, M is 85.
            /// </summary>
            public decimal M
            {
                get
                {
                    return M1 - (M2 + M3);
                }
            }

            /// <summary>
            /// Reads K and L, which AddProviders completes, so this total includes the provider net
            /// win only after AddProviders has run. With K = 300, G = 250, D = 9, L = 120, Q = 85
            /// and B4 = 1, O is 559 - 206 = 353.
            /// </summary>
            public decimal O
            {
                get
                {
                    return K + G + D - (L + Q + B4);
                }
            }

            /// <summary>
            /// Difference between the cash-based profit J and the gaming-based profit O; it is 0
            /// when the two agree. With J = 449 and O = 353, P is 96.
            /// </summary>
            public decimal P
            {
                get
                {
                    return J - O;
                }
            }

            /// <summary>
            /// With M = 85 and N = 70, Q is 155.
            /// </summary>
            public decimal Q
            {
                get
                {
                    return M + N;
                }
            }

            /// <summary>
            /// Calls AssignValues immediately. m_system_promotion, m_liabilities_gaming_table,
            /// m_site_payment, m_terminal_draw, m_gaming_tables_draw and m_cash_change must
            /// therefore already hold the results for the current day.
            /// </summary>
            public FlashReportValues(Cashier.TYPE_CASHIER_SESSION_STATS _cashier_session_stats)
            {
                m_cashier_session_stats = _cashier_session_stats;
                AssignValues();
            }

            /// <summary>
            /// Casts each session statistic to decimal and copies it into the lettered fields,
            /// mixing in the static query results of the outer class. H1, K and L6 are not assigned
            /// here and keep their defaults.
            /// </summary>
            private void AssignValues()
            {
                //GENERAL PARAMS
                TaxName = GeneralParam.GetString("Cashier", "CashInTax.Name", Resource.String("STR_MOVEMENT_TYPE_CASH_IN_TAX"));
                // These names label the A2, A3, B1 and B5 rows. The B name is shown only when
                // split B is enabled.
                CompanyAName = m_cashier_session_stats.split_a_name;
                CompanyBName = m_cashier_session_stats.split_b_name;
                Tax1Name = m_cashier_session_stats.prize_taxes_1_name;
                Tax2Name = m_cashier_session_stats.prize_taxes_2_name;
                Tax3Name = m_cashier_session_stats.prize_taxes_3_name;

                //INPUTS
                A1 = (decimal)m_cashier_session_stats.cash_in_tax_split1 + (decimal)m_cashier_session_stats.cash_in_tax_split2;
                A2 = (decimal)m_cashier_session_stats.a_total_in;
                A3 = (decimal)m_cashier_session_stats.b_total_in;
                // Card usage from both companies, minus card refunds.
                A4 = (decimal)m_cashier_session_stats.cards_usage + (decimal)m_cashier_session_stats.cards_usage_b - (decimal)m_cashier_session_stats.refund_cards_usage;
                // Service charges plus commissions. Like A1 and A4, this amount is removed again
                // when A is computed.
                A5 = (decimal)m_cashier_session_stats.service_charge + (decimal)m_cashier_session_stats.total_commission;
                A6 = (decimal)m_cashier_session_stats.bank_card_amount_only_a + (decimal)m_cashier_session_stats.bank_card_amount_only_b + (decimal)m_cashier_session_stats.check_amount_only_a + (decimal)m_cashier_session_stats.check_amount_only_b;

                //OUTPUTS
                B1 = (decimal)m_cashier_session_stats.a_total_dev;
                B2 = (decimal)m_cashier_session_stats.prize_gross;
                B3 = (decimal)m_cashier_session_stats.tax_returning_on_prize_coupon;
                B4 = (decimal)m_cashier_session_stats.decimal_rounding;
                B5 = (decimal)m_cashier_session_stats.b_total_dev;
                B6 = (decimal)m_cashier_session_stats.total_tax1;
                B7 = (decimal)m_cashier_session_stats.total_tax2;
                B8 = (decimal)m_cashier_session_stats.total_tax3;

                //HANDPAYS
                C = (decimal)m_cashier_session_stats.handpay_payment;

                //LIABILITIES
                D = (decimal)m_cashier_session_stats.redeemable_dev_expired + (decimal)m_cashier_session_stats.redeemable_prize_expired;
                // Each liability snapshot is the sum of its promotional redeemable, promotional
                // non-redeemable and redeemable balances. G1 uses the from snapshot and G2 uses
                // the to snapshot.
                G1 = (decimal)m_cashier_session_stats.liabilities_from.promo_re_balance + (decimal)m_cashier_session_stats.liabilities_from.promo_nr_balance + (decimal)m_cashier_session_stats.liabilities_from.re_balance;
                G2 = (decimal)m_cashier_session_stats.liabilities_to.promo_re_balance + (decimal)m_cashier_session_stats.liabilities_to.promo_nr_balance + (decimal)m_cashier_session_stats.liabilities_to.re_balance;
                G3 = m_liabilities_gaming_table;

                //TOTAL CASH
                H2 = (decimal)m_cashier_session_stats.withdraws;
                H3 = (decimal)m_cashier_session_stats.payment_orders;

                //PROVIDERS
                L1 = (decimal)m_cashier_session_stats.tax_returning_on_prize_coupon + (decimal)m_cashier_session_stats.points_as_cashin_prize + m_site_payment;
                // Draw prizes from terminal draws (L2) and from cash desk and gaming table draws
                // (L3), both computed by GetDrawByTerminalType.
                L2 = m_terminal_draw;
                L3 = m_gaming_tables_draw;
                L4 = m_cash_change;
                L5 = (decimal)m_cashier_session_stats.decimal_rounding;
                chipsSales = m_cashier_session_stats.chips_sale_total_temp;
                // Nothing earlier in the constructor assigns L6, so it is still 0 here and the
                // chips rounding adds nothing to this sum.
                L = L1 + L2 + L3 - L4 + L5 + L6;

                // PROMOTIONS
                decimal _system_promotions_re = 0;
                decimal _system_promotions_nr = 0;
                foreach (DataRow _dr in m_system_promotion.Rows)
                {
                    // Column 0 is RE and column 1 is NR, matching SQL_COLUMN_RE and SQL_COLUMN_NR.
                    _system_promotions_re += (decimal)_dr[0];
                    _system_promotions_nr += (decimal)_dr[1];
                }

                // Takes the automatic draw promotions out of the non-redeemable total so they are
                // not counted in M. With promo_nr 200 and a system NR of 50, M1 is 150.
                M1 = (decimal)m_cashier_session_stats.promo_nr - _system_promotions_nr;
                M2 = (decimal)m_cashier_session_stats.not_redeemable_expired;
                M3 = (decimal)m_cashier_session_stats.cancel_promo_nr;
                // Redeemable promotions net of cancellations and of the system RE. For example,
                // 120 - 20 - 30 = 70.
                N = (decimal)m_cashier_session_stats.promo_re - (decimal)m_cashier_session_stats.cancel_promo_re - _system_promotions_re;
            }
        }

        #endregion

        #region Members

        /// <summary>
        /// The table being built. CreateColumnsDataTable replaces it at the start of each report,
        /// and AddRow appends to it.
        /// </summary>
        static DataTable m_dt_flash_report;
        /// <summary>
        /// Per-provider rows from GetProviderInfo, read by AddProviders.
        /// </summary>
        static DataTable m_provider_info;
        /// <summary>
        /// A single row of RE and NR totals from GetSystemPromotions, read by AssignValues.
        /// </summary>
        static DataTable m_system_promotion;

        /// <summary>
        /// GetFlashReport fills these scalars and AssignValues reads them. Each is 0 when its query
        /// fails or finds nothing.
        /// </summary>
        static decimal m_site_payment;
        static decimal m_liabilities_gaming_table;
        static decimal m_terminal_draw;
        static decimal m_gaming_tables_draw;
        static decimal m_cash_change;

        /// <summary>
        /// The lettered amounts for the current report. Every Add* method reads it, and
        /// AddProviders also writes K and L.
        /// </summary>
        static FlashReportValues m_flash_report;

        #endregion

        #region Constants
        /// <summary>
        /// Column names of the returned table. They are public so a caller can address the same
        /// cells by name.
        /// </summary>
        public const string COLUMN_HEADER = "CABECERA";
        public const string COLUMN_COLOR = "COLOR";
        public const string COLUMN_ELEMENT = "ELEMENTOS";
        public const string COLUMN_DETAIL = "DETALLE";
        public const string COLUMN_TERMINALS_CONNECTED = "TERMINALS_CONNECTED";
        public const string COLUMN_TERMINALS_PLAYED = "TERMINALS_PLAYED";
        public const string COLUMN_CASH_IN = "CASH_IN";
        public const string COLUMN_CASH_OUT = "CASH_OUT";
        public const string COLUMN_HOLD = "HOLD";
        public const string COLUMN_IDENTIFIER = "ID";
        public const string COLUMN_AMOUNT = "AMOUNT";

        /// <summary>
        /// Positional indexes into query results, not names. PROVIDER to NETWIN index the
        /// GetProviderInfo columns, and RE and NR index the GetSystemPromotions columns, which is
        /// why some values repeat. They must follow the SELECT order.
        /// </summary>
        public const Int32 SQL_COLUMN_PROVIDER = 0;
        public const Int32 SQL_COLUMN_RE = 0;
        public const Int32 SQL_COLUMN_NR = 1;
        public const Int32 SQL_COLUMN_TERMINALS_CONNECTED = 1;
        public const Int32 SQL_COLUMN_TERMINALS_PLAYED = 2;
        public const Int32 SQL_COLUMN_CASH_IN = 3;
        public const Int32 SQL_COLUMN_CASH_OUT = 4;
        public const Int32 SQL_COLUMN_HOLD = 5;
        public const Int32 SQL_COLUMN_NETWIN = 6;
        #endregion

        #region Public Methods

        /// <summary>
        /// DateFrom is the tick count of the start of the day, and every query covers the half-open
        /// range from DateFrom to one day later. The steps run in a fixed order because later steps
        /// read static fields set by earlier ones.
        /// </summary>
        public static DataTable GetFlashReport(Int64 DateFrom)
        {
            DateTime _dt_from;
            // new DateTime(long) reads the value as ticks, so callers pass a DateTime.Ticks value.
            _dt_from = new DateTime(DateFrom);

            Decimal _h1;
            _h1 = 0;
            Cashier.TYPE_CASHIER_SESSION_STATS _cashier_session_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();

            // Created before any query runs, so AddRow always has a table with the expected
            // columns even when reads fail.
            m_dt_flash_report = CreateColumnsDataTable();
            // All reads share the transaction of _db_trx. Each local helper logs its own exception
            // and falls back to an empty table or 0, so one failed query leaves that figure empty
            // or 0 and the remaining queries still run.
            using (DB_TRX _db_trx = new DB_TRX())
            {
                // When gaming days are enabled, sessions are selected by their gaming day rather
                // than by movement date. The SELECT text built below is passed to
                // ReadCashierSessionData as the session filter.
                if (Misc.IsGamingDayEnabled())
                {
                    String _cs_id = String.Empty;

                    _cs_id = "";
                    _cs_id += "SELECT   CS_SESSION_ID    ";
                    _cs_id += "  FROM   CASHIER_SESSIONS ";
                    // The bounds are written in ISO form with a literal T and cover one gaming
                    // day: greater than or equal to the start, and less than the start plus one
                    // day.
                    _cs_id += " WHERE   CS_GAMING_DAY >= '" + _dt_from.ToString("yyyy-MM-dd'T'HH:mm:ss") + "' ";
                    _cs_id += "   AND   CS_GAMING_DAY <  '" + _dt_from.AddDays(1).ToString("yyyy-MM-dd'T'HH:mm:ss") + "' ";
                    
                    Cashier.ReadCashierSessionData(_db_trx.SqlTransaction, CashierMovementsFilter.GAMING_DAY_RANGE, _cs_id, _dt_from, _dt_from.AddDays(1), ref _cashier_session_stats);
                }
                else
                {
                    // Without gaming days, the statistics cover the same one-day range by date.
                    Cashier.ReadCashierSessionData(_db_trx.SqlTransaction, _dt_from, _dt_from.AddDays(1), ref _cashier_session_stats);
                }

                //PROVIDERS INFORMATION
                m_provider_info = GetProviderInfo(_dt_from, _db_trx.SqlTransaction);

                //PROMOTIONS 
                m_system_promotion = GetSystemPromotions(_dt_from, _db_trx.SqlTransaction);

                //LIABILITIES GAMING TABLE
                m_liabilities_gaming_table = GetLiabilitiesGamingTables(_dt_from, _db_trx.SqlTransaction);

                //SITE PAYMENTS
                m_site_payment = GetSitePayments(_dt_from, _db_trx.SqlTransaction);

                //PRIZES CLAIMED BY CASH DESK DRAW TYPE
                m_terminal_draw = GetDrawByTerminalType(_dt_from, false, _db_trx.SqlTransaction);
                // Called twice. false selects terminal draw terminals and feeds L2; true selects
                // cash desk and gaming table draw terminals and feeds L3.
                m_gaming_tables_draw = GetDrawByTerminalType(_dt_from, true, _db_trx.SqlTransaction);

                //CHIPS RECONVERSION
                m_cash_change = GetCashChange(_dt_from, _db_trx.SqlTransaction);

                //CASH DESK DEPOSIT EXPECTED
                Cage.GetTotalDepositExpected(out _h1, _dt_from, _db_trx.SqlTransaction);
            }

            // Built after the transaction block from values already in memory. The constructor
            // needs every static field assigned above.
            m_flash_report = new FlashReportValues(_cashier_session_stats);
            // AssignValues does not set H1, so it is assigned here. H reads it each time it is
            // accessed.
            m_flash_report.H1 = _h1;

            // Rows appear in this call order. AddProviders must run before AddFinalBalance because
            // it sets K and adds to L, and O reads both.
            AddSales();
            AddPayments();
            AddTotalCash();
            AddHandpaysAndPassive();
            AddProviders();
            AddPromotions();
            AddFinalBalance();

            return m_dt_flash_report;
        }

        /// <summary>
        /// Build Sales rows
        /// </summary>
        private static void AddSales()
        {
            // Builds the input rows A1 to A5, their total A0, the separate A6, and the yellow
            // subtotal A.
            InputValues _input_values;

            _input_values = new InputValues();
            // Default label. It is replaced by the configured tax name when cash-in tax is
            // enabled, or when a tax name exists and A1 is not negative.
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_TAX_NAME");
            if (GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled") || (!String.IsNullOrEmpty(m_flash_report.TaxName) && m_flash_report.A1 >= 0))
            {
                _input_values.Detail = m_flash_report.TaxName;
            }
            _input_values.Identifier = "A1";
            _input_values.Amount = m_flash_report.A1;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = m_flash_report.CompanyAName;
            _input_values.Identifier = "A2";
            _input_values.Amount = m_flash_report.A2;
            AddRow(_input_values);

            _input_values = new InputValues();
            // The generic company B label is used unless split B is enabled; in that case the name
            // from the session statistics is shown.
            _input_values.Detail = Resource.String("STR_COMPANY_B_CONCEPT_CONFIG");
            if (GeneralParam.GetBoolean("Cashier", "Split.B.Enabled"))
            {
                _input_values.Detail = m_flash_report.CompanyBName;
            }
            _input_values.Identifier = "A3";
            _input_values.Amount = m_flash_report.A3;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Misc.GetCardPlayerConceptName();
            _input_values.Identifier = "A4";
            _input_values.Amount = m_flash_report.A4;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_UC_BANK_OTHER");
            _input_values.Identifier = "A5";
            _input_values.Amount = m_flash_report.A5;
            AddRow(_input_values);

            _input_values = new InputValues();
            // Total rows put their label in Element and their formula text in Detail. The text
            // must be kept in step with the matching property in FlashReportValues.
            _input_values.Element = Resource.String("STR_FLASH_REPORT_TOTAL_INPUTS");
            _input_values.Detail = "A0 = A1 + A2 + A3 + A4 + A5";
            _input_values.Identifier = "A0";
            _input_values.Amount = m_flash_report.A0;
            AddRow(_input_values);

            _input_values = new InputValues();
            // Listed after A0 because A6 is not part of it.
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_CARD_CHECK_CARD");
            _input_values.Identifier = "A6";
            _input_values.Amount = m_flash_report.A6;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = Resource.String("STR_FLASH_REPORT_TOTAL_NET_SALES");
            _input_values.Detail = "A = A0 - (A1 + A4 + A5)";
            _input_values.Identifier = "A";
            _input_values.Amount = m_flash_report.A;
            AddRow(_input_values);
        }

        /// <summary>
        /// Build Payments rows
        /// </summary>
        private static void AddPayments()
        {
            // Builds the output rows B1 to B8 in the same way as AddSales, followed by the totals
            // B0 and B.
            InputValues _input_values;

            _input_values = new InputValues();
            _input_values.Detail = m_flash_report.CompanyAName;
            _input_values.Identifier = "B1";
            _input_values.Amount = m_flash_report.B1;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_UC_BANK_PRIZES");
            _input_values.Identifier = "B2";
            _input_values.Amount = m_flash_report.B2;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_TAX_RETURNING_ON_PRIZE_COUPON");
            _input_values.Identifier = "B3";
            _input_values.Amount = m_flash_report.B3;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_DECIMAL_ROUNDING");
            _input_values.Identifier = "B4";
            _input_values.Amount = m_flash_report.B4;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_COMPANY_B_CONCEPT_CONFIG");
            if (GeneralParam.GetBoolean("Cashier", "Split.B.Enabled"))
            {
                _input_values.Detail = m_flash_report.CompanyBName;
            }
            _input_values.Identifier = "B5";
            _input_values.Amount = m_flash_report.B5;
            AddRow(_input_values);

            _input_values = new InputValues();
            // The three tax rows are labelled with the prize tax names from the session
            // statistics.
            _input_values.Detail = m_flash_report.Tax1Name;
            _input_values.Identifier = "B6";
            _input_values.Amount = m_flash_report.B6;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = m_flash_report.Tax2Name;
            _input_values.Identifier = "B7";
            _input_values.Amount = m_flash_report.B7;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = m_flash_report.Tax3Name;
            _input_values.Identifier = "B8";
            _input_values.Amount = m_flash_report.B8;
            AddRow(_input_values);

            _input_values = new InputValues();
            // B0 leaves out the taxes. They enter only through B, as the next row shows.
            _input_values.Element = Resource.String("STR_FLASH_REPORT_TOTAL_OUTPUTS");
            _input_values.Detail = "B0 = B1 + B2 + B3 + B4 + B5";
            _input_values.Identifier = "B0";
            _input_values.Amount = m_flash_report.B0;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = Resource.String("STR_FLASH_REPORT_TOTAL_NET_PAYMENTS");
            _input_values.Detail = "B = B0 - (B6 + B7 + B8)";
            _input_values.Identifier = "B";
            _input_values.Amount = m_flash_report.B;
            AddRow(_input_values);
        }

        /// <summary>
        /// Build Handpays and Passive rows
        /// </summary>
        private static void AddHandpaysAndPassive()
        {
            // Builds the handpay row C, the expired amounts D, and the liability rows G1 to G3
            // with their change G.
            InputValues _input_values;

            _input_values = new InputValues();
            // C is shown for information only; none of the totals in FlashReportValues use it.
            _input_values.Detail = Resource.String("STR_UC_BANK_HANDPAYS");
            _input_values.Identifier = "C";
            _input_values.Amount = m_flash_report.C;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_021");
            _input_values.Identifier = "D";
            _input_values.Amount = m_flash_report.D;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_LIABILITIES_INITIAL");
            _input_values.Identifier = "G1";
            _input_values.Amount = m_flash_report.G1;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_LIABILITIES_FINAL");
            _input_values.Identifier = "G2";
            _input_values.Amount = m_flash_report.G2;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_LIABILITIES_GAMING_TABLES");
            _input_values.Identifier = "G3";
            _input_values.Amount = m_flash_report.G3;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = Resource.String("STR_FLASH_REPORT_LIABILITIES_CHANGE");
            // The formula text matches the G property, so the displayed change is G2 - G1 + G3.
            _input_values.Detail = "G = G2 - G1 + G3";
            _input_values.Identifier = "G";
            _input_values.Amount = m_flash_report.G;
            AddRow(_input_values);
        }

        /// <summary>
        /// Build Total Cash rows
        /// </summary>
        private static void AddTotalCash()
        {
            InputValues _input_values;

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_CASH_DESK_DEPOSIT_EXPECTED");
            _input_values.Identifier = "H1";
            _input_values.Amount = m_flash_report.H1;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_CASH_DESK_WITHDRAWAL_EXPECTED");
            _input_values.Identifier = "H2";
            _input_values.Amount = m_flash_report.H2;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_UC_BANK_CHECK_PAYMENTS");
            _input_values.Identifier = "H3";
            _input_values.Amount = m_flash_report.H3;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Element = Resource.String("STR_FLASH_REPORT_CASH_MOVEMENT");
            // H reads H1, which GetFlashReport assigned after building FlashReportValues.
            _input_values.Detail = "H = A0 - A6 - B + (H1 - H2 + H3)";
            _input_values.Identifier = "H";
            _input_values.Amount = m_flash_report.H;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Element = Resource.String("STR_FLASH_REPORT_CASH_PROFIT");
            _input_values.Detail = "I = A - B - D";
            _input_values.Identifier = "I";
            _input_values.Amount = m_flash_report.I;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = Resource.String("STR_FLASH_REPORT_CASH_NET_PROFIT");
            // J is the yellow cash profit that the final difference P compares against O.
            _input_values.Detail = "J = A - B0";
            _input_values.Identifier = "J";
            _input_values.Amount = m_flash_report.J;
            AddRow(_input_values);
        }

        /// <summary>
        /// Build Providers rows
        /// </summary>
        private static void AddProviders()
        {
            // Builds the provider block: a header row, one row per provider from m_provider_info,
            // a yellow K total, the rows L1 to L6 and the L total. It also writes K and L back
            // into m_flash_report.
            InputValues _input_values;

            // Running totals for the K row, summed from the provider rows.
            Int32 _terminals_connected = 0;
            Int32 _terminals_played = 0;

            Decimal _cash_in = 0;
            Decimal _cash_out = 0;

            // Reset so that K holds only the net win summed in the loop below.
            m_flash_report.K = 0;

            _input_values = new InputValues();
            // Header row with nine captions. It has no Identifier, and its Amount is 0.
            List<String> _header = new List<String>();
            _header.Add(" ");
            _header.Add(TerminalReport.GetReportColumnName(ReportColumn.Provider));
            _header.Add(Resource.String("STR_FLASH_REPORT_CONNECTED"));
            _header.Add(Resource.String("STR_FLASH_REPORT_PLAYED"));
            _header.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_04"));
            _header.Add(Resource.String("STR_MAILING_MACHINE_AND_GAME_REPORT_COLUMN_05"));
            _header.Add(Resource.String("STR_FLASH_REPORT_HOLD"));
            _header.Add(" ");
            _header.Add(Resource.String("STR_MAILING_NETWIN_LABEL"));
            _input_values.Header = _header;
            AddRow(_input_values);

            // Rows arrive in ORDEN order: real providers first, then the gaming tables row. If
            // GetProviderInfo failed, the table has no rows and K stays 0.
            foreach (DataRow _dr in m_provider_info.Rows)
            {
                _input_values = new InputValues();
                _input_values.Detail = (String)_dr[SQL_COLUMN_PROVIDER];
                // The casts expect integers in columns 1 and 2 and decimals in columns 3 to 6 of
                // the provider query.
                _input_values.TerminalsConnected = (Int32)_dr[SQL_COLUMN_TERMINALS_CONNECTED];
                _input_values.TerminalsPlayed = (Int32)_dr[SQL_COLUMN_TERMINALS_PLAYED];
                _input_values.Cash_In = (Decimal)_dr[SQL_COLUMN_CASH_IN];
                _input_values.Cash_Out = (Decimal)_dr[SQL_COLUMN_CASH_OUT];
                _input_values.Hold = (Decimal)_dr[SQL_COLUMN_HOLD];
                _input_values.Amount = (Decimal)_dr[SQL_COLUMN_NETWIN];
                AddRow(_input_values);

                _terminals_connected += _input_values.TerminalsConnected.Value;
                _terminals_played += _input_values.TerminalsPlayed.Value;

                _cash_in += _input_values.Cash_In.Value;
                _cash_out += _input_values.Cash_Out.Value;

                // K is the net win summed over all rows, the gaming tables row included.
                m_flash_report.K += (Decimal)_dr[SQL_COLUMN_NETWIN];
            }

            // Games & Tables Liabilities
            m_flash_report.L += m_flash_report.K - m_flash_report.chipsSales;

            // Right after the loop, L receives K minus chipsSales on top of the L1 to L6 sum
            // stored by AssignValues, and the L row below shows that total. With L = 120, K = 300
            // and chipsSales = 200, L becomes 220.
            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = String.Format(Resource.String("STR_FLASH_REPORT_PROVIDERS_TOTAL"), TerminalReport.GetReportColumnName(ReportColumn.Provider));
            _input_values.Identifier = "K";
            _input_values.TerminalsConnected = _terminals_connected;
            _input_values.TerminalsPlayed = _terminals_played;
            _input_values.Cash_In = _cash_in;
            _input_values.Cash_Out = _cash_out;
            // Recomputes hold from the summed cash instead of averaging the per-row holds, using
            // the same rule as the SQL. Cash in 1000 and cash out 900 give 10; cash in 0 and cash
            // out 50 give -5000.
            _input_values.Hold = _input_values.Cash_In == 0 ? (-_input_values.Cash_Out * 100) : (((_input_values.Cash_In - _input_values.Cash_Out) / _input_values.Cash_In) * 100);
            _input_values.Amount = m_flash_report.K;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FRM_HANDPAYS_026");
            _input_values.Identifier = "L1";
            _input_values.Amount = m_flash_report.L1;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_VOUCHER_CARD_TERMINAL_DRAW_TITLE");
            _input_values.Identifier = "L2";
            _input_values.Amount = m_flash_report.L2;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_VOUCHER_CAHIER_DRAW_TITLE");
            _input_values.Identifier = "L3";
            _input_values.Amount = m_flash_report.L3;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_CASH_RECONVERSION");
            _input_values.Identifier = "L4";
            _input_values.Amount = m_flash_report.L4;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FRM_LAST_MOVEMENTS_DECIMAL_ROUNDING");
            _input_values.Identifier = "L5";
            _input_values.Amount = m_flash_report.L5;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_CHIPS_ROUNDING");
            _input_values.Identifier = "L6";
            _input_values.Amount = m_flash_report.L6;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = Resource.String("STR_SITE_PAYMENTS");
            _input_values.Detail = "L = L1 + L2 + L3 - L4 + L5 + L6";
            _input_values.Identifier = "L";
            _input_values.Amount = m_flash_report.L;
            AddRow(_input_values);
        }

        /// <summary>
        /// Build Promotions rows
        /// </summary>
        private static void AddPromotions()
        {
            // Builds the non-redeemable rows M1 to M3 and their total M, the redeemable row N, and
            // the yellow total Q.
            InputValues _input_values;

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_PROMO_NON_REDEEMABLE_TOTAL");
            _input_values.Identifier = "M1";
            _input_values.Amount = m_flash_report.M1;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_PROMO_EXPIRED_NON_REDEEMABLE");
            _input_values.Identifier = "M2";
            _input_values.Amount = m_flash_report.M2;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Detail = Resource.String("STR_FLASH_REPORT_PROMO_CANCELLED_NON_REDEEMABLE");
            _input_values.Identifier = "M3";
            _input_values.Amount = m_flash_report.M3;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Element = Resource.String("STR_UC_CARD_BALANCE_PROMOTION_NON_REDEEMABLE");
            _input_values.Detail = "M = M1 - (M2 + M3)";
            _input_values.Identifier = "M";
            _input_values.Amount = m_flash_report.M;
            AddRow(_input_values);

            // N is a single figure from AssignValues, so no formula text is set for it.
            _input_values = new InputValues();
            _input_values.Element = Resource.String("STR_UC_CARD_BALANCE_PROMOTION_REDEEMABLE");
            _input_values.Identifier = "N";
            _input_values.Amount = m_flash_report.N;
            AddRow(_input_values);

            _input_values = new InputValues();
            _input_values.Row_Color = RowColor.YELLOW;
            _input_values.Element = Resource.String("STR_FLASH_REPORT_TOTAL_PROMO");
            _input_values.Detail = "Q = M + N";
            _input_values.Identifier = "Q";
            _input_values.Amount = m_flash_report.Q;
            AddRow(_input_values);
        }

        /// <summary>
        /// Build Final Balance rows
        /// </summary>
        private static void AddFinalBalance()
        {
            // Builds the closing rows O and P. Both depend on the K and L values completed by
            // AddProviders.
            InputValues _input_values;

            _input_values = new InputValues();
            _input_values.Element = Resource.String("STR_FLASH_REPORT_NET_PROFIT");
            _input_values.Detail = "O = K + G + D -(L + Q + B4)";
            _input_values.Identifier = "O";
            _input_values.Amount = m_flash_report.O;
            AddRow(_input_values);

            _input_values = new InputValues();
            // The only orange row. P is 0 when the cash-based profit J equals the gaming-based
            // profit O.
            _input_values.Row_Color = RowColor.ORANGE;
            _input_values.Element = Resource.String("STR_FLASH_REPORT_DIFFERENCE");
            _input_values.Detail = "P = J - O";
            _input_values.Identifier = "P";
            _input_values.Amount = m_flash_report.P;
            AddRow(_input_values);
        }

        /// <summary>
        /// Create columns in table
        /// </summary>
        /// <returns></returns>
        private static DataTable CreateColumnsDataTable()
        {
            // Eleven columns in display order. HEADER holds the List<String> object itself rather
            // than text, and the provider figure columns stay DBNull unless AddRow sets them.
            DataTable _dt = new DataTable()
            {
                Columns = { 
                    { COLUMN_HEADER, typeof(List<String>) },
                    { COLUMN_COLOR, Type.GetType("System.Int32")},
                    { COLUMN_ELEMENT, Type.GetType("System.String") },
                    { COLUMN_DETAIL, Type.GetType("System.String") },
                    { COLUMN_TERMINALS_CONNECTED, Type.GetType("System.Int32") },
                    { COLUMN_TERMINALS_PLAYED, Type.GetType("System.Int32") },
                    { COLUMN_CASH_IN, Type.GetType("System.Decimal") },
                    { COLUMN_CASH_OUT, Type.GetType("System.Decimal") },
                    { COLUMN_HOLD, Type.GetType("System.Decimal") },
                    { COLUMN_IDENTIFIER, Type.GetType("System.String") },
                    { COLUMN_AMOUNT, Type.GetType("System.Decimal") }
                }
            };

            return _dt;
        }

        /// <summary>
        /// Copies one InputValues into a new row of m_dt_flash_report and appends it, so the rows
        /// keep the order of the calls.
        /// </summary>
        private static void AddRow(InputValues InputValues)
        {
            DataRow _dr = m_dt_flash_report.NewRow();
            _dr[COLUMN_HEADER] = InputValues.Header;
            _dr[COLUMN_COLOR] = InputValues.Row_Color;
            _dr[COLUMN_ELEMENT] = InputValues.Element;
            _dr[COLUMN_DETAIL] = InputValues.Detail;

            // A provider figure that is null is skipped, so the cell stays DBNull instead of 0 and
            // empty cells can be told apart from zero values.
            if (InputValues.TerminalsConnected.HasValue)
            {
                _dr[COLUMN_TERMINALS_CONNECTED] = InputValues.TerminalsConnected;
            }

            if (InputValues.TerminalsPlayed.HasValue)
            {
                _dr[COLUMN_TERMINALS_PLAYED] = InputValues.TerminalsPlayed;
            }

            if (InputValues.Cash_In.HasValue)
            {
                _dr[COLUMN_CASH_IN] = InputValues.Cash_In;
            }

            if (InputValues.Cash_Out.HasValue)
            {
                _dr[COLUMN_CASH_OUT] = InputValues.Cash_Out;
            }

            if (InputValues.Hold.HasValue)
            {
                _dr[COLUMN_HOLD] = InputValues.Hold;
            }

            _dr[COLUMN_IDENTIFIER] = InputValues.Identifier;
            // Written unconditionally; rows that never set Amount get 0.
            _dr[COLUMN_AMOUNT] = InputValues.Amount;
            m_dt_flash_report.Rows.Add(_dr);
        }

        /// <summary>
        /// Returns one row per provider with the connected terminal count, the count of terminals
        /// that played, cash in, cash out, hold percentage and net win, followed by one gaming
        /// tables row. The column order must match the SQL_COLUMN constants.
        /// </summary>
        private static DataTable GetProviderInfo(DateTime DateFrom, SqlTransaction SQLTransaction)
        {
            StringBuilder _sql_sb;
            DataTable _dt = new DataTable();

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine("SELECT TE_PROVIDER_ID ");
            // The inner query has one row per connected terminal, so COUNT gives the number of
            // connected terminals for each provider.
            _sql_sb.AppendLine("     , COUNT(X.TC_TERMINAL_ID)");
            _sql_sb.AppendLine("     , SUM(PLAYED)");
            _sql_sb.AppendLine("     , SUM(TTL_IN)");
            _sql_sb.AppendLine("     , SUM(TTL_OUT)");
            // Hold is (in - out) / in * 100, dividing by 1 when in is 0. In 1000 and out 900 give
            // 10; in 0 and out 50 give -5000.
            _sql_sb.AppendLine("     , (((SUM(TTL_IN) - SUM(TTL_OUT)) / CASE WHEN SUM(TTL_IN) <> 0 THEN SUM(TTL_IN) ELSE 1 END) * 100)");
            _sql_sb.AppendLine("     , SUM(TTL_IN) - SUM(TTL_OUT)");
            _sql_sb.AppendLine("     , ORDEN ");
            _sql_sb.AppendLine("FROM (SELECT   TC_TERMINAL_ID ");
            _sql_sb.AppendLine("             , TE_PROVIDER_ID ");
            _sql_sb.AppendLine("             , ISNULL(SUM(PS_TOTAL_CASH_IN), 0)   AS TTL_IN ");
            _sql_sb.AppendLine("             , ISNULL(SUM(PS_TOTAL_CASH_OUT), 0)  AS TTL_OUT");
            // PLAYED is 1 when a terminal has at least one qualifying play session in the range,
            // so SUM(PLAYED) counts terminals that played, not sessions.
            _sql_sb.AppendLine("             , MAX(CASE WHEN PS_PLAY_SESSION_ID IS NOT NULL  THEN 1 ELSE 0 END) AS PLAYED ");
            _sql_sb.AppendLine("             , 0 AS ORDEN ");
            _sql_sb.AppendLine("      FROM   TERMINALS_CONNECTED ");
            _sql_sb.AppendLine("        INNER JOIN TERMINALS AS TT ON TC_MASTER_ID = TT.TE_MASTER_ID AND TE_TERMINAL_TYPE IN (@pWin, @pT3gs, @pSasHost, @pCashDeskDraw, @pBonoPlus, @pPariPlay , @pCashDeskDrawTable, @pTerminalDraw)");
            // The LEFT JOIN keeps connected terminals without sessions; through ISNULL they add 0
            // cash and PLAYED 0. Draw-type play sessions are excluded from the join.
            _sql_sb.AppendLine("        LEFT JOIN PLAY_SESSIONS ON   TE_TERMINAL_ID = PS_TERMINAL_ID ");
            _sql_sb.AppendLine("                               AND   PS_FINISHED >= @pDateFrom");
            _sql_sb.AppendLine("                               AND   PS_FINISHED  < @pDateTo");
            _sql_sb.AppendLine("                               AND   PS_TYPE  NOT IN (@pTypeDraw, @pTypeTerminalDraw)");
            // Connection is checked on the calendar date of DateFrom, while sessions use the full
            // one-day range starting at DateFrom.
            _sql_sb.AppendLine("       WHERE  TC_DATE = @pDate");
            _sql_sb.AppendLine("         AND  TC_CONNECTED = 1");
            _sql_sb.AppendLine("       GROUP  BY TC_TERMINAL_ID, TE_PROVIDER_ID  ");
            _sql_sb.AppendLine(" UNION ");
            // The gaming tables row has a fixed terminal id, the fixed description as its
            // provider, chip sales as cash in, chip purchases as cash out, and ORDEN 1 so it sorts
            // after the providers. This single aggregate row gives a count of 1 and a played total
            // of 0.
            _sql_sb.AppendLine("       SELECT 99999999");
            _sql_sb.AppendLine("            , @pGamingTablesDescription");
            _sql_sb.AppendLine("            , ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsSale THEN CM_SUB_AMOUNT ELSE 0 END), 0)   AS TTL_IN  ");
            _sql_sb.AppendLine("            , ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsPurchase THEN CM_ADD_AMOUNT ELSE 0 END), 0)   AS TTL_OUT  ");
            _sql_sb.AppendLine("            , 0 AS PLAYED  ");
            _sql_sb.AppendLine("            , 1 AS ORDEN  ");
            _sql_sb.AppendLine("         FROM CASHIER_MOVEMENTS  ");
            _sql_sb.AppendLine("        INNER JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = CM_OPERATION_ID   ");
            _sql_sb.AppendLine("        WHERE AO_CODE IN (@pChipsSaleOperation, @pChipsPurchaseOperation, @pChipsSaleRechargeOperation, @pChipsPurchaseCashOutOperation)  ");
            _sql_sb.AppendLine("          AND CM_TYPE IN (@pCashierMovementChipsSale, @pCashierMovementChipsPurchase)  ");
            _sql_sb.AppendLine("          AND CM_DATE >= @pDateFrom");
            _sql_sb.AppendLine("          AND CM_DATE  < @pDateTo");
            _sql_sb.AppendLine("     ) AS X ");
            // Grouping by ORDEN as well keeps the gaming tables row separate from any provider
            // that has the same value.
            _sql_sb.AppendLine("GROUP BY  TE_PROVIDER_ID, ORDEN");
            _sql_sb.AppendLine("ORDER BY  ORDEN ASC");

            try
            {
                using (SqlCommand SQLCommand = new SqlCommand(_sql_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
                {
                    // @pDate is the date part only, compared with TC_DATE. The other bounds keep
                    // the time of day of DateFrom.
                    SQLCommand.Parameters.Add("@pDate", SqlDbType.DateTime).Value = DateFrom.Date;
                    SQLCommand.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    SQLCommand.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
                    SQLCommand.Parameters.Add("@pWin", SqlDbType.Int).Value = TerminalTypes.WIN;
                    SQLCommand.Parameters.Add("@pT3gs", SqlDbType.Int).Value = TerminalTypes.T3GS;
                    SQLCommand.Parameters.Add("@pSasHost", SqlDbType.Int).Value = TerminalTypes.SAS_HOST;
                    SQLCommand.Parameters.Add("@pCashDeskDraw", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW;
                    SQLCommand.Parameters.Add("@pBonoPlus", SqlDbType.Int).Value = TerminalTypes.GAMEGATEWAY;
                    SQLCommand.Parameters.Add("@pPariPlay", SqlDbType.Int).Value = TerminalTypes.PARIPLAY;
                    SQLCommand.Parameters.Add("@pCashDeskDrawTable", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW_TABLE;
                    SQLCommand.Parameters.Add("@pTerminalDraw", SqlDbType.Int).Value = TerminalTypes.TERMINAL_DRAW;
                    SQLCommand.Parameters.Add("@pTypeDraw", SqlDbType.Int).Value = PlaySessionType.DRAW;
                    SQLCommand.Parameters.Add("@pTypeTerminalDraw", SqlDbType.Int).Value = PlaySessionType.TERMINAL_DRAW;
                    // Fixed text that becomes the provider value of the gaming tables row.
                    SQLCommand.Parameters.Add("@pGamingTablesDescription", SqlDbType.NVarChar).Value = "Mesas de juego";
                    SQLCommand.Parameters.Add("@pCashierMovementChipsSale", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_TOTAL;
                    SQLCommand.Parameters.Add("@pCashierMovementChipsPurchase", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL;
                    SQLCommand.Parameters.Add("@pChipsSaleOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE;
                    SQLCommand.Parameters.Add("@pChipsPurchaseOperation", SqlDbType.Int).Value = OperationCode.CHIPS_PURCHASE;
                    SQLCommand.Parameters.Add("@pChipsSaleRechargeOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE_WITH_RECHARGE;
                    SQLCommand.Parameters.Add("@pChipsPurchaseCashOutOperation", SqlDbType.Int).Value = OperationCode.CHIPS_PURCHASE_WITH_CASH_OUT;

                    using (SqlDataAdapter _sql_da = new SqlDataAdapter(SQLCommand))
                    {
                        _sql_da.Fill(_dt);
                    }
                }
            }
            catch (Exception _ex)
            {
                // On any error the exception is logged and the table is returned as filled so far.
                // It is empty when the failure happens before Fill.
                Log.Exception(_ex);
            }

            return _dt;
        }

        /// <summary>
        /// Returns the chips-sale remaining amounts minus the consumed remaining amounts for
        /// chips-sale operations in the day, or 0 when there is no result or an error. Remaining
        /// 500 and consumed 450 give 50.
        /// </summary>
        private static Decimal GetLiabilitiesGamingTables(DateTime DateFrom, SqlTransaction SQLTransaction)
        {
            StringBuilder _sql_sb;

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine("SELECT ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsRemainingAmount THEN CM_SUB_AMOUNT ELSE 0 END), 0) ");
            _sql_sb.AppendLine("     - ISNULL(SUM(CASE WHEN CM_TYPE = @pCashierMovementChipsConsumedAmount THEN CM_ADD_AMOUNT ELSE 0 END), 0)  ");
            _sql_sb.AppendLine("  FROM CASHIER_MOVEMENTS ");
            _sql_sb.AppendLine(" INNER JOIN ACCOUNT_OPERATIONS ON AO_OPERATION_ID = CM_OPERATION_ID    ");
            _sql_sb.AppendLine(" WHERE AO_CODE IN (@pChipsSaleOperation, @pChipsSaleRechargeOperation)    ");
            _sql_sb.AppendLine("   AND CM_TYPE IN (@pCashierMovementChipsRemainingAmount, @pCashierMovementChipsConsumedAmount)    ");
            _sql_sb.AppendLine("   AND CM_DATE >= @pDateFrom  ");
            _sql_sb.AppendLine("   AND CM_DATE < @pDateTo   ");

            try
            {
                using (SqlCommand SQLCommand = new SqlCommand(_sql_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
                {
                    SQLCommand.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    SQLCommand.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
                    SQLCommand.Parameters.Add("@pChipsSaleOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE;
                    SQLCommand.Parameters.Add("@pChipsSaleRechargeOperation", SqlDbType.Int).Value = OperationCode.CHIPS_SALE_WITH_RECHARGE;
                    SQLCommand.Parameters.Add("@pCashierMovementChipsRemainingAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_REMAINING_AMOUNT;
                    SQLCommand.Parameters.Add("@pCashierMovementChipsConsumedAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_CONSUMED_REMAINING_AMOUNT;

                    Object _obj = SQLCommand.ExecuteScalar();
                    // ISNULL already turns an empty sum into 0; this check also covers a null or
                    // DBNull result.
                    if (_obj != null && _obj != DBNull.Value)
                    {
                        return (decimal)_obj;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return 0;
        }

        /// <summary>
        /// Returns one row with the RE and NR totals of cashier movements linked to automatic cash
        /// desk draw promotions in the day. The outer aggregate has no GROUP BY, so it yields one
        /// row even when nothing matches.
        /// </summary>
        private static DataTable GetSystemPromotions(DateTime DateFrom, SqlTransaction SQLTransaction)
        {
            StringBuilder _sql_sb;
            DataTable _dt = new DataTable();

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine(" SELECT ISNULL (SUM(RE_AMOUNT), 0) AS RE ");
            _sql_sb.AppendLine("      , ISNULL (SUM (NR_AMOUNT), 0) AS NR ");
            _sql_sb.AppendLine("   FROM ( ");
            // The inner query groups by promotion type and classifies each type as RE or NR. A
            // type adds its add-plus-sub amount to one side and 0 to the other. Winner RE 40,
            // loser NR 10 and winner NR 25 give RE 40 and NR 35.
            _sql_sb.AppendLine(" \t\tSELECT CASE WHEN PM_TYPE IN (@pAutomaticCashDeskDrawLoserRE, @pAutomaticCashDeskDrawWinnerRE, @pAutomaticCashDeskDrawWinnerREInKind) THEN SUM (CM_ADD_AMOUNT + CM_SUB_AMOUNT) ELSE 0 END AS RE_AMOUNT ");
            _sql_sb.AppendLine("          , CASE WHEN PM_TYPE IN (@pAutomaticCashDeskDrawLoserNR, @pAutomaticCashDeskDrawWinnerNR, @pAutomaticCashDeskDrawPlayerSaidNo, @pAutomaticCashDeskDrawServerDown ");
            _sql_sb.AppendLine("          , @pAutomaticCashDeskDrawWinnerNr2InKind, @pAutomaticCashDeskDrawLoserNr2InKind, @pAutomaticCashDeskDrawPlaySessionWinnerNRHidden) THEN SUM (CM_ADD_AMOUNT + CM_SUB_AMOUNT) ELSE 0 END AS NR_AMOUNT ");
            _sql_sb.AppendLine(" FROM CASHIER_MOVEMENTS ");
            _sql_sb.AppendLine(" INNER JOIN ACCOUNT_PROMOTIONS ON CM_OPERATION_ID = ACP_OPERATION_ID ");
            _sql_sb.AppendLine(" INNER JOIN PROMOTIONS ON ACP_PROMO_ID = PM_PROMOTION_ID ");
            _sql_sb.AppendLine(" WHERE 1=1 ");
            _sql_sb.AppendLine("   AND CM_DATE >= @pDateFrom  ");
            _sql_sb.AppendLine("   AND CM_DATE < @pDateTo   ");
            // Only promotion and prize-coupon movement types are counted.
            _sql_sb.AppendLine("   AND CM_TYPE IN (@pPromotionNotRedeemable, @pPromoCredits, @pPromoToRedeemable, @pPromoCancel, @pPrizeCoupon, @pMbPrizeCoupon, @pNaPrizeCoupon, @pPromotionRedeemable, @pCancelPromotionRedeemable) ");
            _sql_sb.AppendLine("   AND PM_TYPE IN (@pAutomaticCashDeskDrawLoserNR, @pAutomaticCashDeskDrawLoserRE, @pAutomaticCashDeskDrawWinnerNR, @pAutomaticCashDeskDrawWinnerRE, @pAutomaticCashDeskDrawPlayerSaidNo, @pAutomaticCashDeskDrawServerDown ");
            _sql_sb.AppendLine("                 , @pAutomaticCashDeskDrawWinnerNr2InKind, @pAutomaticCashDeskDrawLoserNr2InKind, @pAutomaticCashDeskDrawPlaySessionWinnerNRHidden, @pAutomaticCashDeskDrawWinnerREInKind) ");
            _sql_sb.AppendLine("   GROUP BY PM_TYPE ");
            _sql_sb.AppendLine("   ) AS X ");

            try
            {
                using (SqlCommand SQLCommand = new SqlCommand(_sql_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
                {
                    SQLCommand.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    SQLCommand.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
                    SQLCommand.Parameters.Add("@pPromotionNotRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMOTION_NOT_REDEEMABLE;
                    SQLCommand.Parameters.Add("@pPromoCredits", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_CREDITS;
                    SQLCommand.Parameters.Add("@pPromoToRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_TO_REDEEMABLE;
                    SQLCommand.Parameters.Add("@pPromoCancel", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMO_CANCEL;
                    SQLCommand.Parameters.Add("@pPrizeCoupon", SqlDbType.Int).Value = CASHIER_MOVEMENT.PRIZE_COUPON;
                    SQLCommand.Parameters.Add("@pMbPrizeCoupon", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_PRIZE_COUPON;
                    SQLCommand.Parameters.Add("@pNaPrizeCoupon", SqlDbType.Int).Value = CASHIER_MOVEMENT.NA_PRIZE_COUPON;
                    SQLCommand.Parameters.Add("@pPromotionRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.PROMOTION_REDEEMABLE;
                    SQLCommand.Parameters.Add("@pCancelPromotionRedeemable", SqlDbType.Int).Value = CASHIER_MOVEMENT.CANCEL_PROMOTION_REDEEMABLE;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawLoserNR", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawLoserRE", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_RE;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawWinnerNR", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawWinnerRE", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawPlayerSaidNo", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAYER_SAID_NO;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawServerDown", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_SERVER_DOWN;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawWinnerNr2InKind", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_NR2_IN_KIND;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawLoserNr2InKind", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_LOSER_NR2_IN_KIND;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawPlaySessionWinnerNRHidden", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_PLAY_SESSION_WINNER_NR_HIDDEN;
                    SQLCommand.Parameters.Add("@pAutomaticCashDeskDrawWinnerREInKind", SqlDbType.Int).Value = Promotion.PROMOTION_TYPE.AUTOMATIC_CASH_DESK_DRAW_WINNER_RE_IN_KIND;

                    using (SqlDataAdapter _sql_da = new SqlDataAdapter(SQLCommand))
                    {
                        _sql_da.Fill(_dt);
                    }
                }
            }
            catch (Exception _ex)
            {
                // On error the table may have no rows, and AssignValues then treats both totals as
                // 0.
                Log.Exception(_ex);
            }

            return _dt;
        }

        /// <summary>
        /// Net redeemable payout on site and site jackpot terminals: cash out minus cash in over
        /// finished, non-promotional sessions whose status is not 0. Out 300 and in 100 give 200.
        /// </summary>
        private static Decimal GetSitePayments(DateTime DateFrom, SqlTransaction SQLTransaction)
        {
            StringBuilder _sql_sb;

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine("SELECT   SUM(ISNULL(PS_REDEEMABLE_CASH_OUT, 0) - ISNULL(PS_REDEEMABLE_CASH_IN, 0) ) ");
            _sql_sb.AppendLine("  FROM   PLAY_SESSIONS ");
            _sql_sb.AppendLine("     ,   TERMINALS ");
            _sql_sb.AppendLine(" WHERE   TE_TERMINAL_ID = PLAY_SESSIONS.PS_TERMINAL_ID ");
            _sql_sb.AppendLine("   AND   TE_TERMINAL_TYPE IN ( @pSite, @pJackpot) ");
            _sql_sb.AppendLine("   AND   PS_STATUS <> 0 ");
            _sql_sb.AppendLine("   AND   PS_PROMO = 0  ");
            _sql_sb.AppendLine("   AND   PS_FINISHED >= @pDateFrom ");
            _sql_sb.AppendLine("   AND   PS_FINISHED <  @pDateTo");

            try
            {
                using (SqlCommand SQLCommand = new SqlCommand(_sql_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
                {
                    SQLCommand.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    SQLCommand.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
                    SQLCommand.Parameters.Add("@pSite", SqlDbType.Int).Value = TerminalTypes.SITE;
                    SQLCommand.Parameters.Add("@pJackpot", SqlDbType.Int).Value = TerminalTypes.SITE_JACKPOT;

                    // SUM returns NULL when no session matches, and that case falls through to 0.
                    Object _obj = SQLCommand.ExecuteScalar();
                    if (_obj != null && _obj != DBNull.Value)
                    {
                        return (decimal)_obj;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return 0;
        }

        /// <summary>
        /// Net draw prizes for one group of terminals. For each operation, the prize won minus the
        /// company B amount minus the bet is computed, then summed over operations that won a
        /// prize.
        /// </summary>
        private static Decimal GetDrawByTerminalType(DateTime DateFrom, Boolean IsCashDeskDraw, SqlTransaction SQLTransaction)
        {
            StringBuilder _sql_sb;

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine(" SELECT SUM(TOTAL_PRIZE - COMPANY_B - PARTICIPATION) ");
            _sql_sb.AppendLine("  FROM  ( ");
            _sql_sb.AppendLine("         SELECT CM_OPERATION_ID  ");
            // All three sums count only the two company B movement types. Participation movements
            // pass the WHERE filter but add 0 to each sum. Won 100, company B 30 and bet 20 give
            // 50 for that operation.
            _sql_sb.AppendLine("              , SUM (CASE WHEN CM_TYPE IN (@pCompanyB, @pMBCompanyB) THEN CD_RE_WON ELSE 0 END) AS TOTAL_PRIZE  ");
            _sql_sb.AppendLine("              , SUM(CASE WHEN CM_TYPE IN (@pCompanyB, @pMBCompanyB) THEN CM_ADD_AMOUNT ELSE 0 END) AS COMPANY_B ");
            _sql_sb.AppendLine("              , SUM(CASE WHEN CM_TYPE IN (@pCompanyB, @pMBCompanyB) THEN CD_RE_BET ELSE 0 END) AS PARTICIPATION ");
            _sql_sb.AppendLine("           FROM CASHIER_MOVEMENTS  ");
            _sql_sb.AppendLine("          INNER JOIN CASHDESK_DRAWS ON CM_OPERATION_ID = CD_OPERATION_ID ");
            // true selects cash desk and gaming table draw terminals. false selects the single
            // type bound to @pTerminalDraw.
            if (IsCashDeskDraw)
            {
                _sql_sb.AppendLine("          INNER JOIN TERMINALS ON CD_TERMINAL = TE_TERMINAL_ID AND TE_TERMINAL_TYPE IN (@pCashDeskDraw, @pGamingTablesDraw) ");
            }
            else
            {
                _sql_sb.AppendLine("          INNER JOIN TERMINALS ON CD_TERMINAL = TE_TERMINAL_ID AND TE_TERMINAL_TYPE IN (@pTerminalDraw) ");
            }
            _sql_sb.AppendLine("           WHERE CM_DATE >= @pDateFrom ");
            _sql_sb.AppendLine("             AND CM_DATE < @pDateTo ");
            _sql_sb.AppendLine("             AND CM_TYPE IN (@pCompanyB, @pParticipationDraw, @pMBCompanyB) ");
            // Only draws with a prize greater than 0 are included.
            _sql_sb.AppendLine("             AND CD_RE_WON > 0 ");
            _sql_sb.AppendLine("             GROUP BY CM_OPERATION_ID) AS X ");

            try
            {
                using (SqlCommand SQLCommand = new SqlCommand(_sql_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
                {
                    SQLCommand.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    SQLCommand.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
                    SQLCommand.Parameters.Add("@pCashDeskDraw", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW;
                    SQLCommand.Parameters.Add("@pGamingTablesDraw", SqlDbType.Int).Value = TerminalTypes.CASHDESK_DRAW_TABLE;
                    SQLCommand.Parameters.Add("@pTerminalDraw", SqlDbType.Int).Value = TerminalTypes.SAS_HOST;
                    SQLCommand.Parameters.Add("@pCompanyB", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_IN_SPLIT2;
                    SQLCommand.Parameters.Add("@pMBCompanyB", SqlDbType.Int).Value = CASHIER_MOVEMENT.MB_CASH_IN_SPLIT2;
                    SQLCommand.Parameters.Add("@pParticipationDraw", SqlDbType.Int).Value = CASHIER_MOVEMENT.PARTICIPATION_IN_CASHDESK_DRAW;

                    Object _obj = SQLCommand.ExecuteScalar();
                    if (_obj != null && _obj != DBNull.Value)
                    {
                        return (decimal)_obj;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return 0;
        }

        /// <summary>
        /// Sums the chips-sale consumed remaining amounts in the day for operations that have no
        /// cash-in movement in the same day. Returns 0 when nothing matches or on error.
        /// </summary>
        private static Decimal GetCashChange(DateTime DateFrom, SqlTransaction SQLTransaction)
        {
            StringBuilder _sql_sb;

            _sql_sb = new StringBuilder();
            _sql_sb.AppendLine(" SELECT SUM(CM_ADD_AMOUNT)  ");
            _sql_sb.AppendLine("  FROM CASHIER_MOVEMENTS ");
            _sql_sb.AppendLine("           WHERE CM_DATE >= @pDateFrom ");
            _sql_sb.AppendLine("             AND CM_DATE < @pDateTo ");
            _sql_sb.AppendLine("             AND CM_TYPE = @pChipsConsumedAmount ");
            // The subquery uses the same one-day window, so a cash-in for the same operation
            // outside the window does not exclude it.
            _sql_sb.AppendLine("             AND CM_OPERATION_ID NOT IN (SELECT CM_OPERATION_ID ");
            _sql_sb.AppendLine("                                           FROM CASHIER_MOVEMENTS  ");
            _sql_sb.AppendLine("                                          WHERE CM_DATE >= @pDateFrom  ");
            _sql_sb.AppendLine("                                            AND CM_DATE < @pDateTo");
            _sql_sb.AppendLine("                                            AND CM_TYPE = @pCashIn )  ");

            try
            {
                using (SqlCommand SQLCommand = new SqlCommand(_sql_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
                {
                    SQLCommand.Parameters.Add("@pDateFrom", SqlDbType.DateTime).Value = DateFrom;
                    SQLCommand.Parameters.Add("@pDateTo", SqlDbType.DateTime).Value = DateFrom.AddDays(1);
                    SQLCommand.Parameters.Add("@pChipsConsumedAmount", SqlDbType.Int).Value = CASHIER_MOVEMENT.CHIPS_SALE_CONSUMED_REMAINING_AMOUNT;
                    SQLCommand.Parameters.Add("@pCashIn", SqlDbType.Int).Value = CASHIER_MOVEMENT.CASH_IN;

                    Object _obj = SQLCommand.ExecuteScalar();
                    if (_obj != null && _obj != DBNull.Value)
                    {
                        return (decimal)_obj;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return 0;
        }

        #endregion
    }
}
