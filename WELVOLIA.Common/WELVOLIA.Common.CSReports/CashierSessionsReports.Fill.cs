// CashierSessionsReports (part): FillCashierSessionDataFromDt, the totals of a cashier session by concept
// from its grouped movements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Bralavia.CommonExtended;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common.CSReports
{
    public static partial class CashierSessionsReports
    {
        /// <summary>
        /// Rows whose CM_CURRENCY_ISO_CODE equals this code are booked as chips instead of as a
        /// foreign currency. Which key they get depends on the branch. The filler, closing,
        /// concept-in and netwin branches rewrite the key to the main currency with Type
        /// CASINO_CHIP_RE. The open-session, concept-out, transfer and terminal branches keep this
        /// code as IsoCode and set Type CASINOCHIP. A maintainer adding a chip branch has to choose
        /// one of the two forms, because the keys are compared as different entries in the
        /// per-currency dictionaries.
        /// </summary>
        private const String CHIPS_ISO_CODE = "X01";

        /// <summary>
        /// These three values are compared with the integer part of CM_CURRENCY_DENOMINATION, which
        /// the code reads as a decimal and then casts to int. DENOMINATION_CHIPS is only tested in
        /// the closing over and short branches, where it sets the row's amount to 0.
        /// DENOMINATION_CHECK and DENOMINATION_BANK_CARD switch the key's Type to CHECK or CARD in
        /// the filler out, netwin and closing branches. Any other denomination leaves the Type at
        /// CURRENCY.
        /// </summary>
        private const Int32 DENOMINATION_CHIPS = -200;
        private const Int32 DENOMINATION_CHECK = -2;
        private const Int32 DENOMINATION_BANK_CARD = -1;

        /// <summary>
        /// Values of CM_SUB_TYPE that pick the outer switch. 0 sends the row through the
        /// CASHIER_MOVEMENT switch and 1 through the MBMovementType switch. 2 is matched only so
        /// that it is skipped with no effect. Any other value falls to the default, which logs an
        /// error and skips the row, so an unknown sub type never stops the fill.
        /// </summary>
        private const Int32 SUB_TYPE_CASHIER_MOVEMENTS = 0;
        private const Int32 SUB_TYPE_MB_MOVEMENTS = 1;
        private const Int32 SUB_TYPE_CASHDESKDRAW_DEPRECATED = 2;

        /// <summary>
        /// Builds every cashier session total in a single pass over the grouped movement rows. Each
        /// row is added into a local accumulator or a per-currency dictionary chosen by its sub
        /// type and type; after the loop the locals are combined into the in, out, balance, net and
        /// report figures of the struct. The struct comes in by ref and is only partly reset.
        /// Prize-in-kind sums, promotion tax sums, cash_promos and chips_sale_total_temp are added
        /// onto the values the caller passed, so the caller has to hand them in at zero.
        /// </summary>
        public static void FillCashierSessionDataFromDt(DataRow[] CashierMovementsGrouped, ref Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionData, String FloorDualCurrency)
        {
            // The floor's currency, when the caller gives one, stands in for the national currency
            String _main_currency = String.IsNullOrEmpty(FloorDualCurrency) ? CurrencyExchange.GetNationalCurrency() : FloorDualCurrency;
            // Main-currency sums of the cashier movement switch. Each starts at 0, so a movement
            // type that never occurs in the rows adds nothing to the totals built after the loop,
            // and an empty row array produces zero totals rather than an error.
            Currency ch_split_concept = 0;
            Currency ch_split1 = 0;
            Currency ch_split2 = 0;
            Currency ch_cards_usage = 0;
            Currency ch_part_cashdesk_draw = 0;
            Currency ch_devolutions_split1 = 0;
            Currency ch_devolutions_split2 = 0;
            Currency ch_cancelations_split1 = 0;
            Currency ch_cancelations_split2 = 0;
            Currency ch_not_redeemable_out = 0;
            Currency ch_craditcard_out = 0;
            Currency ch_craditcard_out_b = 0;
            Currency ch_filler_in = 0;
            Currency ch_opening_amount = 0;
            Currency ch_filler_out = 0;
            // Not initialized here because it is first assigned after the loop, from the mobile
            // bank sums as transfer plus over minus deposit minus lost. Nothing reads it before
            // that point, so the compiler accepts the missing initial value.
            Currency ch_mb_pending;
            Currency ch_not_redeemable_in = 0;
            Currency ch_promotion_redeemable = 0;
            Currency ch_no_redeemable_promotion_cancelled = 0;
            Currency ch_redeemable_promotion_cancelled = 0;
            Currency ch_redeemable_dev_expired = 0;
            Currency ch_redeemable_prize_expired = 0;
            Currency ch_promotion_expired = 0;
            Currency ch_promotion_transfer_to_redeemable = 0;
            Currency ch_tax_1 = 0;
            Currency ch_tax_2 = 0;
            Currency ch_tax_3 = 0;
            Currency ch_tax_return_on_prize_coupon = 0;
            Currency ch_decimal_rounding = 0;
            Currency ch_service_charge = 0;
            Currency ch_service_charge_a = 0;
            Currency ch_service_charge_b = 0;
            Currency ch_transfer_credit = 0;
            Currency ch_mb_deposit_amount = 0;
            Currency ch_mb_total_balance_lost = 0;
            Currency ch_kiosk_cashin = 0;
            Currency ch_prize_gross = 0;
            Currency ch_prize_gross_other = 0;
            Currency ch_handpay_payment = 0;
            Currency ch_manual_handpay_canceled = 0;
            // Kept as a plain decimal and only cast to Currency when it is stored as
            // payment_orders. It collects the CHECK_PAYMENT rows, and cash_net adds it back after
            // total_in_cashier.
            decimal ch_payment_orders;
            ch_payment_orders = 0;

            // Every SortedDictionary in this method is built with CurrencyIsoType.SortComparer, so
            // ContainsKey, the indexer and the order of entries follow that comparer and not
            // reference identity. The branches rebuild a new key on each row and count on it
            // matching the entry made by an earlier row with the same IsoCode and Type.
            SortedDictionary<CurrencyIsoType, decimal> _chips_purchase = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            SortedDictionary<CurrencyIsoType, decimal> _chips_sale = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            // Running balance per foreign currency and per non-cash type: inputs add to it,
            // outputs subtract from it. It is only copied to the struct when the site is not a
            // MultiSite center, and then only after
            // CurrencyExchange.OrderCurrenciesFromCurrencyConfiguration has reordered it.
            SortedDictionary<CurrencyIsoType, decimal> _currencies_balance;
            string _nationalCurrency;
            CurrencyIsoType _currencyIsoType;

            // Decimal sums for bank card, check, currency exchange and points movements, each
            // split by company. After the loop they feed the bank_card_*, bank_credit_card_*,
            // bank_debit_card_*, check_* and currency_exchange_* fields and the total commissions
            // of the struct.
            decimal ch_bank_card_split1 = 0;
            decimal ch_bank_card_split2 = 0;
            decimal ch_bank_card_commissions_split1 = 0;
            decimal ch_credit_card_exchange_split1 = 0;
            decimal ch_credit_card_exchange_split2 = 0;
            decimal ch_credit_card_commissions_split1 = 0;
            decimal ch_debit_card_exchange_split1 = 0;
            decimal ch_debit_card_exchange_split2 = 0;
            decimal ch_debit_card_commissions_split1 = 0;
            decimal ch_currency_exchange_amount_split1 = 0;
            decimal ch_currency_exchange_amount_split2 = 0;
            decimal ch_currency_exchange_split1 = 0;
            decimal ch_points_as_cashin_split1 = 0;
            decimal ch_points_as_cashin_split2 = 0;
            decimal ch_points_as_cashin_prize = 0;
            decimal ch_bank_card_commissions_split2 = 0;
            decimal ch_credit_card_commissions_split2 = 0;
            decimal ch_debit_card_commissions_split2 = 0;
            decimal ch_check_exchange_split2 = 0;
            decimal ch_currency_exchange_split2 = 0;
            decimal ch_cash_in_tax_split1 = 0;
            decimal ch_cash_in_tax_split2 = 0;
            decimal ch_custody_taxes = 0;
            decimal ch_custody_returned_taxes = 0;
            decimal ch_provision_taxes = 0;
            // Per-key amounts that came into the session through OPEN_SESSION, REOPEN_CASHIER and
            // FILLER_IN of foreign currency or chips, and went out through FILLER_OUT and
            // FILLER_OUT_CHECK. Both are stored positive. The signed net of the same movements
            // goes into _currencies_balance.
            SortedDictionary<CurrencyIsoType, decimal> _fill_in_balance;
            SortedDictionary<CurrencyIsoType, decimal> _fill_out_balance;
            decimal ch_check_exchange_payment_split1 = 0;
            decimal ch_check_exchange_payment_split2 = 0;
            decimal ch_check_exchange_split1 = 0;
            // _currency_cash_in collects the gross amount taken in per key.
            // _currency_cash_in_exchange collects only foreign keys, from the initial balance
            // minus the commission. _currency_cash_in_commissions collects the commission per key.
            // _currency_game_profit holds gaming table netwin that is not plain main currency.
            SortedDictionary<CurrencyIsoType, decimal> _currency_cash_in;
            SortedDictionary<CurrencyIsoType, decimal> _currency_cash_in_exchange;
            SortedDictionary<CurrencyIsoType, decimal> _currency_cash_in_commissions;
            SortedDictionary<CurrencyIsoType, decimal> _currency_game_profit;

            // TITO ticket amounts and counts. They are copied to the struct only when
            // TITO.Utils.IsTitoMode() is true; otherwise they are summed and dropped.
            // _national_game_profit in this block is different: it is always written, from the
            // main-currency netwin rows.
            decimal ch_jackpot_created_redeemable = 0;
            decimal ch_handpay_redeemable_created = 0;
            decimal ch_jackpot_canceled_redeemable = 0;
            decimal ch_handpay_canceled_redeemable = 0;
            decimal ch_handpay_manual_hold = 0;
            decimal ch_cash_out_amount = 0;
            decimal ch_promo_created_cashhable_offline = 0;
            decimal ch_cash_amount_cashier_expired_paid_offline = 0;
            int ch_promo_created_count = 0;
            int ch_cashier_canceled_count = 0;
            decimal _national_game_profit = 0;
            decimal ch_cash_amount_cashier_printed = 0;
            decimal ch_cash_in_amount = 0;
            decimal ch_created_promo_no_redeemable = 0;
            decimal ch_machine_printed_created = 0;
            decimal ch_machine_printed_promo_no_redeemable = 0;
            decimal ch_cash_amount_cashier_paid = 0;
            decimal ch_cash_amount_cashier_promo_redeemable = 0;
            decimal ch_machine_played_cashable = 0;
            decimal ch_machine_played_promo_redeemable = 0;
            decimal ch_machine_played_promo_no_redeemable = 0;
            decimal ch_cash_amount_cashier_expired_paid = 0;
            decimal ch_tickets_swap_chips = 0;
            decimal ch_jackpot_kiosk_payment = 0;
            decimal ch_expired_promo_redeemable = 0;
            decimal ch_expired_promo_no_redeemable = 0;
            decimal ch_expired_cashable = 0;
            // Read once before the loop from the GamingTables/Cashier.Mode parameter. It decides
            // whether CHIPS_SALE_TOTAL rows move real amounts or only register zero entries.
            bool _gaming_tables_cashier_mode;

            // Concept and entrance sums. The main-currency part goes into the Currency fields and
            // the foreign or chip part into the dictionaries. The entrance values reach the struct
            // only when reception mode is TicketWithPrice or some entrance amount was booked.
            Currency ch_concepts_input = 0;
            Currency ch_concepts_output = 0;
            SortedDictionary<CurrencyIsoType, decimal> _concepts_currency_input;
            SortedDictionary<CurrencyIsoType, decimal> _concepts_currency_output;
            Currency ch_entrances_input = 0;
            Currency ch_entrances_input_currency = 0;
            Currency ch_customer_entrance_card = 0;
            Currency ch_customer_entrance_debit_card = 0;
            Currency ch_customer_entrance_credit_card = 0;
            Currency ch_customer_entrance_check = 0;
            SortedDictionary<CurrencyIsoType, decimal> _customer_entrances_currency;

            // Cash advance sums by instrument, each with its commission split by company. None of
            // them enter _currency_cash_in_exchange; the check amount and its commission are
            // subtracted directly in final_balance.
            Currency ch_cash_advance_credit_card = 0;
            Currency ch_cash_advance_debit_card = 0;
            Currency ch_cash_advance_generic_card = 0;
            Currency ch_cash_advance_check = 0;
            Currency ch_cash_advance_credit_card_comissions = 0;
            Currency ch_cash_advance_debit_card_comissions = 0;
            Currency ch_cash_advance_generic_card_comissions = 0;
            Currency ch_cash_advance_check_comissions = 0;
            Currency ch_cash_advance_company_b_credit_card_comissions = 0;
            Currency ch_cash_advance_company_b_debit_card_comissions = 0;
            Currency ch_cash_advance_company_b_generic_card_comissions = 0;
            Currency ch_cash_advance_company_b_check_comissions = 0;
            // Mobile bank excess and shortfall. With the register-shortfall-on-deposit parameter
            // on, the shortfall is taken out of both mb_pending and total_cash_over after the
            // loop.
            Currency ch_cash_over = 0;
            Currency ch_cash_shortfall = 0;
            bool _register_shortfall_on_deposit;

            // Per-instrument amounts of card deposits, card replacements and card encodes, split
            // by company. The split1 group is summed into cards_usage_a and the split2 group into
            // cards_usage_b. The credit, debit and check parts also feed the bank card and check
            // totals.
            Currency ch_card_sales_split1 = 0;
            Currency ch_devolutions_split1_card_credit = 0;
            Currency ch_devolutions_split1_card_debit = 0;
            Currency ch_devolutions_split1_check = 0;
            Currency ch_devolutions_split1_currency_exchange = 0;
            Currency ch_devolutions_split1_currency = 0;
            Currency ch_devolutions_split2_generic = 0;
            Currency ch_devolutions_split2_card_credit = 0;
            Currency ch_devolutions_split2_card_debit = 0;
            Currency ch_devolutions_split2_check = 0;
            Currency ch_devolutions_split2_currency_exchange = 0;
            Currency ch_devolutions_split2_currency = 0;
            SortedDictionary<CurrencyIsoType, decimal> _currency_cash_in_card_deposit;
            Currency ch_session_transfers_input = 0;
            Currency ch_session_transfers_output = 0;
            SortedDictionary<CurrencyIsoType, decimal> _session_transfers_currency_input;
            SortedDictionary<CurrencyIsoType, decimal> _session_transfers_currency_output;

            // Ticket counts and amounts for created, played, cancelled, expired and offline
            // tickets, all read from CM_TYPE_COUNT and the ADD or SUB column of the TITO rows.
            decimal ch_promo_created_amount = 0;
            decimal ch_machine_played_amount = 0;
            decimal ch_machine_created_amount = 0;
            int ch_machine_played_count = 0;
            int ch_machine_created_count = 0;
            int ch_handpay_created_redeemable_count = 0;
            int ch_jackpot_created_redeemable_count = 0;
            int ch_handpay_paid_redeemable_count = 0;
            int ch_cashier_paid_jackpot_redeemable_count = 0;
            int ch_cashier_printed_cashable_offline_count = 0;
            int ch_cashier_canceled_offline_count = 0;
            int ch_cashier_printed_cashable_count = 0;
            int ch_cashier_printed_promo_redeemable_count = 0;
            int ch_cashier_printed_promo_no_redeemable_count = 0;
            int ch_machine_printed_cashable_count = 0;
            int ch_machine_printed_promo_no_redeemable_count = 0;
            int ch_cashier_paid_cashable_count = 0;
            int ch_cashier_paid_promo_redeemable_count = 0;
            int ch_machine_played_cashable_count = 0;
            int ch_machine_played_promo_redeemable_count = 0;
            int ch_machine_played_promo_no_redeemable_count = 0;
            int ch_cashier_expired_paid_cashable_count = 0;
            int ch_tickets_swap_chips_count = 0;
            int ch_promo_expired_redeemable_count = 0;
            int ch_promo_expired_no_redeemable_count = 0;
            int ch_promo_expired_cashable_count = 0;

            // Terminal refill and collect amounts, split into cage and cashier. They are written
            // to the struct only in gaming hall mode, and only then does total_cash_in take the
            // cashier collect minus refill.
            Currency ch_refill_amount_to_cage = 0;
            Currency ch_collect_amount_to_cage = 0;
            Currency ch_refill_amount_to_cashier = 0;
            Currency ch_collect_amount_to_cashier = 0;
            SortedDictionary<CurrencyIsoType, decimal> _refill_currency_amount_to_cage;
            SortedDictionary<CurrencyIsoType, decimal> _collect_currency_amount_to_cage;
            SortedDictionary<CurrencyIsoType, decimal> _refill_currency_amount_to_cashier;
            SortedDictionary<CurrencyIsoType, decimal> _collect_currency_amount_to_cashier;
            CageCurrencyType _cage_currency_type;
            // Amounts that CURRENCY_EXCHANGE_TO_NATIONAL_CURRENCY and
            // CURRENCY_EXCHANGE_TO_FOREIGN_CURRENCY rows moved, per currency. Both hold positive
            // initial balances. The balance effect of the same rows is added to or subtracted from
            // _currencies_balance separately.
            SortedDictionary<CurrencyIsoType, decimal> _cash_exchange_to_national_currency;
            SortedDictionary<CurrencyIsoType, decimal> _cash_exchange_to_foreign_currency;

            Currency ch_cash_in_currency_exchange = 0;
            Currency ch_cash_out_currency_exchange = 0;
            Currency ch_card_encode_cash = 0;
            Currency ch_card_encode_credit_card = 0;
            Currency ch_card_print_cash = 0;
            Currency ch_card_print_credit_card = 0;

            // Card2Go sums. Recharges are split by internal/external and by company and read from
            // CM_FINAL_BALANCE. Withdrawals and the replacement price are read from CM_SUB_AMOUNT.
            // Commissions come from CM_SUB_AMOUNT of the split1 recharges only.
            Currency c2go_net_amount_recharge_internal_split1 = 0;
            Currency c2go_net_amount_recharge_internal_split2 = 0;
            Currency c2go_net_amount_recharge_external_split1 = 0;
            Currency c2go_net_amount_recharge_external_split2 = 0;
            Currency c2go_commissions_split1 = 0;
            Currency c2go_commissions_split2 = 0;
            Currency c2go_net_amount_withdrawal_internal = 0;
            Currency c2go_net_amount_withdrawal_external = 0;
            Currency c2go_amount_card_replacement = 0;

            // Both settings are read once here, so a parameter change while the loop runs has no
            // effect on this fill. The TITA and MultiSite parameters, by contrast, are read where
            // they are used, the TITA one once per matching row.
            _register_shortfall_on_deposit = MobileBank.GP_GetRegisterShortfallOnDeposit();
            _gaming_tables_cashier_mode = GeneralParam.GetBoolean("GamingTables", "Cashier.Mode");

            // cm_type is only assigned for sub type 0 rows. The entrance branch and the default
            // branch use it instead of re-reading CM_TYPE.
            CASHIER_MOVEMENT cm_type;
            // Gross and tax holders. _card_taxes collects card deposits, card replacements and
            // card encodes/prints; _company_b_taxes collects the split2 cash-ins. _total_taxes is
            // their sum, computed after the loop, and the three are stored under TOTAL, CARD and
            // COMPANY_B.
            Split_Tax_Amount _total_taxes = new Split_Tax_Amount();
            Split_Tax_Amount _card_taxes = new Split_Tax_Amount();
            Split_Tax_Amount _company_b_taxes = new Split_Tax_Amount();
            Dictionary<Split_Taxes_Amount, Split_Tax_Amount> _split_amount_taxes = new Dictionary<Split_Taxes_Amount, Split_Tax_Amount>();

            // Closing differences per key, from the CASH_CLOSING_SHORT and CASH_CLOSING_OVER rows.
            // Both are stored as the row amount, so the short dictionary holds positive values.
            // The sign is only applied when the same amounts are put into collected_diff.
            SortedDictionary<CurrencyIsoType, decimal> _currency_cash_closing_short = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            SortedDictionary<CurrencyIsoType, decimal> _currency_cash_closing_over = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            // Voided tickets, credit line marker and payback, and buffet sums. After the loop the
            // marker is subtracted from final_balance, and buffet is added to total_cash_in.
            Currency ch_total_machine_ticket_voided = 0;
            Currency ch_total_credit_line_payback = 0;
            Currency ch_total_credit_line_marker = 0;
            Currency ch_buffet_amount = 0;

            // collected and collected_diff are replaced with new empty dictionaries on every call,
            // so any content from an earlier fill is dropped. This method then fills
            // collected_diff from the closing rows and leaves collected empty.
            CashierSessionData.collected = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            CashierSessionData.collected_diff = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());

            // Starts as an empty key. The branches that fill a dictionary build a new
            // CurrencyIsoType before setting IsoCode and Type, so a key object already stored in a
            // sorted dictionary is not modified after insertion, which would otherwise break the
            // comparer's ordering.
            _currencyIsoType = new CurrencyIsoType();
            _currencies_balance = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _fill_in_balance = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _fill_out_balance = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _currency_cash_in = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _currency_cash_in_exchange = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _currency_cash_in_commissions = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _currency_game_profit = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _concepts_currency_input = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _concepts_currency_output = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _customer_entrances_currency = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _currency_cash_in_card_deposit = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _session_transfers_currency_input = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _session_transfers_currency_output = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _refill_currency_amount_to_cage = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _collect_currency_amount_to_cage = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _refill_currency_amount_to_cashier = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _collect_currency_amount_to_cashier = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _cash_exchange_to_national_currency = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());
            _cash_exchange_to_foreign_currency = new SortedDictionary<CurrencyIsoType, decimal>(new CurrencyIsoType.SortComparer());

            // These four struct totals are accumulated with += inside the loop, so they are set to
            // 0 first. Other struct fields that the loop adds to are not reset here and carry the
            // caller's values.
            CashierSessionData.chips_purchase_total = 0;
            CashierSessionData.chips_sale_total = 0;
            CashierSessionData.chips_sale_register_total = 0;
            CashierSessionData.current_card_withdrawal_total = 0;

            // List of CASHIER_MOVEMENT names whose promotion amounts count as cash promos. An
            // empty or missing parameter leaves it empty, so no promotion row adds to cash_promos.
            List<string> _cash_promos = new List<string>();
            string _promos_list;
            _promos_list = GeneralParam.GetString("BralaviaGUI", "CashPromos", string.Empty);

            if (_promos_list != string.Empty)
            {
                // Splits on ';' and drops empty pieces, e.g. "A;;B;" gives ["A","B"]. Entries are
                // not trimmed, so " B" would not match the enum name "B" in the default branch.
                _cash_promos = new List<string>(_promos_list.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
            }

            // Reassigned at the top of every row, so branches that overwrite it (with
            // CM_INITIAL_BALANCE for the chip exchange totals, or 0 for chip denominations in the
            // closing rows) only affect the row being processed.
            decimal _operation_amount;
            _operation_amount = 0;
            // Computed once after the loop from the kiosk cash-in and the tax totals, and used
            // only in result_cashier.
            Currency _total_tax_deductions;

            // An empty array skips the loop entirely. The code after it still runs and writes
            // zero-based totals, except for struct fields it reads back, such as total_commission,
            // which keep whatever the caller set.
            foreach (DataRow _row in CashierMovementsGrouped)
            {
                // The row's net amount for most branches is the sum of both columns, e.g.
                // CM_SUB_AMOUNT 5 and CM_ADD_AMOUNT 0 give 5. Convert.ToDecimal throws on DBNull,
                // so both columns have to be non-null on every row. There is no try/catch here, so
                // one such row aborts the whole fill.
                _operation_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]) + System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                // An unboxing cast to an enum only succeeds when the column holds a boxed value of
                // the enum's underlying type. A column of any other numeric type makes this line
                // throw InvalidCastException for every row.
                _cage_currency_type = (CageCurrencyType)_row["CM_CAGE_CURRENCY_TYPE"];

                // Same unboxing rule: CM_SUB_TYPE has to arrive as a boxed Int32. The comparison
                // uses the three constants declared above.
                switch ((int)_row["CM_SUB_TYPE"]) // Cashier sub type
                {
                    // Rows of this sub type are matched only to keep them out of the default,
                    // which would log them as errors; they add nothing.
                    case SUB_TYPE_CASHDESKDRAW_DEPRECATED:
                        break;

                    // Cashier movements
                    case SUB_TYPE_CASHIER_MOVEMENTS:
                        // Unboxed from CM_TYPE, so that column has to hold the enum's underlying
                        // type. Several inner switches read and unbox CM_TYPE again, which yields
                        // the same value.
                        cm_type = (CASHIER_MOVEMENT)_row["CM_TYPE"];

                        // MovementsWithoutActions is defined outside this method. Rows for which
                        // it returns true skip the whole type switch and add nothing to any total.
                        if (MovementsWithoutActions(cm_type))
                        {
                            break;
                        }

                        switch (cm_type)
                        {
                            // These types are matched only so they do not reach the default
                            // branch, which would log them as unknown types. They contribute no
                            // amount.
                            case CASHIER_MOVEMENT.MB_CASH_IN:
                            case CASHIER_MOVEMENT.CHIPS_SALE_REMAINING_AMOUNT:
                            case CASHIER_MOVEMENT.CHIPS_SALE_CONSUMED_REMAINING_AMOUNT:
                            case CASHIER_MOVEMENT.ACCOUNT_ADD_BLACKLIST:
                            case CASHIER_MOVEMENT.ACCOUNT_REMOVE_BLACKLIST:
                            case CASHIER_MOVEMENT.CARD_ENCODE_FREE:
                            case CASHIER_MOVEMENT.NEW_CARD_NUMBER_ASSIGNED:
                                break;

                            // The prize-in-kind gross and taxes go straight into struct fields
                            // with +=. These fields are not reset in this method, so they add onto
                            // the caller's values. The unr_k1/unr_k2 tax fields are later added
                            // into total_tax1..3.
                            case CASHIER_MOVEMENT.PRIZE_IN_KIND1_GROSS:
                                CashierSessionData.unr_k1_gross += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZE_IN_KIND1_TAX1:
                                CashierSessionData.unr_k1_tax1 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZE_IN_KIND1_TAX2:
                                CashierSessionData.unr_k1_tax2 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZE_IN_KIND1_TAX3:
                                CashierSessionData.unr_k1_tax3 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZE_IN_KIND2_GROSS:
                                CashierSessionData.unr_k2_gross += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_IN_KIND2_TAX1:
                                CashierSessionData.unr_k2_tax1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_IN_KIND2_TAX2:
                                CashierSessionData.unr_k2_tax2 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_IN_KIND2_TAX3:
                                CashierSessionData.unr_k2_tax3 += _operation_amount;
                                break;

                            // The ure_* fields are summed here but not read again in this method.
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_GROSS:
                                CashierSessionData.ure_k1_gross += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_TAX1:
                                CashierSessionData.ure_k1_tax1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_TAX2:
                                CashierSessionData.ure_k1_tax2 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND1_TAX3:
                                CashierSessionData.ure_k1_tax3 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_GROSS:
                                CashierSessionData.ure_k2_gross += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_TAX1:
                                CashierSessionData.ure_k2_tax1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_TAX2:
                                CashierSessionData.ure_k2_tax2 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PRIZE_RE_IN_KIND2_TAX3:
                                CashierSessionData.ure_k2_tax3 += _operation_amount;
                                break;

                            // Promotion taxes are kept apart during the loop and folded into
                            // ch_tax_1..3 after it. From there they reduce prize_payment and feed
                            // prize_taxes and total_tax1..3.
                            case CASHIER_MOVEMENT.PROMOTION_REDEEMABLE_FEDERAL_TAX:
                                CashierSessionData.prize_taxes_1_pr_re += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PROMOTION_REDEEMABLE_STATE_TAX:
                                CashierSessionData.prize_taxes_2_pr_re += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.PROMOTION_REDEEMABLE_COUNCIL_TAX:
                                CashierSessionData.prize_taxes_3_pr_re += _operation_amount;
                                break;
                            // The opening amount is split by currency. An empty ISO code, which is
                            // what DBNull.ToString() returns, and the main currency both count
                            // into ch_opening_amount, which becomes part of deposits. Any other
                            // code goes to the foreign balance and to fill_in_balance.
                            case CASHIER_MOVEMENT.OPEN_SESSION:
                            case CASHIER_MOVEMENT.REOPEN_CASHIER:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_opening_amount += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                // At opening, a chip row keeps the chip code as IsoCode and gets
                                // Type CASINOCHIP. The FILLER_IN branch instead maps chips to the
                                // main currency with CASINO_CHIP_RE, so the two movements put
                                // chips under different keys.
                                if (_nationalCurrency == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }

                                // Currency balance or Chips
                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_fill_in_balance.ContainsKey(_currencyIsoType))
                                {
                                    _fill_in_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _fill_in_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;
                            // Only main-currency cash (empty or main code, and a cage currency
                            // type that is not chips) counts into ch_filler_in. For example, a
                            // main-currency row whose cage type is chips skips this total and is
                            // keyed by FeatureChips.ConvertToCurrencyExchangeType instead.
                            case CASHIER_MOVEMENT.FILLER_IN:
                            case CASHIER_MOVEMENT.FILLER_IN_CLOSING_STOCK:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                if ((_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                    && !FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    ch_filler_in += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                // The chip code test comes before the cage type test, so a row
                                // with the chip code always gets the main currency with
                                // CASINO_CHIP_RE, whatever its cage type.
                                if (_nationalCurrency == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                }
                                else if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }

                                if (_fill_in_balance.ContainsKey(_currencyIsoType))
                                {
                                    _fill_in_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _fill_in_balance.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;
                            // Filler out builds the key first and only then decides if it is plain
                            // main-currency cash. A main-currency check or card withdrawal
                            // therefore goes to the per-key dictionaries rather than to
                            // ch_filler_out, which only receives the CURRENCY type of the main
                            // currency.
                            case CASHIER_MOVEMENT.FILLER_OUT:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                // The double cast first unboxes the decimal column and then
                                // truncates to int, so the column has to hold a decimal. A
                                // denomination of -2 gives CHECK and -1 gives CARD; any other
                                // value keeps CURRENCY.
                                switch ((int)(decimal)_row["CM_CURRENCY_DENOMINATION"])
                                {
                                    case DENOMINATION_CHECK:
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        break;
                                    case DENOMINATION_BANK_CARD:
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                }

                                // This branch tests FeatureChips.IsChipsType, while the other
                                // branches test IsCageCurrencyTypeChips. When it is true it
                                // replaces the CHECK or CARD type set by the denomination.
                                if (FeatureChips.IsChipsType(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }

                                if ((_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                    && _currencyIsoType.Type == CurrencyExchangeType.CURRENCY)
                                {
                                    ch_filler_out += _operation_amount;
                                    break;
                                }

                                // Runs after the main-currency check above, so a chip-code row is
                                // never counted as plain filler out. It is moved to the main
                                // currency with CASINO_CHIP_RE before it is added to both
                                // dictionaries.
                                if (_nationalCurrency == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                }

                                if (_fill_out_balance.ContainsKey(_currencyIsoType))
                                {
                                    _fill_out_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _fill_out_balance.Add(_currencyIsoType, _operation_amount);
                                }

                                // Withdrawals are stored positive in fill_out_balance but
                                // subtracted from the running balance. A first withdrawal of 50
                                // for a new key gives a balance entry of -50.
                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                }

                                // Card withdrawals also add to current_card_withdrawal_total,
                                // which this method reset to 0 before the loop. This is skipped
                                // when Misc.IsVoucherModeTV() is true.
                                if (_currencyIsoType.Type == CurrencyExchangeType.CARD && !Misc.IsVoucherModeTV())
                                {
                                    CashierSessionData.current_card_withdrawal_total += _operation_amount;
                                }
                                break;
                            // Check withdrawals always use the CHECK type and keep the row's ISO
                            // code, even for the main currency, so they never reach ch_filler_out
                            // or withdraws.
                            case CASHIER_MOVEMENT.FILLER_OUT_CHECK:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                if (_fill_out_balance.ContainsKey(_currencyIsoType))
                                {
                                    _fill_out_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _fill_out_balance.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                }
                                break;
                            // Points turned into redeemable cash-in count both in the split total
                            // and in their own sum, so points_as_cashin_only_a is included in
                            // a_total_in and not added to it a second time.
                            case CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE_AS_CASHIN_SPLIT1:
                                ch_split1 += _operation_amount;
                                ch_points_as_cashin_split1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.SPLIT_CONCEPT:
                                ch_split_concept += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE_AS_CASHIN_SPLIT2:
                                ch_split2 += _operation_amount;
                                ch_points_as_cashin_split2 += _operation_amount;
                                break;
                            // The prize variant goes to ch_prize_gross and so into prize_payment,
                            // rather than into a split total.
                            case CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE_AS_CASHIN_PRIZE:
                                ch_prize_gross += _operation_amount;
                                ch_points_as_cashin_prize += _operation_amount;
                                break;
                            // Plain CASH_IN and CASH_OUT rows add nothing. The money they stand
                            // for is counted through the split, devolution and prize types listed
                            // around them.
                            case CASHIER_MOVEMENT.CASH_IN:
                                break;
                            case CASHIER_MOVEMENT.CASH_OUT:
                                break;
                            // Chip sale devolutions for TITO count as split1 devolutions and end
                            // up in a_total_dev and in total_cash_out.
                            case CASHIER_MOVEMENT.DEV_SPLIT1:
                            case CASHIER_MOVEMENT.CHIPS_SALE_DEVOLUTION_FOR_TITO:
                                ch_devolutions_split1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.DEV_SPLIT2:
                                ch_devolutions_split2 += _operation_amount;
                                break;
                            // Cancellations are kept apart from devolutions. a_total_dev and
                            // b_total_dev include them, and the CancellationAsUndoOperation
                            // parameter later removes them from both the in and the dev side.
                            case CASHIER_MOVEMENT.CANCEL_SPLIT1:
                                ch_cancelations_split1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.CANCEL_SPLIT2:
                                ch_cancelations_split2 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.NA_CASH_IN_SPLIT1:
                                ch_split1 += _operation_amount;
                                break;
                            case CASHIER_MOVEMENT.CASH_IN_SPLIT1:
                            case CASHIER_MOVEMENT.MB_CASH_IN_SPLIT1:
                                ch_split1 += _operation_amount;
                                break;
                            // Moves the amount from split1 into the cash desk draw participation.
                            // For example, split1 100 and participation 10 give a_total_in 90 and
                            // participation_in_draw 10. total_cash_in adds both back, so it is
                            // unchanged, while cash_net_only_a adds the participation separately.
                            case CASHIER_MOVEMENT.PARTICIPATION_IN_CASHDESK_DRAW:
                                ch_split1 -= _operation_amount; //Leftover concept transfer to cashdesk draw
                                ch_part_cashdesk_draw += _operation_amount;
                                break;
                            // This type reads CM_INITIAL_BALANCE instead of the sub plus add
                            // amount.
                            case CASHIER_MOVEMENT.BILL_IN_EXCHANGE_DUAL_CURRENCY:
                                ch_split1 += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                break;

                            // Split #2
                            case CASHIER_MOVEMENT.CASH_IN_SPLIT2:
                            case CASHIER_MOVEMENT.MB_CASH_IN_SPLIT2:
                            case CASHIER_MOVEMENT.NA_CASH_IN_SPLIT2:
                                ch_split2 += _operation_amount;
                                _company_b_taxes.GrossAmount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                if (_row["CM_AUX_AMOUNT"] != System.DBNull.Value)
                                {
                                    _company_b_taxes.Tax += System.Convert.ToDecimal(_row["CM_AUX_AMOUNT"]);
                                }
                                break;

                            // Card deposits of both companies and their undo types all add to
                            // cards_usage and to the card taxes. The inner switch then routes the
                            // same amount to the per-instrument split sums and sets the key's
                            // Type.
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN:
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CHECK:
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CURRENCY_EXCHANGE:
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_CREDIT:
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_DEBIT:
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_GENERIC:
                            // Split #2
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CHECK:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CURRENCY_EXCHANGE:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_CREDIT:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_DEBIT:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_GENERIC:
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_UNDO:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_UNDO:
                                ch_cards_usage += _operation_amount;

                                _card_taxes.GrossAmount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                if (_row["CM_AUX_AMOUNT"] != System.DBNull.Value)
                                {
                                    _card_taxes.Tax += System.Convert.ToDecimal(_row["CM_AUX_AMOUNT"]);
                                }

                                // The direct string cast throws InvalidCastException when the ISO
                                // column is DBNull, unlike the ToString() used in the opening and
                                // filler branches, which turns DBNull into an empty string. Rows
                                // of these types therefore need a non-null ISO code.
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;

                                switch ((CASHIER_MOVEMENT)_row["CM_TYPE"])
                                {
                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN:
                                        ch_devolutions_split1_currency += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        break;

                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CHECK:
                                        ch_devolutions_split1_check += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        break;

                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CURRENCY_EXCHANGE:
                                        ch_devolutions_split1_currency_exchange += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        break;

                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_CREDIT:
                                        ch_devolutions_split1_card_credit += _operation_amount;
                                        ch_card_sales_split1 += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;

                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_DEBIT:
                                        ch_devolutions_split1_card_debit += _operation_amount;
                                        ch_card_sales_split1 += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_GENERIC:
                                        ch_card_sales_split1 += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                    // An undo is added to card sales but subtracted from the bank
                                    // card split. An undo row of -30 gives card sales -30 and bank
                                    // card split1 +30. Both sums are part of
                                    // bank_card_amount_only_a, so the two cancel out there.
                                    case CASHIER_MOVEMENT.CARD_DEPOSIT_IN_CARD_UNDO:
                                        ch_card_sales_split1 += _operation_amount;
                                        ch_bank_card_split1 += -_operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_UNDO:
                                        ch_devolutions_split2_generic += _operation_amount;
                                        ch_bank_card_split2 += -_operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                    // Split #2
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN:
                                        ch_devolutions_split2_currency += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        break;

                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CHECK:
                                        ch_devolutions_split2_check += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        break;

                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CURRENCY_EXCHANGE:
                                        ch_devolutions_split2_currency_exchange += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        break;

                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_CREDIT:
                                        ch_devolutions_split2_card_credit += _operation_amount;
                                        ch_devolutions_split2_generic += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;

                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_DEBIT:
                                        ch_devolutions_split2_card_debit += _operation_amount;
                                        ch_devolutions_split2_generic += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;

                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_IN_CARD_GENERIC:
                                        ch_devolutions_split2_generic += _operation_amount;
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                }

                                // When the key is already present, the amount is added and the
                                // branch ends. The zero balance entry below is therefore only
                                // considered on the first deposit row for a key.
                                if (_currency_cash_in_card_deposit.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_card_deposit[_currencyIsoType] += _operation_amount;
                                    break;
                                }

                                _currency_cash_in_card_deposit.Add(_currencyIsoType, _operation_amount);

                                // Adds a zero entry so a foreign currency or card key used for
                                // deposits shows in the balance list. Main-currency keys are not
                                // added, and the deposit amount itself is never put into
                                // _currencies_balance by this branch.
                                if (!_currencies_balance.ContainsKey(_currencyIsoType) && _currencyIsoType.IsoCode != _main_currency)
                                {
                                    _currencies_balance.Add(_currencyIsoType, 0);
                                }

                                break;

                            // Card deposit refunds of company A count into refund_cards_usage and
                            // a_refund_cards_usage. The company B case below uses
                            // b_refund_cards_usage.
                            case CASHIER_MOVEMENT.CARD_DEPOSIT_OUT:
                                ch_not_redeemable_out += _operation_amount;
                                ch_craditcard_out += _operation_amount;
                                break;

                            // Split #2
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_DEPOSIT_OUT:
                                ch_not_redeemable_out += _operation_amount;
                                ch_craditcard_out_b += _operation_amount;
                                break;

                            // Card replacements keep the commission apart from the price:
                            // CM_SUB_AMOUNT is the commission and CM_ADD_AMOUNT minus it is the
                            // net. For example, add 20 and sub 2 put 18 into cards_usage, the card
                            // taxes and the card deposit dictionary, and 2 into the commission
                            // sums.
                            case CASHIER_MOVEMENT.CARD_REPLACEMENT:
                            case CASHIER_MOVEMENT.CARD_REPLACEMENT_CHECK:
                            case CASHIER_MOVEMENT.CARD_REPLACEMENT_CARD_CREDIT:
                            case CASHIER_MOVEMENT.CARD_REPLACEMENT_CARD_DEBIT:
                            case CASHIER_MOVEMENT.CARD_REPLACEMENT_CARD_GENERIC:
                            // Split #2
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CHECK:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CARD_CREDIT:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CARD_DEBIT:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CARD_GENERIC:
                            case CASHIER_MOVEMENT.CARD_ASSOCIATE:
                                decimal _sub_amount;
                                _sub_amount = 0;
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;

                                // The case decides which devolution or sales sum gets the net, the
                                // key's Type, and which commission sum gets CM_SUB_AMOUNT. The
                                // cash and associate types set no commission sum of their own,
                                // although the commission still goes to
                                // _currency_cash_in_commissions below.
                                switch ((CASHIER_MOVEMENT)_row["CM_TYPE"])
                                {
                                    case CASHIER_MOVEMENT.CARD_REPLACEMENT:
                                    case CASHIER_MOVEMENT.CARD_ASSOCIATE:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split1_currency += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        break;
                                    case CASHIER_MOVEMENT.CARD_REPLACEMENT_CHECK:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split1_check += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        ch_check_exchange_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.CARD_REPLACEMENT_CARD_CREDIT:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split1_card_credit += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        ch_card_sales_split1 += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_credit_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.CARD_REPLACEMENT_CARD_DEBIT:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split1_card_debit += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        ch_card_sales_split1 += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_debit_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.CARD_REPLACEMENT_CARD_GENERIC:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_card_sales_split1 += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split2_currency += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CHECK:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split2_check += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        ch_check_exchange_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CARD_CREDIT:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split2_card_credit += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        ch_devolutions_split2_generic += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_credit_card_commissions_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CARD_DEBIT:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split2_card_debit += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        ch_devolutions_split2_generic += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_debit_card_commissions_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT_CARD_GENERIC:
                                        _sub_amount = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split2_generic += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_bank_card_commissions_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                }
                                ch_cards_usage += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);

                                _card_taxes.GrossAmount += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                if (_row["CM_AUX_AMOUNT"] != System.DBNull.Value)
                                {
                                    _card_taxes.Tax += System.Convert.ToDecimal(_row["CM_AUX_AMOUNT"]);
                                }

                                if (_currency_cash_in_card_deposit.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_card_deposit[_currencyIsoType] += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount);
                                }
                                else
                                {
                                    _currency_cash_in_card_deposit.Add(_currencyIsoType, (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount));
                                }

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }

                                // The plain cash replacement and associate types of either company
                                // are kept out of _currencies_balance. For the others the balance
                                // gets the operation amount minus the commission, which equals
                                // CM_ADD_AMOUNT: with add 20 and sub 2 the operation amount is 22,
                                // so 20 is added here while cards_usage got 18.
                                if (((CASHIER_MOVEMENT)_row["CM_TYPE"] != CASHIER_MOVEMENT.CARD_REPLACEMENT)
                                    && ((CASHIER_MOVEMENT)_row["CM_TYPE"] != CASHIER_MOVEMENT.CARD_ASSOCIATE)
                                    && ((CASHIER_MOVEMENT)_row["CM_TYPE"] != CASHIER_MOVEMENT.COMPANY_B_CARD_REPLACEMENT))
                                {
                                    if (_currencies_balance.ContainsKey(_currencyIsoType))
                                    {
                                        _currencies_balance[_currencyIsoType] += _operation_amount - _sub_amount;
                                    }
                                    else
                                    {
                                        _currencies_balance.Add(_currencyIsoType, _operation_amount - _sub_amount);
                                    }
                                }

                                // The gross CM_ADD_AMOUNT goes to _currency_cash_in, so with add
                                // 20 and sub 2 it gets 20.
                                if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]));
                                }

                                break;

                            // Card encode and print. Only the company A cash, credit card,
                            // CARD_ENCODE and CARD_PRINT types set a commission and a Type in the
                            // switch below. For the other listed types _sub_amount_rec stays 0 and
                            // the key keeps the Type a new CurrencyIsoType starts with.
                            case CASHIER_MOVEMENT.CARD_ENCODE_CASH:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_ENCODE_CASH:
                            case CASHIER_MOVEMENT.CARD_ENCODE_CREDIT_CARD:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_ENCODE_CC:
                            case CASHIER_MOVEMENT.CARD_ENCODE:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_ENCODE:
                            case CASHIER_MOVEMENT.CARD_ENCODE_CHECK:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_ENCODE_CHECK:
                            case CASHIER_MOVEMENT.CARD_ENCODE_CREDITLINE:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_ENCODE_CREDITLINE:
                            case CASHIER_MOVEMENT.CARD_PRINT_CASH:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_PRINT_CASH:
                            case CASHIER_MOVEMENT.CARD_PRINT_CREDIT_CARD:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_PRINT_CC:
                            case CASHIER_MOVEMENT.CARD_PRINT:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_PRINT:
                            case CASHIER_MOVEMENT.CARD_PRINT_CHECK:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_PRINT_CHECK:
                            case CASHIER_MOVEMENT.CARD_PRINT_CREDITLINE:
                            case CASHIER_MOVEMENT.COMPANY_B_CARD_PRINT_CREDITLINE:

                                decimal _sub_amount_rec;
                                _sub_amount_rec = 0;
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;

                                switch ((CASHIER_MOVEMENT)_row["CM_TYPE"])
                                {
                                    case CASHIER_MOVEMENT.CARD_ENCODE_CASH:
                                    case CASHIER_MOVEMENT.CARD_ENCODE:
                                        _sub_amount_rec = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        // The cash net of an encode is add minus commission. With
                                        // add 10 and sub 1, card_encode later gets 9, and
                                        // total_cash_in counts the 9 through ch_card_encode_cash.
                                        ch_card_encode_cash += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        break;

                                    case CASHIER_MOVEMENT.CARD_PRINT_CASH:
                                    case CASHIER_MOVEMENT.CARD_PRINT:
                                        _sub_amount_rec = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                        ch_card_print_cash += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        break;

                                    case CASHIER_MOVEMENT.CARD_ENCODE_CREDIT_CARD:
                                        _sub_amount_rec = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split1_card_credit += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        ch_card_sales_split1 += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_card_encode_credit_card += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_credit_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                    case CASHIER_MOVEMENT.CARD_PRINT_CREDIT_CARD:
                                        _sub_amount_rec = System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_devolutions_split1_card_credit += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        ch_card_sales_split1 += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        ch_card_print_credit_card += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_credit_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                }

                                // Unlike the replacement branch, the tax column is not read here,
                                // so encodes only add to the card taxes' gross.
                                _card_taxes.GrossAmount += (System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]) - _sub_amount_rec);

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }

                                // The plain CARD_ENCODE, CARD_PRINT and their company B twins are
                                // kept out of _currencies_balance. Every other listed type adds
                                // CM_ADD_AMOUNT (the operation amount minus the commission) to it.
                                if (!((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CARD_ENCODE
                                    || (CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.COMPANY_B_CARD_ENCODE
                                    || (CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CARD_PRINT
                                    || (CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.COMPANY_B_CARD_PRINT))
                                {
                                    if (_currencies_balance.ContainsKey(_currencyIsoType))
                                    {
                                        _currencies_balance[_currencyIsoType] += _operation_amount - _sub_amount_rec;
                                    }
                                    else
                                    {
                                        _currencies_balance.Add(_currencyIsoType, _operation_amount - _sub_amount_rec);
                                    }
                                }
                                break;

                            // Non-redeemable credits from cash, mobile bank, NA sources and points
                            // are summed into promo_nr. They take no part in the cash in, cash out
                            // or balance totals.
                            case CASHIER_MOVEMENT.PROMOTION_NOT_REDEEMABLE:
                            case CASHIER_MOVEMENT.CASH_IN_COVER_COUPON:
                            case CASHIER_MOVEMENT.MB_CASH_IN_NOT_REDEEMABLE:
                            case CASHIER_MOVEMENT.MB_CASH_IN_COVER_COUPON:
                            case CASHIER_MOVEMENT.NA_CASH_IN_NOT_REDEEMABLE:
                            case CASHIER_MOVEMENT.NA_CASH_IN_COVER_COUPON:
                            case CASHIER_MOVEMENT.POINTS_TO_NOT_REDEEMABLE:
                                ch_not_redeemable_in += _operation_amount;
                                break;

                            // Cancelled promotions and expirations below only feed their own
                            // report fields; none of them enters total_cash_in, total_cash_out or
                            // the balances.
                            case CASHIER_MOVEMENT.CANCEL_NOT_REDEEMABLE:
                            case CASHIER_MOVEMENT.PROMO_CANCEL:
                                ch_no_redeemable_promotion_cancelled += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.CANCEL_PROMOTION_REDEEMABLE:
                                ch_redeemable_promotion_cancelled += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.REDEEMABLE_DEV_EXPIRED:
                                ch_redeemable_dev_expired += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.REDEEMABLE_PRIZE_EXPIRED:
                                ch_redeemable_prize_expired += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.NOT_REDEEMABLE_EXPIRED:
                                ch_promotion_expired += _operation_amount;
                                break;

                            // Promotional credits are matched only to keep them out of the error
                            // log; they add nothing.
                            case CASHIER_MOVEMENT.PROMO_CREDITS:
                                break;

                            case CASHIER_MOVEMENT.POINTS_TO_REDEEMABLE:
                            case CASHIER_MOVEMENT.PROMOTION_REDEEMABLE:
                                ch_promotion_redeemable += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PROMO_TO_REDEEMABLE:
                                ch_promotion_transfer_to_redeemable += _operation_amount;
                                break;

                            // The prize, W2G and 1042S variants of a tax level all share one sum.
                            // The sum is later increased by the promotion redeemable tax of the
                            // same level and subtracted from the prize payment.
                            case CASHIER_MOVEMENT.TAX_ON_PRIZE1:
                            case CASHIER_MOVEMENT.TAX_W2G1:
                            case CASHIER_MOVEMENT.TAX_1042S1:
                                ch_tax_1 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.TAX_ON_PRIZE2:
                            case CASHIER_MOVEMENT.TAX_W2G2:
                            case CASHIER_MOVEMENT.TAX_1042S2:
                                ch_tax_2 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.TAX_ON_PRIZE3:
                            case CASHIER_MOVEMENT.TAX_W2G3:
                            case CASHIER_MOVEMENT.TAX_1042S3:
                                ch_tax_3 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.TAX_RETURNING_ON_PRIZE_COUPON:
                                ch_tax_return_on_prize_coupon += _operation_amount;
                                break;

                            // Rounding adds into total_cash_out. In TV voucher mode it is also
                            // subtracted from final_balance_only_a.
                            case CASHIER_MOVEMENT.DECIMAL_ROUNDING:
                                ch_decimal_rounding += _operation_amount;
                                break;

                            // Service charges land in service_charge_b unless the type names
                            // company A, in which case they land in service_charge_a. Both kinds
                            // add to the combined service_charge that total_cash_in includes.
                            case CASHIER_MOVEMENT.SERVICE_CHARGE:
                            case CASHIER_MOVEMENT.SERVICE_CHARGE_GAMING_TABLE:
                                ch_service_charge += _operation_amount;
                                ch_service_charge_b += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.SERVICE_CHARGE_ON_COMPANY_A:
                            case CASHIER_MOVEMENT.SERVICE_CHARGE_GAMING_TABLE_ON_COMPANY_A:
                                ch_service_charge += _operation_amount;
                                ch_service_charge_a += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZES:
                                ch_prize_gross += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.PRIZE_DRAW_GROSS_OTHER:
                                ch_prize_gross_other += _operation_amount;
                                break;

                            // Automatic and manual handpays both add to the TITO handpay hold and
                            // to handpay_payment. Their cancellations are kept in a separate sum.
                            case CASHIER_MOVEMENT.HANDPAY:
                            case CASHIER_MOVEMENT.MANUAL_HANDPAY:
                                ch_handpay_manual_hold += _operation_amount;
                                ch_handpay_payment += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.HANDPAY_CANCELLATION:
                            case CASHIER_MOVEMENT.MANUAL_HANDPAY_CANCELLATION:
                                ch_manual_handpay_canceled += _operation_amount;
                                break;

                            // Payment orders are added back after total_in_cashier when cash_net
                            // and cash_net_only_a are computed.
                            case CASHIER_MOVEMENT.CHECK_PAYMENT:
                                ch_payment_orders += _operation_amount;
                                break;

                            // The chip key uses the row's ISO code with Type CASINO_CHIP_RE unless
                            // the cage currency type is a chip type, in which case FeatureChips
                            // converts it. Purchases add to chips_purchase_total and increase the
                            // balance of that key.
                            case CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL:
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }

                                if (_chips_purchase.ContainsKey(_currencyIsoType))
                                {
                                    _chips_purchase[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _chips_purchase.Add(_currencyIsoType, _operation_amount);
                                }

                                CashierSessionData.chips_purchase_total += _operation_amount;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }

                                break;

                            // The exchange variant reads CM_INITIAL_BALANCE instead of the sub
                            // plus add amount. Unlike CHIPS_PURCHASE_TOTAL it does not add to
                            // chips_purchase_total.
                            case CASHIER_MOVEMENT.CHIPS_PURCHASE_TOTAL_EXCHANGE:
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                _operation_amount = System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }
                                if (_chips_purchase.ContainsKey(_currencyIsoType))
                                {
                                    _chips_purchase[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _chips_purchase.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_chips_purchase.ContainsKey(_currencyIsoType))
                                {
                                    _chips_purchase[_currencyIsoType] += _operation_amount;
                                }
                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            // Every chip sale total adds to chips_sale_total_temp, which is not
                            // reset in this method. The amount reaches chips_sale and the balance
                            // only outside gaming tables cashier mode.
                            case CASHIER_MOVEMENT.CHIPS_SALE_TOTAL:

                                CashierSessionData.chips_sale_total_temp += _operation_amount;

                                // In cashier mode the key is still created with 0 in chips_sale
                                // and in the balance, so it is listed even though the amount is
                                // counted through CHIPS_SALE_REGISTER_TOTAL.
                                if (_gaming_tables_cashier_mode)
                                {
                                    // Total amount to zero, this value is included on CASHIER_MOVEMENT.CHIPS_SALE_REGISTER_TOTAL
                                    _currencyIsoType = new CurrencyIsoType();
                                    _currencyIsoType.IsoCode = (string)_row["CM_CURRENCY_ISO_CODE"];
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                    if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                    {
                                        _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                    }
                                    if (_chips_sale.ContainsKey(_currencyIsoType))
                                    {
                                        _chips_sale[_currencyIsoType] += 0;
                                    }
                                    else
                                    {
                                        _chips_sale.Add(_currencyIsoType, 0);
                                    }

                                    CashierSessionData.chips_sale_total += 0;

                                    if (_currencies_balance.ContainsKey(_currencyIsoType))
                                    {
                                        _currencies_balance[_currencyIsoType] += 0;
                                    }
                                    else
                                    {
                                        _currencies_balance.Add(_currencyIsoType, 0);
                                    }
                                }
                                else
                                {
                                    _currencyIsoType = new CurrencyIsoType();
                                    _currencyIsoType.IsoCode = (string)_row["CM_CURRENCY_ISO_CODE"];
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                    if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                    {
                                        _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                    }
                                    if (_chips_sale.ContainsKey(_currencyIsoType))
                                    {
                                        _chips_sale[_currencyIsoType] += _operation_amount;
                                    }
                                    else
                                    {
                                        _chips_sale.Add(_currencyIsoType, _operation_amount);
                                    }

                                    // Sales are stored positive in chips_sale but subtracted from
                                    // the balance. A sale of 200 for a new key gives a balance
                                    // entry of -200.
                                    CashierSessionData.chips_sale_total += _operation_amount;

                                    if (_currencies_balance.ContainsKey(_currencyIsoType))
                                    {
                                        _currencies_balance[_currencyIsoType] -= _operation_amount;
                                    }
                                    else
                                    {
                                        _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                    }

                                }

                                break;

                            // Reads CM_INITIAL_BALANCE and, unlike CHIPS_SALE_TOTAL, updates
                            // chips_sale, chips_sale_total and the balance whatever the cashier
                            // mode is.
                            case CASHIER_MOVEMENT.CHIPS_SALE_TOTAL_EXCHANGE:
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                _operation_amount = System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }
                                if (_chips_sale.ContainsKey(_currencyIsoType))
                                {
                                    _chips_sale[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _chips_sale.Add(_currencyIsoType, _operation_amount);
                                }

                                CashierSessionData.chips_sale_total += _operation_amount;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                }
                                break;

                            // A currency exchange row uses four columns. For example,
                            // CM_INITIAL_BALANCE 100, CM_FINAL_BALANCE 85, CM_SUB_AMOUNT 3 and
                            // CM_ADD_AMOUNT 88 give exchange amount +85, balance +100, commission
                            // +3, cash in +100 and, for a foreign currency only, cash in exchange
                            // +88.
                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_EXCHANGE_SPLIT1:
                                ch_currency_exchange_amount_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }
                                // Both company types share the amount sum above, but the
                                // commission goes to split1 only for the company A type; the
                                // company B type adds it to split2.
                                if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CURRENCY_EXCHANGE_SPLIT1)
                                {
                                    ch_currency_exchange_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    ch_currency_exchange_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }
                                if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                // The exchange into the main currency stops here, so
                                // _currency_cash_in_exchange only ever lists foreign keys. The
                                // gross and the commission were already recorded above.
                                if (_main_currency == _currencyIsoType.IsoCode)
                                {
                                    break;
                                }

                                if (_currency_cash_in_exchange.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_exchange[_currencyIsoType] += _operation_amount - System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_exchange.Add(_currencyIsoType, _operation_amount - System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }
                                break;
                            // Exchange to the national currency adds the foreign amount to the
                            // balance and to currency_exchange_cash_in. Its commission always goes
                            // to the split1 sum, and it does not fill the per-key cash in or
                            // commission dictionaries.
                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_TO_NATIONAL_CURRENCY:
                                ch_currency_exchange_amount_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                ch_currency_exchange_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);

                                if (_cash_exchange_to_national_currency.ContainsKey(_currencyIsoType))
                                {
                                    _cash_exchange_to_national_currency[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _cash_exchange_to_national_currency.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }
                                break;

                            case CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT1:
                            case CASHIER_MOVEMENT.C2GO_CASH_IN_EXTERNAL_SPLIT1:
                            case CASHIER_MOVEMENT.C2GO_CASH_OUT_INTERNAL:
                            case CASHIER_MOVEMENT.C2GO_CASH_OUT_EXTERNAL:
                            case CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT2:
                            case CASHIER_MOVEMENT.C2GO_CASH_IN_EXTERNAL_SPLIT2:
                            case CASHIER_MOVEMENT.C2GO_REPLACEMENT_CARD_PRICE:
                                // Card2Go rows all use the CARD2GO type with the row's ISO code as
                                // key.
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CARD2GO;
                                // The zero entry is needed because the switch below updates the
                                // balance with the indexer, and reading a missing key through the
                                // indexer of a SortedDictionary throws KeyNotFoundException.
                                if (!_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance.Add(_currencyIsoType, 0);
                                }

                                switch ((CASHIER_MOVEMENT)_row["CM_TYPE"])
                                {
                                    // External and internal split1 recharges add the net to their
                                    // sums, the gross initial balance to the balance, and the
                                    // commission to c2go_commissions_split1. The split2 recharges
                                    // only add their net amount.
                                    case CASHIER_MOVEMENT.C2GO_CASH_IN_EXTERNAL_SPLIT1:
                                        c2go_net_amount_recharge_external_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                        c2go_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                    case CASHIER_MOVEMENT.C2GO_CASH_IN_EXTERNAL_SPLIT2:
                                        c2go_net_amount_recharge_external_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        break;

                                    case CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT1:
                                        c2go_net_amount_recharge_internal_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                        c2go_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                    case CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT2:
                                        c2go_net_amount_recharge_internal_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        break;

                                    // Withdrawals reduce the CARD2GO balance by CM_SUB_AMOUNT. For
                                    // example, a balance of 150 after recharges and a withdrawal
                                    // of 40 leave 110.
                                    case CASHIER_MOVEMENT.C2GO_CASH_OUT_EXTERNAL:
                                        c2go_net_amount_withdrawal_external += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        _currencies_balance[_currencyIsoType] -= System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                    case CASHIER_MOVEMENT.C2GO_CASH_OUT_INTERNAL:
                                        c2go_net_amount_withdrawal_internal += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        _currencies_balance[_currencyIsoType] -= System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                    case CASHIER_MOVEMENT.C2GO_REPLACEMENT_CARD_PRICE:
                                        c2go_amount_card_replacement += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                }
                                // only recharges with money, not bank card
                                if ((((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.C2GO_CASH_IN_EXTERNAL_SPLIT1)
                                    || ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.C2GO_CASH_IN_INTERNAL_SPLIT1)))
                                {
                                    if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                    {
                                        _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                    }
                                    else
                                    {
                                        _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                    }

                                    if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                    {
                                        _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                    }
                                    else
                                    {
                                        _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                    }
                                }

                                break;

                            // The mirror of the exchange to national currency: the amount leaves
                            // the balance of the row's currency and is stored positive in
                            // currency_exchange_cash_out. Its commission also goes to the split1
                            // sum.
                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_TO_FOREIGN_CURRENCY:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                ch_currency_exchange_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);

                                if (_cash_exchange_to_foreign_currency.ContainsKey(_currencyIsoType))
                                {
                                    _cash_exchange_to_foreign_currency[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _cash_exchange_to_foreign_currency.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }
                                break;

                            // The amount-in sum is reduced by the change given back. For example,
                            // in 100 with change 15 gives cash_in_currency_exchange 85, which
                            // cash_net then adds.
                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_AMOUNT_IN:
                                ch_cash_in_currency_exchange += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_AMOUNT_IN_CHANGE:
                                ch_cash_in_currency_exchange -= _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_AMOUNT_OUT:
                                ch_cash_out_currency_exchange += _operation_amount;
                                break;

                            // Bank card exchanges of both companies and credit line paybacks by
                            // card share this branch. The inner switch places the commission and
                            // the credit or debit amount; every type in the group then adds
                            // CM_FINAL_BALANCE to ch_bank_card_split1.
                            case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CARD_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT1:
                            case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_CARD_EXCHANGE:
                            case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_CREDIT_CARD_EXCHANGE:
                            case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_DEBIT_CARD_EXCHANGE:
                                switch ((CASHIER_MOVEMENT)_row["CM_TYPE"])
                                {
                                    case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1:
                                    case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_CARD_EXCHANGE:
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT1:
                                    case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_CREDIT_CARD_EXCHANGE:
                                        ch_credit_card_exchange_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        ch_credit_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT1:
                                    case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_DEBIT_CARD_EXCHANGE:
                                        ch_debit_card_exchange_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        ch_debit_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    // For the company B types the commission goes to the split2
                                    // sums, while their credit or debit amounts go to the split1
                                    // exchange sums.
                                    case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CARD_EXCHANGE_SPLIT1:
                                        ch_bank_card_commissions_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT1:
                                        ch_debit_card_exchange_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        ch_debit_card_commissions_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;
                                    case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT1:
                                        ch_credit_card_exchange_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        ch_credit_card_commissions_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        break;

                                }
                                ch_bank_card_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                // The balance key is CARD with the row's ISO code. The
                                // main-currency card key also gets the initial balance here; only
                                // the cash in exchange step further down is limited to foreign
                                // currencies.
                                _currencyIsoType.Type = CurrencyExchangeType.CARD;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }

                                if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                if (_main_currency == _currencyIsoType.IsoCode)
                                {
                                    break;
                                }

                                if (_currency_cash_in_exchange.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_exchange[_currencyIsoType] += _operation_amount - System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_exchange.Add(_currencyIsoType, _operation_amount - System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }
                                break;

                            // Check exchanges and credit line paybacks by check. The payment goes
                            // to the split1 check payment sum, and the commission goes to split1
                            // or, for the company B type only, to split2.
                            case CASHIER_MOVEMENT.CURRENCY_CHECK_SPLIT1:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CHECK_SPLIT1:
                            case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_CHECK_EXCHANGE:
                                ch_check_exchange_payment_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CHECK;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CURRENCY_CHECK_SPLIT1
                                    || (CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK_CHECK_EXCHANGE)
                                {
                                    ch_check_exchange_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    ch_check_exchange_split2 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }

                                if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                // As in the other exchange branches, a main-currency check stops
                                // here, so only foreign check keys reach the cash in exchange
                                // dictionary.
                                if (_main_currency == _currencyIsoType.IsoCode)
                                {
                                    break;
                                }

                                if (_currency_cash_in_exchange.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_exchange[_currencyIsoType] += _operation_amount - System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_exchange.Add(_currencyIsoType, _operation_amount - System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }
                                break;

                            // The split2 exchange types only add the final balance to their sum.
                            // They do not touch the balance or any per-key dictionary.
                            case CASHIER_MOVEMENT.CURRENCY_EXCHANGE_SPLIT2:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_EXCHANGE_SPLIT2:
                                ch_currency_exchange_amount_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                break;

                            case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2:
                            case CASHIER_MOVEMENT.CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT2:
                            case CASHIER_MOVEMENT.CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT2:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CARD_EXCHANGE_SPLIT2:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT2:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT2:
                                // Credit and debit types also add to their own split2 sums.
                                // Generic card types only reach ch_bank_card_split2.
                                if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT2
                                    || (CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CREDIT_CARD_EXCHANGE_SPLIT2)
                                {
                                    ch_credit_card_exchange_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                }
                                else if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT2
                                    || (CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.COMPANY_B_CURRENCY_DEBIT_CARD_EXCHANGE_SPLIT2)
                                {
                                    ch_debit_card_exchange_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                }
                                ch_bank_card_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                break;
                            case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1_UNDO:
                            case CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2_UNDO:
                                // A split1 undo adds the final balance minus the add amount, e.g.
                                // final 50 and add 5 give +45, while a split2 undo adds the whole
                                // final balance. The commission of both goes to the split1
                                // commission sum.
                                if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT1_UNDO)
                                {
                                    ch_bank_card_split1 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]) - System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                }
                                else if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CURRENCY_CARD_EXCHANGE_SPLIT2_UNDO)
                                {
                                    ch_bank_card_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                }

                                ch_bank_card_commissions_split1 += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }
                                break;
                            case CASHIER_MOVEMENT.CURRENCY_CHECK_SPLIT2:
                            case CASHIER_MOVEMENT.COMPANY_B_CURRENCY_CHECK_SPLIT2:
                                ch_check_exchange_payment_split2 += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                break;

                            // Cash-in taxes, custody and provisions all count into total_cash_in
                            // and are then taken out again in result_cashier and
                            // result_cashier_only_a as tax deductions.
                            case CASHIER_MOVEMENT.CASH_IN_TAX_SPLIT1:
                                ch_cash_in_tax_split1 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.CASH_IN_TAX_SPLIT2:
                                ch_cash_in_tax_split2 += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.TAX_CUSTODY:
                                ch_custody_taxes += _operation_amount;
                                break;

                            // Returned custody is added to total_cash_out and subtracted from the
                            // custody total in the tax deductions.
                            case CASHIER_MOVEMENT.TAX_RETURNING_CUSTODY:
                                ch_custody_returned_taxes += _operation_amount;
                                break;

                            case CASHIER_MOVEMENT.TAX_PROVISIONS:
                                ch_provision_taxes += _operation_amount;
                                break;

                            // TITO OPERATIONS
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_CASHABLE:
                            case CASHIER_MOVEMENT.TITO_TICKET_COUNTR_PRINTED_CASHABLE:
                                ch_promo_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_printed_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_printed += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_promo_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                // The TITA parameter is read on every such row. When it is off,
                                // continue ends this row's work, which has the same effect as
                                // break because nothing follows the switches in the loop body. For
                                // example, add 100 and sub 5 give 100 with the parameter off and
                                // 105 with it on.
                                if (!GeneralParam.GetBoolean("TITA", "Enabled", false))
                                {
                                    continue;
                                }
                                ch_cash_amount_cashier_printed += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_promo_created_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            // Cashier and promobox printed redeemable promotions share the same
                            // count and amount sums, and so do the two non-redeemable cases below.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_REDEEMABLE:
                                ch_promo_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_printed_promo_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_in_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_promo_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PRINTED_PROMO_NOT_REDEEMABLE:
                                ch_promo_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_printed_promo_no_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_created_promo_no_redeemable += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_promo_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_PROMOBOX_PRINTED_PROMO_REDEEMABLE:
                                ch_promo_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_printed_promo_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_in_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_promo_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_PROMOBOX_PRINTED_PROMO_NOT_REDEEMABLE:
                                ch_promo_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_printed_promo_no_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_created_promo_no_redeemable += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_promo_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            // Machine-printed tickets count as machine-created tickets, with their
                            // amount read from CM_ADD_AMOUNT.
                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_CASHABLE:
                                ch_machine_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_printed_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_printed_created += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_machine_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_PROMO_NOT_REDEEMABLE:
                                ch_machine_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_printed_promo_no_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_printed_promo_no_redeemable += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_machine_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            // Paid tickets count as cancelled and their amount is read from
                            // CM_SUB_AMOUNT; it is also summed into ch_cash_out_amount, which
                            // becomes tickets_cancelled_amount.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PAID_CASHABLE:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_paid_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_paid += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            // Expired paid tickets of every kind, whether cashable, promotional,
                            // handpay or jackpot, share the same expired count and amount sums,
                            // and all of them count as cancelled tickets.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_EXPIRED_PAID_CASHABLE:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_expired_paid_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_expired_paid += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PAID_PROMO_REDEEMABLE:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_paid_promo_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_promo_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_EXPIRED_PAID_PROMO_REDEEMABLE:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_expired_paid_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_expired_paid += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_HANDPAY:
                                ch_machine_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_handpay_created_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_handpay_redeemable_created += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_machine_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PRINTED_JACKPOT:
                                ch_machine_created_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_jackpot_created_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_jackpot_created_redeemable += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_machine_created_amount += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            // Handpay and jackpot tickets paid at the cashier also add the full
                            // sub plus add amount to handpay_payment, beside their own cancelled
                            // sums.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PAID_HANDPAY:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_handpay_paid_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_handpay_canceled_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_handpay_payment += _operation_amount;
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_EXPIRED_PAID_HANDPAY:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_handpay_payment += _operation_amount;
                                ch_cashier_expired_paid_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_expired_paid += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_PAID_JACKPOT:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cashier_paid_jackpot_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_jackpot_canceled_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_handpay_payment += _operation_amount;
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_EXPIRED_PAID_JACKPOT:
                                ch_cashier_canceled_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_handpay_payment += _operation_amount;
                                ch_cashier_expired_paid_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_expired_paid += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_cash_out_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            // Tickets played on machines use CM_SUB_AMOUNT for their amounts and
                            // count as machine-played tickets.
                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PLAYED_CASHABLE:
                                ch_machine_played_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_played_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_played_cashable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_machine_played_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PLAYED_PROMO_REDEEMABLE:
                                ch_machine_played_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_played_promo_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_played_promo_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_machine_played_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_PLAYED_PROMO_NOT_REDEEMABLE:
                                ch_machine_played_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_played_promo_no_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_machine_played_promo_no_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                ch_machine_played_amount += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            // Offline-created cashable tickets are kept outside the created
                            // totals. tickets_offline_amount later subtracts them from the offline
                            // redeemed amount.
                            case CASHIER_MOVEMENT.TITO_TICKET_CREATE_CASHABLE_OFFLINE:
                                ch_cashier_printed_cashable_offline_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_promo_created_cashhable_offline += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;

                            // Expired tickets read CM_SUB_AMOUNT and only feed the expired fields
                            // written in TITO mode.
                            case CASHIER_MOVEMENT.TITO_TICKET_EXPIRED_PROMO_REDEEMABLE:
                                ch_promo_expired_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_expired_promo_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_EXPIRED_PROMO_NOT_REDEEMABLE:
                                ch_promo_expired_no_redeemable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_expired_promo_no_redeemable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_EXPIRED_REDEEMABLE:
                                ch_promo_expired_cashable_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_expired_cashable += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            // Tickets swapped for chips are summed from CM_ADD_AMOUNT and written
                            // whether or not TITO mode is on.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_SWAP_FOR_CHIPS:
                                ch_tickets_swap_chips += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                ch_tickets_swap_chips_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                break;

                            // Gaming table netwin per key. The denomination and cage type pick the
                            // Type as in filler out. Plain main-currency cash goes to
                            // national_game_profit, which cash_net adds; anything else goes to
                            // currency_game_profit and the balance.
                            case CASHIER_MOVEMENT.GAMING_TABLE_GAME_NETWIN:
                            case CASHIER_MOVEMENT.GAMING_TABLE_GAME_NETWIN_CLOSE:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                switch ((int)(decimal)_row["CM_CURRENCY_DENOMINATION"])
                                {
                                    case DENOMINATION_CHECK:
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        break;
                                    case DENOMINATION_BANK_CARD:
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                }

                                if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }

                                // Currency balance
                                if (_nationalCurrency == _main_currency
                                    && _currencyIsoType.Type == CurrencyExchangeType.CURRENCY)
                                {
                                    _national_game_profit += _operation_amount;
                                    break;
                                }

                                // Chip-code netwin is moved to the main currency with
                                // CASINO_CHIP_RE after the plain main-currency check, so it never
                                // counts as national game profit.
                                if (_nationalCurrency == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                }

                                // A netwin of 0 updates an existing key but never creates one, so
                                // a table with no result for a currency adds no empty entry to the
                                // profit or balance lists.
                                if (_currency_game_profit.ContainsKey(_currencyIsoType))
                                {
                                    _currency_game_profit[_currencyIsoType] += _operation_amount;
                                }
                                else if (_operation_amount != 0)
                                {
                                    _currency_game_profit.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    if (_operation_amount != 0)
                                    {
                                        _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                    }
                                }

                                break;
                            // Redeemed offline tickets read CM_ADD_AMOUNT; they feed the offline
                            // amount and the canceled-or-redeemed amount.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHABLE_REDEEMED_OFFLINE:
                                ch_cashier_canceled_offline_count += System.Convert.ToInt32(_row["CM_TYPE_COUNT"]);
                                ch_cash_amount_cashier_expired_paid_offline += System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                break;
                            // In gaming tables cashier mode this register total carries the chip
                            // sale amount that CHIPS_SALE_TOTAL records as 0. It is read from
                            // CM_SUB_AMOUNT.
                            case CASHIER_MOVEMENT.CHIPS_SALE_REGISTER_TOTAL:
                                CashierSessionData.chips_sale_register_total += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                break;

                            // Cash advance by check: the final balance goes to cash_advance_check
                            // and the commission goes to the company A or company B sum. The
                            // initial balance goes to the CHECK balance and to the per-key cash
                            // in, and the commission to the per-key commission dictionary.
                            case CASHIER_MOVEMENT.CASH_ADVANCE_CHECK:
                            case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_CHECK:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                ch_cash_advance_check += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CASH_ADVANCE_CHECK)
                                {
                                    ch_cash_advance_check_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    ch_cash_advance_company_b_check_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }

                                // Currency balance
                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }

                                if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }
                                break;

                            case CASHIER_MOVEMENT.CASH_ADVANCE_GENERIC_BANK_CARD:
                            case CASHIER_MOVEMENT.CASH_ADVANCE_CREDIT_BANK_CARD:
                            case CASHIER_MOVEMENT.CASH_ADVANCE_DEBIT_BANK_CARD:
                            case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_GENERIC_BANK_CARD:
                            case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_CREDIT_BANK_CARD:
                            case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_DEBIT_BANK_CARD:
                                // The inner switch adds the final balance to the credit, debit or
                                // generic card sum and the commission to the company A or company
                                // B commission of that card kind.
                                switch ((CASHIER_MOVEMENT)_row["CM_TYPE"])
                                {
                                    case CASHIER_MOVEMENT.CASH_ADVANCE_CREDIT_BANK_CARD:
                                    case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_CREDIT_BANK_CARD:
                                        ch_cash_advance_credit_card += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CASH_ADVANCE_CREDIT_BANK_CARD)
                                        {
                                            ch_cash_advance_credit_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        }
                                        else
                                        {
                                            ch_cash_advance_company_b_credit_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        }
                                        break;
                                    case CASHIER_MOVEMENT.CASH_ADVANCE_DEBIT_BANK_CARD:
                                    case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_DEBIT_BANK_CARD:
                                        ch_cash_advance_debit_card += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CASH_ADVANCE_DEBIT_BANK_CARD)
                                        {
                                            ch_cash_advance_debit_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        }
                                        else
                                        {
                                            ch_cash_advance_company_b_debit_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        }
                                        break;
                                    case CASHIER_MOVEMENT.CASH_ADVANCE_GENERIC_BANK_CARD:
                                    case CASHIER_MOVEMENT.COMPANY_B_CASH_ADVANCE_GENERIC_BANK_CARD:
                                        ch_cash_advance_generic_card += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                        if ((CASHIER_MOVEMENT)_row["CM_TYPE"] == CASHIER_MOVEMENT.CASH_ADVANCE_GENERIC_BANK_CARD)
                                        {
                                            ch_cash_advance_generic_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        }
                                        else
                                        {
                                            ch_cash_advance_company_b_generic_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                        }
                                        break;
                                }

                                // All card cash advances then share one CARD key for the row's
                                // currency, so credit, debit and generic amounts are combined in
                                // the balance, cash in and commission dictionaries.
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType.Type = CurrencyExchangeType.CARD;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }

                                if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]);
                                }
                                else
                                {
                                    _currency_cash_in.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_INITIAL_BALANCE"]));
                                }

                                break;

                            case CASHIER_MOVEMENT.CASH_ADVANCE_CURRENCY_EXCHANGE_UNDO:
                            case CASHIER_MOVEMENT.CASH_ADVANCE_GENERIC_BANK_CARD_UNDO:
                            case CASHIER_MOVEMENT.CASH_ADVANCE_CREDIT_BANK_CARD_UNDO:
                            case CASHIER_MOVEMENT.CASH_ADVANCE_DEBIT_BANK_CARD_UNDO:
                                ch_bank_card_split2 = -System.Convert.ToDecimal(_row["CM_ADD_AMOUNT"]);
                                // All four undo types add into the generic card cash advance and
                                // its commission, whatever card kind they undo.
                                ch_cash_advance_generic_card += System.Convert.ToDecimal(_row["CM_FINAL_BALANCE"]);
                                ch_cash_advance_generic_card_comissions += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);

                                if (_currency_cash_in_commissions.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_in_commissions[_currencyIsoType] += System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]);
                                }
                                else
                                {
                                    _currency_cash_in_commissions.Add(_currencyIsoType, System.Convert.ToDecimal(_row["CM_SUB_AMOUNT"]));
                                }
                                break;

                            // Closing over. The denomination is tested before the chip code, so
                            // for a chip-code row the chip mapping replaces any CHECK or CARD type
                            // set by the denomination. A chip denomination sets the amount to 0,
                            // so its entry is added with 0.
                            case CASHIER_MOVEMENT.CASH_CLOSING_OVER:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                switch ((int)(decimal)_row["CM_CURRENCY_DENOMINATION"])
                                {
                                    case DENOMINATION_CHIPS:
                                        _operation_amount = 0;
                                        break;
                                    case DENOMINATION_CHECK:
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        break;
                                    case DENOMINATION_BANK_CARD:
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                }
                                if (_nationalCurrency == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                }
                                else if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }

                                if (_currency_cash_closing_over.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_closing_over[_currencyIsoType] += (decimal)_operation_amount;
                                }
                                else
                                {
                                    _currency_cash_closing_over.Add(_currencyIsoType, (decimal)_operation_amount);
                                }

                                // collected_diff only receives foreign keys and non-cash keys of
                                // the main currency. Overs are added positive and shorts negative,
                                // so an over of 10 and a short of 4 on USD leave +6.
                                if (CashierSessionData.collected_diff != null)
                                {
                                    if (_currencyIsoType.IsoCode != _main_currency || (_currencyIsoType.IsoCode == _main_currency && _currencyIsoType.Type != CurrencyExchangeType.CURRENCY))
                                    {
                                        if (CashierSessionData.collected_diff.ContainsKey(_currencyIsoType))
                                        {
                                            CashierSessionData.collected_diff[_currencyIsoType] += (decimal)_operation_amount;
                                        }
                                        else
                                        {
                                            CashierSessionData.collected_diff.Add(_currencyIsoType, (decimal)_operation_amount);
                                        }
                                    }
                                }
                                break;

                            // Closing short builds the key in the opposite order to the over
                            // branch: chip code or chip cage type first, then the denomination. A
                            // CHECK or CARD denomination therefore replaces the chip type here.
                            case CASHIER_MOVEMENT.CASH_CLOSING_SHORT:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_nationalCurrency == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                }
                                else if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }

                                switch ((int)(decimal)_row["CM_CURRENCY_DENOMINATION"])
                                {
                                    case DENOMINATION_CHIPS:
                                        _operation_amount = 0;
                                        break;
                                    case DENOMINATION_CHECK:
                                        _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                        break;
                                    case DENOMINATION_BANK_CARD:
                                        _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                        break;
                                }

                                if (_currency_cash_closing_short.ContainsKey(_currencyIsoType))
                                {
                                    _currency_cash_closing_short[_currencyIsoType] += (decimal)_operation_amount;
                                }
                                else
                                {
                                    _currency_cash_closing_short.Add(_currencyIsoType, (decimal)_operation_amount);
                                }

                                if (CashierSessionData.collected_diff != null)
                                {
                                    if (_currencyIsoType.IsoCode != _main_currency || (_currencyIsoType.IsoCode == _main_currency && _currencyIsoType.Type != CurrencyExchangeType.CURRENCY))
                                    {
                                        if (CashierSessionData.collected_diff.ContainsKey(_currencyIsoType))
                                        {
                                            // The short amount is kept positive in short_currency
                                            // but enters collected_diff with the opposite sign.
                                            CashierSessionData.collected_diff[_currencyIsoType] += -(decimal)_operation_amount;
                                        }
                                        else
                                        {
                                            CashierSessionData.collected_diff.Add(_currencyIsoType, -(decimal)_operation_amount);
                                        }
                                    }
                                }
                                break;

                            case CASHIER_MOVEMENT.CUSTOMER_ENTRANCE:
                            case CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CARD:
                            case CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_DEBIT_CARD:
                            case CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CREDIT_CARD:
                            case CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CHECK:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                // The entrance type decides the key's Type and its sum. Check
                                // entrances add to the check sum; credit, debit and generic card
                                // entrances add to the card sum, and only the credit or debit ones
                                // also add to their own sum.
                                if (cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                }
                                else if (cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CHECK)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CHECK;
                                    ch_customer_entrance_check += _operation_amount;
                                }
                                else if (cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CREDIT_CARD
                                         || cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_DEBIT_CARD
                                         || cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CARD)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CARD;
                                    ch_customer_entrance_card += _operation_amount;
                                    ch_customer_entrance_credit_card += (cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_CREDIT_CARD ? _operation_amount : 0);
                                    ch_customer_entrance_debit_card += (cm_type == CASHIER_MOVEMENT.CUSTOMER_ENTRANCE_DEBIT_CARD ? _operation_amount : 0);
                                }

                                // Currency balance
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_entrances_input += _operation_amount;
                                }
                                else
                                {
                                    ch_entrances_input += System.Convert.ToDecimal(_row["CM_AUX_AMOUNT"]);
                                    if (_customer_entrances_currency.ContainsKey(_currencyIsoType))
                                    {
                                        _customer_entrances_currency[_currencyIsoType] += _operation_amount;
                                    }
                                    else
                                    {
                                        _customer_entrances_currency.Add(_currencyIsoType, _operation_amount);
                                    }

                                    if (_currencyIsoType.Type == CurrencyExchangeType.CURRENCY)
                                    {
                                        ch_entrances_input_currency += System.Convert.ToDecimal(_row["CM_AUX_AMOUNT"]);
                                    }
                                }

                                // Main-currency cash entrances are not put into the balance, while
                                // main-currency card and check entrances and all foreign ones are.
                                // Only main-currency entrances reach _currency_cash_in.
                                if (_nationalCurrency != _main_currency
                                    || (_nationalCurrency == _main_currency && _currencyIsoType.Type != CurrencyExchangeType.CURRENCY))
                                {
                                    if (_currencies_balance.ContainsKey(_currencyIsoType))
                                    {
                                        _currencies_balance[_currencyIsoType] += _operation_amount;
                                    }
                                    else
                                    {
                                        _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                    }
                                }

                                if (_nationalCurrency == _main_currency)
                                {
                                    if (_currency_cash_in.ContainsKey(_currencyIsoType))
                                    {
                                        _currency_cash_in[_currencyIsoType] += _operation_amount;
                                    }
                                    else
                                    {
                                        _currency_cash_in.Add(_currencyIsoType, _operation_amount);
                                    }
                                }
                                break;

                            // Concept inputs. Main-currency cash that is not a chip cage type goes
                            // to concepts_input, which total_cash_in adds. A chip code maps to the
                            // main currency with CASINO_CHIP_RE, and other chip types are
                            // converted, before the amount is added to the input dictionary and
                            // the balance.
                            case CASHIER_MOVEMENT.CASHIER_BY_CONCEPT_IN:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    if (!FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                    {
                                        ch_concepts_input += _operation_amount; // used in totalCashIn
                                        break;
                                    }
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINO_CHIP_RE;
                                }
                                else if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }
                                if (_concepts_currency_input.ContainsKey(_currencyIsoType))
                                {
                                    _concepts_currency_input[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _concepts_currency_input.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            case CASHIER_MOVEMENT.CASHIER_BY_CONCEPT_OUT:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                // Concept outputs. An empty ISO code goes to concepts_output
                                // whatever the cage type is. A chip code keeps the main currency
                                // but uses Type CASINOCHIP rather than CASINO_CHIP_RE, and the
                                // amount is subtracted from the balance.
                                if (_nationalCurrency == "" || (_nationalCurrency == _main_currency && !FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type)))
                                {
                                    ch_concepts_output += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.IsoCode = _main_currency;
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }
                                else if (FeatureChips.IsCageCurrencyTypeChips(_cage_currency_type))
                                {
                                    _currencyIsoType.Type = FeatureChips.ConvertToCurrencyExchangeType(_cage_currency_type);
                                }
                                if (_concepts_currency_output.ContainsKey(_currencyIsoType))
                                {
                                    _concepts_currency_output[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _concepts_currency_output.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                }
                                break;

                            // Transfers received from another cashier session. Main-currency
                            // amounts go to session_transfers_input, which total_cash_in adds.
                            // Foreign or chip amounts are added per key and to the balance, and
                            // chips keep their own code with Type CASINOCHIP.
                            case CASHIER_MOVEMENT.TRANSFER_CASHIERS_RECEIVE:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_session_transfers_input += _operation_amount; // used in totalCashIn
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }
                                if (_session_transfers_currency_input.ContainsKey(_currencyIsoType))
                                {
                                    _session_transfers_currency_input[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _session_transfers_currency_input.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            // The send side mirrors the receive side. Main-currency amounts go to
                            // session_transfers_output, which total_cash_out adds, and foreign or
                            // chip amounts are subtracted from the balance.
                            case CASHIER_MOVEMENT.TRANSFER_CASHIERS_SEND:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_session_transfers_output += _operation_amount; // used in totalCashOut
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }
                                if (_session_transfers_currency_output.ContainsKey(_currencyIsoType))
                                {
                                    _session_transfers_currency_output[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _session_transfers_currency_output.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                }
                                break;

                            // Collects to the cage only fill their own dictionary. Unlike collects
                            // to the cashier, they do not change the session balance.
                            case CASHIER_MOVEMENT.CASHIER_COLLECT_DROPBOX_TERMINAL_CAGE:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_collect_amount_to_cage += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }

                                if (_collect_currency_amount_to_cage.ContainsKey(_currencyIsoType))
                                {
                                    _collect_currency_amount_to_cage[_currencyIsoType] += _operation_amount;
                                    break;
                                }

                                _collect_currency_amount_to_cage.Add(_currencyIsoType, _operation_amount);
                                break;

                            // Voided cashable and redeemable tickets are summed into
                            // total_machine_ticket_voided. The non-redeemable voids further down
                            // are matched only to keep them out of the error log.
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_VOID_CASHABLE:
                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_VOID_PROMO_REDEEMABLE:
                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_VOID_CASHABLE:
                                ch_total_machine_ticket_voided += _operation_amount;
                                break;

                            // Hopper refills to the cage, like cage collects, only fill their own
                            // dictionary and leave the balance unchanged.
                            case CASHIER_MOVEMENT.CASHIER_REFILL_HOPPER_TERMINAL_CAGE:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_refill_amount_to_cage += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }

                                if (_refill_currency_amount_to_cage.ContainsKey(_currencyIsoType))
                                {
                                    _refill_currency_amount_to_cage[_currencyIsoType] += _operation_amount;
                                    break;
                                }

                                _refill_currency_amount_to_cage.Add(_currencyIsoType, _operation_amount);
                                break;

                            // Collects to the cashier add to the balance and refills to the
                            // cashier subtract from it. In gaming hall mode total_cash_in also
                            // takes collect minus refill, e.g. 300 minus 120 adds 180.
                            case CASHIER_MOVEMENT.CASHIER_COLLECT_DROPBOX_TERMINAL:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_collect_amount_to_cashier += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }

                                if (_collect_currency_amount_to_cashier.ContainsKey(_currencyIsoType))
                                {
                                    _collect_currency_amount_to_cashier[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _collect_currency_amount_to_cashier.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            case CASHIER_MOVEMENT.CASHIER_REFILL_HOPPER_TERMINAL:
                                _nationalCurrency = (string)_row["CM_CURRENCY_ISO_CODE"];
                                if (_nationalCurrency == "" || _nationalCurrency == _main_currency)
                                {
                                    ch_refill_amount_to_cashier += _operation_amount;
                                    break;
                                }

                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CURRENCY;
                                if (_currencyIsoType.IsoCode == CHIPS_ISO_CODE)
                                {
                                    _currencyIsoType.Type = CurrencyExchangeType.CASINOCHIP;
                                }

                                if (_refill_currency_amount_to_cashier.ContainsKey(_currencyIsoType))
                                {
                                    _refill_currency_amount_to_cashier[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _refill_currency_amount_to_cashier.Add(_currencyIsoType, _operation_amount);
                                }

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] -= _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, -_operation_amount);
                                }
                                break;

                            case CASHIER_MOVEMENT.TITO_TICKET_CASHIER_VOID_PROMO_NOT_REDEEMABLE:
                            case CASHIER_MOVEMENT.TITO_TICKET_MACHINE_VOID_PROMO_NOT_REDEEMABLE:
                                break;

                            // Credit line markers use Type CREDITLINE. The total marker is
                            // subtracted from final_balance after the loop.
                            case CASHIER_MOVEMENT.CREDIT_LINE_MARKER:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CREDITLINE;

                                ch_total_credit_line_marker += _operation_amount;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            // A payback counts both in the credit line total and in split1, so it
                            // reaches a_total_in and total_cash_in.
                            case CASHIER_MOVEMENT.CREDIT_LINE_PAYBACK:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CREDITLINE;

                                ch_total_credit_line_payback += _operation_amount;
                                ch_split1 += _operation_amount;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            case CASHIER_MOVEMENT.JACKPOT_KIOSK_PAYMENT:
                                ch_jackpot_kiosk_payment += _operation_amount;
                                break;

                            // A marker used for a card replacement counts in cards_usage as well
                            // as in the marker total and the CREDITLINE balance.
                            case CASHIER_MOVEMENT.CREDIT_LINE_MARKER_CARD_REPLACEMENT:
                                _nationalCurrency = (_row["CM_CURRENCY_ISO_CODE"].ToString());
                                _currencyIsoType = new CurrencyIsoType();
                                _currencyIsoType.IsoCode = _nationalCurrency;
                                _currencyIsoType.Type = CurrencyExchangeType.CREDITLINE;

                                ch_cards_usage += _operation_amount;
                                ch_total_credit_line_marker += _operation_amount;

                                if (_currencies_balance.ContainsKey(_currencyIsoType))
                                {
                                    _currencies_balance[_currencyIsoType] += _operation_amount;
                                }
                                else
                                {
                                    _currencies_balance.Add(_currencyIsoType, _operation_amount);
                                }
                                break;

                            // Buffet payments are added to total_cash_in and written to
                            // total_buffet_amount.
                            case CASHIER_MOVEMENT.BUFFET_PAY:
                                ch_buffet_amount += _operation_amount;
                                break;

                            default:
                                // Types in the open ranges 1000001..1999999 and 2000001..2999999
                                // are promotion movements. Their amount counts in cash_promos only
                                // when the type's enum name appears in the "BralaviaGUI/CashPromos"
                                // list. A value with no enum name turns into its number through
                                // ToString(), so the list would have to hold that number.
                                if (((int)cm_type > 1000000 && (int)cm_type < 2000000)
                                    || ((int)cm_type > 2000000 && (int)cm_type <= 2999999))
                                {
                                    // PROMOTION REDEEMABLE.
                                    if (_cash_promos.Contains(cm_type.ToString()))
                                    {
                                        CashierSessionData.cash_promos += _operation_amount;
                                    }
                                    // Promotion types leave the switch here, whether or not their
                                    // name matched, so they never reach the error log below.
                                    break;
                                }

                                if ((int)cm_type >= 1100 &&
                                    (int)cm_type <= 1599)
                                { // Personalized Operations
                                }
                                else
                                {
                                    // Any other unmatched type is logged with its number and
                                    // contributes nothing; the loop then carries on with the next
                                    // row.
                                    Log.Error("ReadCashierSessionData. Error in operation type (Cashier): " + Convert.ToInt64(_row["CM_TYPE"]));
                                }
                                break;
                        }
                        break;

                    // MOBILE BANK SESSIONS
                    case SUB_TYPE_MB_MOVEMENTS:
                        // Mobile bank rows unbox CM_TYPE as MBMovementType, so the column has to
                        // hold that enum's underlying type, as for the cashier switch.
                        switch ((MBMovementType)_row["CM_TYPE"])
                        {
                            // These mobile bank types are matched only to keep them out of the
                            // error log; they change no total.
                            case MBMovementType.ManualChangeLimit:
                            case MBMovementType.CloseSession:
                            case MBMovementType.CreditNonRedeemable:
                            case MBMovementType.CreditCoverCoupon:
                            case MBMovementType.CreditNonRedeemable2:
                            case MBMovementType.AutomaticChangeLimit:
                            case MBMovementType.CloseSessionWithExcess:
                                break;
                            // Transfers to and from mobile banks feed mb_pending after the loop:
                            // transfer credit and cash over add to it, and deposits and lost
                            // balance subtract from it.
                            case MBMovementType.TransferCredit:
                                ch_transfer_credit += _operation_amount;
                                break;

                            case MBMovementType.CloseSessionWithCashLost:
                                ch_mb_total_balance_lost += _operation_amount;
                                break;

                            case MBMovementType.DepositCash:
                                ch_mb_deposit_amount += _operation_amount;
                                break;

                            case MBMovementType.CashExcess:
                                ch_cash_over += _operation_amount;
                                break;

                            // Shortfalls only matter when the register-shortfall-on-deposit
                            // parameter is on; otherwise this sum is not read again.
                            case MBMovementType.CashShortFall:
                                ch_cash_shortfall += _operation_amount;
                                break;
                            // Kiosk cash-in is subtracted from final_balance and also drives the
                            // tax deduction in result_cashier.
                            case MBMovementType.ExternalKioskDepositCash:
                                ch_kiosk_cashin += _operation_amount;
                                break;

                            default:
                                // An unknown mobile bank type is logged and skipped, so it cannot
                                // stop the fill.
                                Log.Error("ReadCashierSessionData. Error in operation type (Mobile Bank): " + Convert.ToInt64(_row["CM_TYPE"]));
                                break;
                        }
                        break;
                    default:
                        // An unknown sub type is logged and the row adds nothing.
                        Log.Error("ReadCashierSessionData. Error in operation cm_sub_type: " + Convert.ToInt64(_row["CM_SUB_TYPE"]));
                        break;
                } // switch
            } // foreach

            // Runs after the loop so that every promotion tax row is in the sums. It has to come
            // before prize_payment and prize_taxes_1..3 are computed, which read the combined
            // values.
            ch_tax_1 += CashierSessionData.prize_taxes_1_pr_re;
            ch_tax_2 += CashierSessionData.prize_taxes_2_pr_re;
            ch_tax_3 += CashierSessionData.prize_taxes_3_pr_re;

            // The cash advance sums are copied as they are. cash_advance_check and its commission
            // are then subtracted from final_balance, while total_cash_advance_bank_card is read
            // from the struct and not set in this method.
            CashierSessionData.cash_advance_check = ch_cash_advance_check;
            CashierSessionData.cash_advance_check_comissions = ch_cash_advance_check_comissions;
            CashierSessionData.company_b_cash_advance_check_comissions = ch_cash_advance_company_b_check_comissions;
            CashierSessionData.cash_advance_credit_card = ch_cash_advance_credit_card;
            CashierSessionData.cash_advance_credit_card_comissions = ch_cash_advance_credit_card_comissions;
            CashierSessionData.company_b_cash_advance_credit_card_comissions = ch_cash_advance_company_b_credit_card_comissions;
            CashierSessionData.cash_advance_debit_card = ch_cash_advance_debit_card;
            CashierSessionData.cash_advance_debit_card_comissions = ch_cash_advance_debit_card_comissions;
            CashierSessionData.company_b_cash_advance_debit_card_comissions = ch_cash_advance_company_b_debit_card_comissions;
            CashierSessionData.cash_advance_generic_card = ch_cash_advance_generic_card;
            CashierSessionData.cash_advance_generic_card_comissions = ch_cash_advance_generic_card_comissions;
            CashierSessionData.company_b_cash_advance_generic_card_comissions = ch_cash_advance_company_b_generic_card_comissions;

            // Concept totals are stored before total_cash_in and total_cash_out are built, because
            // those two sums read them back from the struct.
            CashierSessionData.concepts_input = ch_concepts_input;
            CashierSessionData.concepts_output = ch_concepts_output;
            CashierSessionData.concepts_currency_input = _concepts_currency_input;
            CashierSessionData.concepts_currency_output = _concepts_currency_output;

            // Entrance fields are only written when reception mode is TicketWithPrice or some
            // main-currency entrance amount was booked. Otherwise the struct keeps its previous
            // entrance values, and total_cash_in, total_bank_card, total_check and
            // total_currency_exchange read those.
            if (Entrances.Entrance.GetReceptionMode() == Entrances.Enums.ENUM_RECEPTION_MODE.TicketWithPrice || ch_entrances_input != 0)
            {
                CashierSessionData.entrances_input = ch_entrances_input;
                CashierSessionData.entrances_input_currency = ch_entrances_input_currency;
                CashierSessionData.entrances_currency_input = _customer_entrances_currency;
                CashierSessionData.entrances_input_check = ch_customer_entrance_check;
                CashierSessionData.entrances_input_card = ch_customer_entrance_card;
                CashierSessionData.entrances_input_debit_card = ch_customer_entrance_debit_card;
                CashierSessionData.entrances_input_credit_card = ch_customer_entrance_credit_card;
            }

            // Outside gaming hall mode the refill and collect fields are not written, and the
            // gaming hall term of total_cash_in is 0.
            if (Misc.IsGamingHallMode())
            {
                CashierSessionData.refill_amount_to_cage = ch_refill_amount_to_cage;
                CashierSessionData.collect_amount_to_cage = ch_collect_amount_to_cage;
                CashierSessionData.refill_amount_to_cashier = ch_refill_amount_to_cashier;
                CashierSessionData.collect_amount_to_cashier = ch_collect_amount_to_cashier;
                CashierSessionData.refill_currency_amount_to_cage = _refill_currency_amount_to_cage;
                CashierSessionData.collect_currency_amount_to_cage = _collect_currency_amount_to_cage;
                CashierSessionData.refill_currency_amount_to_cashier = _refill_currency_amount_to_cashier;
                CashierSessionData.collect_currency_amount_to_cashier = _collect_currency_amount_to_cashier;
            }

            CashierSessionData.c2go_net_amount_recharge_internal_split1 = c2go_net_amount_recharge_internal_split1;
            CashierSessionData.c2go_net_amount_recharge_internal_split2 = c2go_net_amount_recharge_internal_split2;
            CashierSessionData.c2go_net_amount_recharge_external_split1 = c2go_net_amount_recharge_external_split1;
            CashierSessionData.c2go_net_amount_recharge_external_split2 = c2go_net_amount_recharge_external_split2;
            CashierSessionData.c2go_net_amount_withdrawal_internal = c2go_net_amount_withdrawal_internal;
            CashierSessionData.c2go_net_amount_withdrawal_external = c2go_net_amount_withdrawal_external;
            CashierSessionData.c2go_commissions_split1 = c2go_commissions_split1;
            CashierSessionData.c2go_commissions_split2 = c2go_commissions_split2;
            // Total Card2Go commission is both splits summed, e.g. 4 plus 1 gives 5.
            CashierSessionData.c2go_total_commissions = CashierSessionData.c2go_commissions_split1 + CashierSessionData.c2go_commissions_split2;
            CashierSessionData.c2go_amount_card_replacement = c2go_amount_card_replacement;
            // The recharge total of each company is internal plus external net plus that company's
            // commissions, e.g. 50 + 30 + 4 = 84 for company A.
            CashierSessionData.c2go_net_amount_recharge_only_a = CashierSessionData.c2go_net_amount_recharge_internal_split1 + CashierSessionData.c2go_net_amount_recharge_external_split1 + c2go_commissions_split1;
            CashierSessionData.c2go_net_amount_recharge_only_b = CashierSessionData.c2go_net_amount_recharge_internal_split2 + CashierSessionData.c2go_net_amount_recharge_external_split2 + c2go_commissions_split2;

            // For example, transfer 500 plus over 10 minus deposit 480 minus lost 5 gives 25 still
            // pending at the mobile banks.
            ch_mb_pending = ch_transfer_credit + ch_cash_over - ch_mb_deposit_amount - ch_mb_total_balance_lost; // transfer - deposit - lost

            // The TOTAL entry is built from the card and company B holders. The dictionary is new
            // on each call, so Add cannot hit a duplicate key.
            _total_taxes.GrossAmount = _card_taxes.GrossAmount + _company_b_taxes.GrossAmount;
            _total_taxes.Tax = _card_taxes.Tax + _company_b_taxes.Tax;
            _split_amount_taxes.Add(Split_Taxes_Amount.TOTAL, _total_taxes);
            _split_amount_taxes.Add(Split_Taxes_Amount.CARD, _card_taxes);
            _split_amount_taxes.Add(Split_Taxes_Amount.COMPANY_B, _company_b_taxes);
            CashierSessionData.split_tax_amounts = _split_amount_taxes;

            // Must run after mb_pending is computed. With pending 25, over 10 and shortfall 5, the
            // result is pending 20 and total_cash_over 5.
            if (_register_shortfall_on_deposit)
            {
                ch_mb_pending = ch_mb_pending - ch_cash_shortfall;
                ch_cash_over = ch_cash_over - ch_cash_shortfall;
            }

            CashierSessionData.total_cash_over = ch_cash_over;
            CashierSessionData.mb_total_balance_lost = ch_mb_total_balance_lost;
            // Deposits only count main-currency cash opened or filled. Foreign and chip amounts
            // are in fill_in_balance instead.
            CashierSessionData.deposits = ch_opening_amount + ch_filler_in;
            CashierSessionData.withdraws = ch_filler_out;
            CashierSessionData.a_total_in = ch_split1;
            CashierSessionData.splitconcept_a = ch_split_concept;
            CashierSessionData.participation_in_draw = ch_part_cashdesk_draw;
            CashierSessionData.b_total_in = ch_split2;
            CashierSessionData.card_encode = ch_card_encode_cash + ch_card_encode_credit_card;
            CashierSessionData.card_encode_credit_card = ch_card_encode_credit_card;
            CashierSessionData.card_print = ch_card_print_cash + ch_card_print_credit_card;
            CashierSessionData.card_print_credit_card = ch_card_print_credit_card;
            CashierSessionData.cards_usage = ch_cards_usage;
            // cards_usage_a and cards_usage_b add up the per-instrument split sums, while
            // cards_usage is the overall sum kept in the branches. Both come from the same rows.
            CashierSessionData.cards_usage_a = ch_devolutions_split1_currency + ch_devolutions_split1_check + ch_card_sales_split1 + ch_devolutions_split1_card_credit + ch_devolutions_split1_card_debit;
            CashierSessionData.cards_usage_b = ch_devolutions_split2_currency + ch_devolutions_split2_check + ch_devolutions_split2_generic + ch_devolutions_split2_card_credit + ch_devolutions_split2_card_debit;
            CashierSessionData.service_charge = ch_service_charge;
            CashierSessionData.service_charge_a = ch_service_charge_a;
            CashierSessionData.service_charge_b = ch_service_charge_b;

            CashierSessionData.commissions_currency_exchange = ch_currency_exchange_split1;
            CashierSessionData.company_b_commissions_currency_exchange = ch_currency_exchange_split2;
            CashierSessionData.total_commission_currency_exchange = ch_currency_exchange_split1 + ch_currency_exchange_split2;
            CashierSessionData.commissions_bank_card = ch_bank_card_commissions_split1;
            CashierSessionData.company_b_commissions_bank_card = ch_bank_card_commissions_split2;
            CashierSessionData.company_b_commissions_debit_card = ch_debit_card_commissions_split2;
            CashierSessionData.company_b_commissions_credit_card = ch_credit_card_commissions_split2;
            // The total bank card commission adds the company A generic commission to every
            // company B commission sum. The company A credit and debit commissions appear
            // separately in the credit and debit amounts below.
            CashierSessionData.total_commission_bank_card = ch_bank_card_commissions_split1 + ch_bank_card_commissions_split2 + ch_debit_card_commissions_split2 + ch_credit_card_commissions_split2;
            CashierSessionData.commissions_check = ch_check_exchange_split1;
            CashierSessionData.company_b_commissions_check = ch_check_exchange_split2;
            CashierSessionData.total_commission_check = ch_check_exchange_split1 + ch_check_exchange_split2;

            // Transfers between cashier sessions.
            CashierSessionData.session_transfers_input = ch_session_transfers_input;
            CashierSessionData.session_transfers_output = ch_session_transfers_output;
            CashierSessionData.session_transfers_currency_input = _session_transfers_currency_input;
            CashierSessionData.session_transfers_currency_output = _session_transfers_currency_output;

            // Reads total_commission and entrances_input back from the struct; total_commission is
            // not set in this method, so its value comes from the caller. The split sums, card
            // sales and cash-in taxes are all included here.
            CashierSessionData.total_cash_in = ch_card_encode_cash +
                                                ch_card_print_cash +
                                                ch_split1 +
                                                ch_split2 +
                                                ch_cards_usage +
                                                ch_part_cashdesk_draw +
                                                ch_service_charge +
                                                CashierSessionData.total_commission +
                                                CashierSessionData.entrances_input +
                                                ch_cash_in_tax_split1 +
                                                ch_cash_in_tax_split2 +
                                                ch_custody_taxes +
                                                ch_provision_taxes +
                                                CashierSessionData.concepts_input +
                                                CashierSessionData.session_transfers_input +
                                                (Misc.IsGamingHallMode() ?
                                                CashierSessionData.collect_amount_to_cashier -  // In casino, only has effect over a cash desk
                                                CashierSessionData.refill_amount_to_cashier     // In casino, only has effect over a cash desk
                                                : 0) +
                                                ch_buffet_amount +
                                                ch_split_concept;

            // Company A bank card amount: exchanges, card sales and commissions. For example, 200
            // + 50 + 6 gives 256.
            CashierSessionData.bank_card_amount_only_a = ch_bank_card_split1
                                                        + ch_card_sales_split1
                                                        + ch_bank_card_commissions_split1;

            CashierSessionData.bank_card_amount_only_b = ch_bank_card_split2
                                                        + ch_bank_card_commissions_split2
                                                        + ch_debit_card_commissions_split2
                                                        + ch_credit_card_commissions_split2
                                                        + ch_devolutions_split2_generic;

            // Adds the card entrances from the struct, which may be the caller's value when the
            // entrance fields were not written above.
            CashierSessionData.total_bank_card = CashierSessionData.bank_card_amount_only_a
                                                 + CashierSessionData.bank_card_amount_only_b
                                                 + CashierSessionData.entrances_input_card;

            // total_cash_advance_bank_card is read from the struct and is not set in this method.
            CashierSessionData.total_bank_card_with_cash_advance = CashierSessionData.total_bank_card + CashierSessionData.total_cash_advance_bank_card;

            CashierSessionData.bank_card_cash_in_card_deposit_split1 = ch_card_sales_split1 + ch_devolutions_split1_card_credit + ch_devolutions_split1_card_debit;
            CashierSessionData.bank_credit_card_cash_in_card_deposit_split1 = ch_devolutions_split1_card_credit;
            CashierSessionData.bank_debit_card_cash_in_card_deposit_split1 = ch_devolutions_split1_card_debit;
            CashierSessionData.check_cash_in_card_deposit_split1 = ch_devolutions_split1_check;
            CashierSessionData.currency_cash_in_card_deposit_split1 = ch_devolutions_split1_currency_exchange;

            CashierSessionData.bank_card_cash_in_card_deposit_split2 = ch_devolutions_split2_generic + ch_devolutions_split2_card_credit + ch_devolutions_split2_card_debit;
            CashierSessionData.bank_credit_card_cash_in_card_deposit_split2 = ch_devolutions_split2_card_credit;
            CashierSessionData.bank_debit_card_cash_in_card_deposit_split2 = ch_devolutions_split2_card_debit;
            CashierSessionData.check_cash_in_card_deposit_split2 = ch_devolutions_split2_check;
            CashierSessionData.currency_cash_in_card_deposit_split2 = ch_devolutions_split2_currency_exchange;

            CashierSessionData.currency_cash_in_card_deposit = _currency_cash_in_card_deposit;

            CashierSessionData.total_machine_ticket_voided = ch_total_machine_ticket_voided;
            CashierSessionData.tickets_swap_chips = (Currency)ch_tickets_swap_chips;
            CashierSessionData.tickets_swap_chips_count = ch_tickets_swap_chips_count;
            CashierSessionData.jackpot_kiosk_payment = (Currency)ch_jackpot_kiosk_payment;
            // Credit and debit card amounts of each company: exchanges plus commissions plus card
            // deposits by that card kind. The totals also add the matching entrance sums.
            CashierSessionData.bank_credit_card_amount_only_a = ch_credit_card_exchange_split1 + ch_credit_card_commissions_split1 + ch_devolutions_split1_card_credit;
            CashierSessionData.bank_credit_card_amount_only_b = ch_credit_card_exchange_split2 + ch_credit_card_commissions_split2 + ch_devolutions_split2_card_credit;
            CashierSessionData.total_bank_credit_card = CashierSessionData.bank_credit_card_amount_only_a
                                                        + CashierSessionData.bank_credit_card_amount_only_b
                                                        + CashierSessionData.entrances_input_credit_card;
            CashierSessionData.bank_debit_card_amount_only_a = ch_debit_card_exchange_split1 + ch_debit_card_commissions_split1 + ch_devolutions_split1_card_debit;
            CashierSessionData.bank_debit_card_amount_only_b = ch_debit_card_exchange_split2 + ch_debit_card_commissions_split2 + ch_devolutions_split2_card_debit;
            CashierSessionData.total_bank_debit_card = CashierSessionData.bank_debit_card_amount_only_a
                                                        + CashierSessionData.bank_debit_card_amount_only_b
                                                        + CashierSessionData.entrances_input_debit_card;

            // Company B check amount also includes the company B check cash advance commission and
            // the company B check commission.
            CashierSessionData.check_amount_only_a = ch_check_exchange_payment_split1 + ch_devolutions_split1_check;
            CashierSessionData.check_amount_only_b = ch_check_exchange_payment_split2 + ch_cash_advance_company_b_check_comissions + ch_devolutions_split2_check + ch_check_exchange_split2;
            // Relies on commissions_check being set above, before this line runs.
            CashierSessionData.total_check = CashierSessionData.check_amount_only_a + CashierSessionData.check_amount_only_b + CashierSessionData.commissions_check + CashierSessionData.entrances_input_check;

            // On a MultiSite center the balance is left as the caller passed it, and the
            // per-currency balance built in the loop is discarded.
            if (!GeneralParam.GetBoolean("MultiSite", "IsCenter", false))
            {
                CashierSessionData.currencies_balance = CurrencyExchange.OrderCurrenciesFromCurrencyConfiguration(_currencies_balance);
            }
            // Each company's currency exchange amount adds the exchanged amount, the exchange
            // commission and the deposits made by currency exchange.
            CashierSessionData.currency_exchange_amount_only_a = ch_currency_exchange_amount_split1 + ch_currency_exchange_split1 + ch_devolutions_split1_currency_exchange;
            CashierSessionData.currency_exchange_amount_only_b = ch_currency_exchange_amount_split2 + ch_currency_exchange_split2 + ch_devolutions_split2_currency_exchange;
            CashierSessionData.total_currency_exchange = CashierSessionData.currency_exchange_amount_only_a
                                                        + CashierSessionData.currency_exchange_amount_only_b
                                                        + CashierSessionData.entrances_input_currency;

            CashierSessionData.points_as_cashin_only_a = ch_points_as_cashin_split1;
            CashierSessionData.points_as_cashin_only_b = ch_points_as_cashin_split2;
            CashierSessionData.points_as_cashin_prize = ch_points_as_cashin_prize;
            // points_as_cashin is the sum of both splits. The prize variant stays separate and is
            // already inside prize_gross.
            CashierSessionData.points_as_cashin = CashierSessionData.points_as_cashin_only_a + CashierSessionData.points_as_cashin_only_b;
            CashierSessionData.fill_in_balance = _fill_in_balance;
            CashierSessionData.fill_out_balance = _fill_out_balance;
            CashierSessionData.currency_cash_in = _currency_cash_in;
            CashierSessionData.currency_cash_in_commissions = _currency_cash_in_commissions;
            CashierSessionData.currency_cash_in_exchange = _currency_cash_in_exchange;
            CashierSessionData.currency_exchange_cash_in = _cash_exchange_to_national_currency;
            CashierSessionData.currency_exchange_cash_out = _cash_exchange_to_foreign_currency;
            CashierSessionData.cash_in_currency_exchange = ch_cash_in_currency_exchange;
            CashierSessionData.cash_out_currency_exchange = ch_cash_out_currency_exchange;
            // Reads total_commission_a from the struct. cards_usage_a also includes the check,
            // card sales and credit/debit deposit sums that are listed here separately, so those
            // amounts appear twice in this sum.
            CashierSessionData.total_cash_in_only_a = ch_split1 + ch_devolutions_split1_check + ch_card_sales_split1 + ch_devolutions_split1_card_credit + ch_devolutions_split1_card_debit
                                                    + CashierSessionData.total_commission_a + ch_cash_in_tax_split1
                                                    + ch_custody_taxes + ch_provision_taxes + ch_service_charge_a + CashierSessionData.cards_usage_a + ch_split_concept;

            // a_total_dev and b_total_dev include the cancellations. They may be reduced again
            // further down when cancellations are treated as undo operations.
            CashierSessionData.a_total_dev = ch_devolutions_split1 + ch_cancelations_split1;
            CashierSessionData.b_total_dev = ch_devolutions_split2 + ch_cancelations_split2; // "Cash out" includes this field, be aware.
            CashierSessionData.refund_cards_usage = ch_not_redeemable_out;
            CashierSessionData.a_refund_cards_usage = ch_craditcard_out;
            CashierSessionData.b_refund_cards_usage = ch_craditcard_out_b;
            // For example, prize gross 1000 minus taxes of 100 and 50, plus a returned coupon tax
            // of 10, gives a payment of 860.
            CashierSessionData.prize_payment = ch_prize_gross + ch_prize_gross_other
                                                - (ch_tax_1 + ch_tax_2 + ch_tax_3) + ch_tax_return_on_prize_coupon;
            CashierSessionData.tax_custody_return = ch_custody_returned_taxes;
            CashierSessionData.decimal_rounding = ch_decimal_rounding;

            // Devolutions, refunds, prize payment, custody returns, rounding, concept outputs and
            // transfers sent out. Every term is a struct field already set above.
            CashierSessionData.total_cash_out = CashierSessionData.a_total_dev
                                                + CashierSessionData.b_total_dev
                                                + CashierSessionData.refund_cards_usage
                                                + CashierSessionData.prize_payment
                                                + CashierSessionData.tax_custody_return
                                                + CashierSessionData.decimal_rounding
                                                + CashierSessionData.concepts_output
                                                + CashierSessionData.session_transfers_output;

            // The company A cash out takes off the whole service charge, whichever company it
            // belongs to.
            CashierSessionData.total_cash_out_only_a = CashierSessionData.a_total_dev
                                                        + CashierSessionData.a_refund_cards_usage
                                                        + CashierSessionData.prize_payment
                                                        + CashierSessionData.tax_custody_return
                                                        - ch_service_charge;

            CashierSessionData.a_total_cash_out = CashierSessionData.a_total_dev + CashierSessionData.prize_payment + CashierSessionData.tax_custody_return;

            CashierSessionData.b_total_cash_out = CashierSessionData.b_total_dev;

            CashierSessionData.national_game_profit = _national_game_profit;
            CashierSessionData.currency_game_profit = _currency_game_profit;
            // For example, deposits 1000 minus withdraws 200 plus cash in 5000 minus cash out 3000
            // gives 2800. Computed before the cancellation adjustment below, which reduces in and
            // out by the same amount and so leaves this value unchanged.
            CashierSessionData.total_in_cashier = CashierSessionData.deposits - CashierSessionData.withdraws + CashierSessionData.total_cash_in - CashierSessionData.total_cash_out;
            CashierSessionData.total_in_cashier_only_a = CashierSessionData.deposits - CashierSessionData.withdraws + CashierSessionData.total_cash_in_only_a - CashierSessionData.total_cash_out_only_a;
            CashierSessionData.prize_gross = ch_prize_gross;
            CashierSessionData.prize_gross_other = ch_prize_gross_other;
            CashierSessionData.prize_taxes_1 = ch_tax_1;
            CashierSessionData.prize_taxes_2 = ch_tax_2;
            CashierSessionData.prize_taxes_3 = ch_tax_3;
            // prize_taxes include the promotion redeemable taxes folded in after the loop.
            CashierSessionData.prize_taxes = CashierSessionData.prize_taxes_1 + CashierSessionData.prize_taxes_2 + CashierSessionData.prize_taxes_3;
            CashierSessionData.tax_returning_on_prize_coupon = ch_tax_return_on_prize_coupon;
            CashierSessionData.promo_re = ch_promotion_redeemable;

            CashierSessionData.promo_nr = ch_not_redeemable_in;
            CashierSessionData.promo_nr_to_re = ch_promotion_transfer_to_redeemable;
            CashierSessionData.cancel_promo_nr = ch_no_redeemable_promotion_cancelled;
            CashierSessionData.cancel_promo_re = ch_redeemable_promotion_cancelled;
            CashierSessionData.redeemable_dev_expired = ch_redeemable_dev_expired;
            CashierSessionData.redeemable_prize_expired = ch_redeemable_prize_expired;
            CashierSessionData.not_redeemable_expired = ch_promotion_expired;
            CashierSessionData.handpay_payment = ch_handpay_payment;
            CashierSessionData.handpay_canceled = ch_manual_handpay_canceled;
            // Stored after the shortfall adjustment, so with the shortfall parameter on it already
            // has the shortfall removed.
            CashierSessionData.mb_pending = ch_mb_pending;

            CashierSessionData.mb_deposit_amount = ch_mb_deposit_amount;

            CashierSessionData.cash_in_tax_split1 = ch_cash_in_tax_split1;
            CashierSessionData.cash_in_tax_split2 = ch_cash_in_tax_split2;
            CashierSessionData.tax_custody = ch_custody_taxes;
            CashierSessionData.tax_provisions = ch_provision_taxes;

            // Each tax level adds the prize tax and both prize-in-kind taxes, e.g. 100 + 5 + 2
            // gives total_tax1 107.
            CashierSessionData.total_tax1 = CashierSessionData.prize_taxes_1 + CashierSessionData.unr_k1_tax1 + CashierSessionData.unr_k2_tax1;
            CashierSessionData.total_tax2 = CashierSessionData.prize_taxes_2 + CashierSessionData.unr_k1_tax2 + CashierSessionData.unr_k2_tax2;
            CashierSessionData.total_tax3 = CashierSessionData.prize_taxes_3 + CashierSessionData.unr_k1_tax3 + CashierSessionData.unr_k2_tax3;

            // When cancellations count as undo operations, they are removed from both the in and
            // the dev side of each company. For example, a_total_in 500, a_total_dev 80 and
            // cancellations 50 give 450 and 30.
            if (GeneralParam.GetBoolean("Cashier", "CancellationAsUndoOperation", false))
            {
                CashierSessionData.a_total_in = CashierSessionData.a_total_in - ch_cancelations_split1;
                CashierSessionData.a_total_dev = CashierSessionData.a_total_dev - ch_cancelations_split1;

                // total_in_b keeps the company B input before its cancellations are removed, and
                // is only written when both conditions hold.
                if (Misc.GetVoucherMode() == 8 && Misc.IsTerminalDrawEnabled())
                {
                    CashierSessionData.total_in_b = CashierSessionData.b_total_in;
                }
                CashierSessionData.b_total_in = CashierSessionData.b_total_in - ch_cancelations_split2;
                CashierSessionData.b_total_dev = CashierSessionData.b_total_dev - ch_cancelations_split2;

                CashierSessionData.total_cash_in = CashierSessionData.total_cash_in - (ch_cancelations_split1 + ch_cancelations_split2);
                CashierSessionData.total_cash_out = CashierSessionData.total_cash_out - (ch_cancelations_split1 + ch_cancelations_split2);
            }

            // When kiosk cash-in is positive, this deduction plus the taxes subtracted in
            // result_cashier remove exactly the kiosk amount. For example, kiosk 100 and taxes 30
            // give a deduction of 70, and 70 + 30 = 100. Zero or negative kiosk cash-in only
            // removes the taxes.
            _total_tax_deductions = ch_kiosk_cashin
            - (CashierSessionData.total_tax1 + CashierSessionData.total_tax2 + CashierSessionData.total_tax3
                        + CashierSessionData.cash_in_tax_split1 + CashierSessionData.cash_in_tax_split2
                        + (CashierSessionData.tax_custody - CashierSessionData.tax_custody_return)
                        // Handpay hold - Withholding purpose Provision
                        + CashierSessionData.tax_provisions);

            if (ch_kiosk_cashin <= 0)
            {
                _total_tax_deductions = 0;
            }

            // Adding back the deposits and withdraws leaves cash in minus cash out minus the
            // deductions. For example, in 5000, out 3000, no kiosk cash-in and taxes 150 give
            // 1850.
            CashierSessionData.result_cashier = CashierSessionData.total_in_cashier
                                                - _total_tax_deductions
                                                - CashierSessionData.deposits
                                                + CashierSessionData.withdraws
                                                - (CashierSessionData.total_tax1 + CashierSessionData.total_tax2 + CashierSessionData.total_tax3
                                                    + CashierSessionData.cash_in_tax_split1 + CashierSessionData.cash_in_tax_split2
                                                    + (CashierSessionData.tax_custody - CashierSessionData.tax_custody_return)
                                                    // Handpay hold - Withholding purpose Provision
                                                    + CashierSessionData.tax_provisions);


            // The company A result removes only the split1 cash-in tax, not the split2 one, and
            // has no kiosk deduction.
            CashierSessionData.result_cashier_only_a = CashierSessionData.total_in_cashier_only_a
                                                        - CashierSessionData.deposits
                                                        + CashierSessionData.withdraws
                                                        - (CashierSessionData.total_tax1 + CashierSessionData.total_tax2 + CashierSessionData.total_tax3
                                                            + CashierSessionData.cash_in_tax_split1
                                                            + (CashierSessionData.tax_custody - CashierSessionData.tax_custody_return)
                                                            // Handpay hold - Withholding purpose Provision
                                                            + CashierSessionData.tax_provisions);

            CashierSessionData.payment_orders = (Currency)ch_payment_orders;
            CashierSessionData.total_credit_line_marker = ch_total_credit_line_marker;
            CashierSessionData.total_credit_line_payback = ch_total_credit_line_payback;

            CashierSessionData.total_buffet_amount = ch_buffet_amount;

            // Net cash: total in cashier plus payment orders, minus what came in as currency
            // exchange, bank card and check, plus national game profit and the net currency
            // exchange cash-in.
            CashierSessionData.cash_net = CashierSessionData.total_in_cashier
                                        + CashierSessionData.payment_orders
                                        - CashierSessionData.total_currency_exchange
                                        - CashierSessionData.total_bank_card
                                        - CashierSessionData.total_check
                                        + CashierSessionData.national_game_profit
                                        + CashierSessionData.cash_in_currency_exchange;
            // The company A net adds the cash desk draw participation that was taken out of split1
            // earlier.
            CashierSessionData.cash_net_only_a = CashierSessionData.total_in_cashier_only_a
                                        + CashierSessionData.participation_in_draw
                                        + CashierSessionData.payment_orders
                                        - CashierSessionData.currency_exchange_amount_only_a
                                        - CashierSessionData.bank_card_amount_only_a
                                        - CashierSessionData.check_amount_only_a;

            // Final balance takes the net cash and removes mobile bank pending and lost amounts,
            // cash advances, credit line markers and kiosk cash-in, and adds cash over.
            CashierSessionData.final_balance = CashierSessionData.cash_net
                                                - ch_mb_pending
                                                - ch_mb_total_balance_lost
                                                + ch_cash_over
                                                - CashierSessionData.total_cash_advance_bank_card
                                                - CashierSessionData.cash_advance_check
                                                - CashierSessionData.cash_advance_check_comissions
                                                - CashierSessionData.total_credit_line_marker
                                                - ch_kiosk_cashin;

            // c2go_total_recharge_minus_withdraw is read from the struct and is not set in this
            // method.
            CashierSessionData.final_balance -= CashierSessionData.c2go_total_recharge_minus_withdraw;

            CashierSessionData.final_balance_only_a = CashierSessionData.cash_net_only_a
                                        - ch_mb_pending
                                        - ch_mb_total_balance_lost;
            // In TV voucher mode, rounding and the whole service charge are also taken out of the
            // company A final balance.
            if (Misc.IsVoucherModeTV())
            {
                CashierSessionData.final_balance_only_a = CashierSessionData.final_balance_only_a - CashierSessionData.decimal_rounding - CashierSessionData.service_charge;
            }

            // Reads total_commission_b from the struct. The company B final balance adds the
            // company B service charge, input, card usage and commissions, and removes its cash
            // out, exchanges, bank cards and checks.
            CashierSessionData.final_balance_only_b = CashierSessionData.b_total_in
                                                        + CashierSessionData.cards_usage_b
                                                        + CashierSessionData.total_commission_b
                                                        - CashierSessionData.b_total_cash_out
                                                        - CashierSessionData.currency_exchange_amount_only_b
                                                        - CashierSessionData.bank_card_amount_only_b
                                                        - CashierSessionData.check_amount_only_b
                                                        + CashierSessionData.service_charge_b;

            // Gross company A input adds back the split1 cash-in tax, custody and provisions, all
            // of which were recorded apart from a_total_in.
            CashierSessionData.report_a_total_in_gross = CashierSessionData.a_total_in + CashierSessionData.cash_in_tax_split1 + CashierSessionData.tax_custody + CashierSessionData.tax_provisions;

            // Variables for excel report are calculated here
            CashierSessionData.report_a_total_in_net = (Currency)Math.Round((decimal)CashierSessionData.a_total_in / (1 + (CashierSessionData.split_a_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            // The net is the gross divided by one plus the rate, and the tax is the net times the
            // rate, each rounded to 2 decimals away from zero. For example, a_total_in 110 at
            // split_a_tax_pct 10 gives net 100.00 and taxes 10.00.
            CashierSessionData.report_a_total_in_taxes = (Currency)Math.Round((decimal)(CashierSessionData.report_a_total_in_net * (Currency)(CashierSessionData.split_a_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            // Company B is netted after its devolutions. For example, in 230, dev 10 and 10
            // percent give (230 - 10) / 1.1 = 200.00 and taxes 20.00.
            CashierSessionData.report_b_total_in_dev_net = (Currency)Math.Round(((decimal)CashierSessionData.b_total_in - (decimal)CashierSessionData.b_total_dev) / (1 + (CashierSessionData.split_b_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            CashierSessionData.report_b_total_in_dev_taxes = (Currency)Math.Round((decimal)(CashierSessionData.report_b_total_in_dev_net * (Currency)(CashierSessionData.split_b_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            CashierSessionData.report_a_total_dev_gross = CashierSessionData.a_total_dev;
            // Company A devolutions are netted the same way as its input, e.g. 22 at 10 percent
            // gives 20.00 and 2.00.
            CashierSessionData.report_a_total_dev_net = (Currency)Math.Round((decimal)CashierSessionData.report_a_total_dev_gross / (1 + (CashierSessionData.split_a_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            CashierSessionData.report_a_total_dev_taxes = (Currency)Math.Round((decimal)(CashierSessionData.report_a_total_dev_net * (Currency)(CashierSessionData.split_a_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            CashierSessionData.report_prize_gross = CashierSessionData.prize_gross;
            CashierSessionData.report_prize_taxes_1 = CashierSessionData.prize_taxes_1;
            CashierSessionData.report_prize_taxes_2 = CashierSessionData.prize_taxes_2;
            CashierSessionData.report_prize_taxes_3 = CashierSessionData.prize_taxes_3;
            // Tax base is net input minus net devolutions minus prize gross, e.g. 100 - 20 - 50 =
            // 30, which gives taxes of 3.00 at 10 percent.
            CashierSessionData.report_a_base_taxes = CashierSessionData.report_a_total_in_net - CashierSessionData.report_a_total_dev_net - CashierSessionData.prize_gross;
            CashierSessionData.report_a_taxes = (Currency)Math.Round((decimal)(CashierSessionData.report_a_base_taxes * (Currency)(CashierSessionData.split_a_tax_pct / 100)), 2, MidpointRounding.AwayFromZero);
            // For example, net 100 plus taxes 10, minus gross devolutions 22 and prizes 50, plus
            // prize taxes 5, gives 43.
            CashierSessionData.report_a_total_in_cashier = CashierSessionData.report_a_total_in_net + CashierSessionData.report_a_total_in_taxes - CashierSessionData.report_a_total_dev_gross - CashierSessionData.report_prize_gross + CashierSessionData.report_prize_taxes_1 + CashierSessionData.report_prize_taxes_2 + CashierSessionData.report_prize_taxes_3;
            CashierSessionData.report_b_total_in_cashier = CashierSessionData.report_b_total_in_dev_net + CashierSessionData.report_b_total_in_dev_taxes;
            CashierSessionData.report_total_in_cashier = CashierSessionData.report_a_total_in_cashier + CashierSessionData.report_b_total_in_cashier;
            // Company A input taxes plus the whole company B net and taxes.
            CashierSessionData.report_funds_non_redeemable_promotion = CashierSessionData.report_a_total_in_taxes + CashierSessionData.report_b_total_in_dev_net + CashierSessionData.report_b_total_in_dev_taxes;

            CashierSessionData.chips_purchase = _chips_purchase;
            CashierSessionData.chips_sale = _chips_sale;
            CashierSessionData.short_currency = _currency_cash_closing_short;
            CashierSessionData.over_currency = _currency_cash_closing_over;
            // Cash in without company B input, and cash out without company B devolutions. Both
            // are taken after any cancellation adjustment.
            CashierSessionData.total_cash_in_aux = CashierSessionData.total_cash_in - CashierSessionData.b_total_in;
            CashierSessionData.b_total_dev_only_a = CashierSessionData.total_cash_out - CashierSessionData.b_total_dev;

            // TITO 
            if (TITO.Utils.IsTitoMode())
            {
                // Ticket fields are only written in TITO mode; otherwise the struct keeps its
                // earlier ticket values.
                CashierSessionData.tickets_created_count = ch_promo_created_count;
                CashierSessionData.tickets_created_amount = ch_promo_created_amount;
                CashierSessionData.tickets_cancelled_count = ch_cashier_canceled_count;
                CashierSessionData.tickets_cancelled_amount = ch_cash_out_amount;
                CashierSessionData.tickets_played_machine_count = ch_machine_played_count;
                CashierSessionData.tickets_played_machine_amount = ch_machine_played_amount;
                CashierSessionData.tickets_created_machine_count = ch_machine_created_count;
                CashierSessionData.tickets_created_machine_amount = ch_machine_created_amount;

                CashierSessionData.tickets_created_amount_redeemable_handpay = (Currency)ch_handpay_redeemable_created;
                CashierSessionData.tickets_created_amount_redeemable_jackpot = (Currency)ch_jackpot_created_redeemable;
                CashierSessionData.tickets_created_redeemable_handpay_count = ch_handpay_created_redeemable_count;
                CashierSessionData.tickets_created_redeemable_jackpot_count = ch_jackpot_created_redeemable_count;
                CashierSessionData.tickets_cancelled_redeemable_handpay = (Currency)ch_handpay_canceled_redeemable;
                CashierSessionData.tickets_cancelled_redeemable_jackpot = (Currency)ch_jackpot_canceled_redeemable;
                CashierSessionData.tickets_cancelled_redeemable_handpay_count = ch_handpay_paid_redeemable_count;
                CashierSessionData.tickets_cancelled_redeemable_jackpot_count = ch_cashier_paid_jackpot_redeemable_count;

                CashierSessionData.handpay_tito_hold = (Currency)ch_handpay_manual_hold;

                // Canceled or redeemed tickets also count those created offline, with their amount
                // added to the cancelled amount.
                CashierSessionData.tickets_canceled_or_redeemed_count = ch_cashier_canceled_count + ch_cashier_printed_cashable_offline_count;
                CashierSessionData.tickets_canceled_or_redeemed_amount = ch_cash_out_amount + ch_promo_created_cashhable_offline;

                CashierSessionData.tickets_expired_promo_redeemable = (Currency)ch_expired_promo_redeemable;
                CashierSessionData.tickets_expired_promo_no_redeemable = (Currency)ch_expired_promo_no_redeemable;
                CashierSessionData.tickets_expired_redeemable = (Currency)ch_expired_cashable;

                CashierSessionData.tickets_expired_promo_redeemable_count = ch_promo_expired_redeemable_count;
                CashierSessionData.tickets_expired_promo_no_redeemable_count = ch_promo_expired_no_redeemable_count;
                CashierSessionData.tickets_expired_redeemable_count = ch_promo_expired_cashable_count;

                CashierSessionData.tickets_cashier_printed_cashable = (Currency)ch_cash_amount_cashier_printed;
                CashierSessionData.tickets_cashier_printed_promo_redeemable = (Currency)ch_cash_in_amount;
                CashierSessionData.tickets_cashier_printed_promo_no_redeemable = (Currency)ch_created_promo_no_redeemable;
                CashierSessionData.tickets_machine_printed_cashable = (Currency)ch_machine_printed_created;
                CashierSessionData.tickets_machine_printed_promo_no_redeemable = (Currency)ch_machine_printed_promo_no_redeemable;
                CashierSessionData.tickets_cashier_paid_cashable = (Currency)ch_cash_amount_cashier_paid;
                CashierSessionData.tickets_cashier_paid_promo_redeemable = (Currency)ch_cash_amount_cashier_promo_redeemable;
                CashierSessionData.tickets_machine_played_cashable = (Currency)ch_machine_played_cashable;
                CashierSessionData.tickets_machine_played_promo_redeemable = (Currency)ch_machine_played_promo_redeemable;
                CashierSessionData.tickets_machine_played_promo_no_redeemable = (Currency)ch_machine_played_promo_no_redeemable;
                CashierSessionData.tickets_cashier_expired_redeemed = (Currency)ch_cash_amount_cashier_expired_paid;

                CashierSessionData.tickets_cashier_printed_cashable_count = ch_cashier_printed_cashable_count;
                CashierSessionData.tickets_cashier_printed_promo_redeemable_count = ch_cashier_printed_promo_redeemable_count;
                CashierSessionData.tickets_cashier_printed_promo_no_redeemable_count = ch_cashier_printed_promo_no_redeemable_count;
                CashierSessionData.tickets_machine_printed_cashable_count = ch_machine_printed_cashable_count;
                CashierSessionData.tickets_machine_printed_promo_no_redeemable_count = ch_machine_printed_promo_no_redeemable_count;
                CashierSessionData.tickets_cashier_paid_cashable_count = ch_cashier_paid_cashable_count;
                CashierSessionData.tickets_cashier_paid_promo_redeemable_count = ch_cashier_paid_promo_redeemable_count;
                CashierSessionData.tickets_machine_played_cashable_count = ch_machine_played_cashable_count;
                CashierSessionData.tickets_machine_played_promo_redeemable_count = ch_machine_played_promo_redeemable_count;
                CashierSessionData.tickets_machine_played_promo_no_redeemable_count = ch_machine_played_promo_no_redeemable_count;
                CashierSessionData.tickets_cashier_expired_redeemed_count = ch_cashier_expired_paid_cashable_count;

                // For example, 120 redeemed offline and 100 created offline give an offline amount
                // of 20; counts of 3 and 2 give 1.
                CashierSessionData.tickets_offline_amount = (Currency)(ch_cash_amount_cashier_expired_paid_offline - ch_promo_created_cashhable_offline);
                CashierSessionData.tickets_offline_count = ch_cashier_canceled_offline_count - ch_cashier_printed_cashable_offline_count;
            }
        }
    } // CashierSessionsReports
}
