/*
 * Declares the report totals of TYPE_CASHIER_SESSION_STATS as public fields that any code can read
 * or write directly. They come in four kinds: Currency amounts, Int32 ticket counts, per-currency
 * tallies in SortedDictionary fields keyed by CurrencyIsoType, and one dictionary of split tax
 * amounts. No member here computes or checks a value, so keeping related fields consistent is up
 * to the code that fills them.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public partial class Cashier
  {
    // TYPE_CASHIER_SESSION_STATS (part): the totals that CSReports.CashierSessionsReports.FillCashierSessionDataFromDt
    // fills from the grouped movements of the session, for the session reports and vouchers.
    public partial class TYPE_CASHIER_SESSION_STATS
    {
      /// <summary>
      /// Names with a_ or b_ prefixes or _only_a or _only_b suffixes pair the same kind of total as
      /// two separate fields. Nothing here adds them together, so a reader who needs the combined
      /// figure must sum both fields.
      /// </summary>
      public Currency a_refund_cards_usage;
      public Currency a_total_cash_out;
      public Currency b_refund_cards_usage;
      /// <summary>
      /// The _split1 and _split2 fields come in pairs, one field per part. No total over both parts
      /// is stored, so a change to one part does not update any other field.
      /// </summary>
      public Currency bank_card_cash_in_card_deposit_split1;
      public Currency bank_card_cash_in_card_deposit_split2;
      public Currency bank_credit_card_amount_only_a;
      public Currency bank_credit_card_amount_only_b;
      public Currency bank_credit_card_cash_in_card_deposit_split1;
      public Currency bank_credit_card_cash_in_card_deposit_split2;
      public Currency bank_debit_card_amount_only_a;
      public Currency bank_debit_card_amount_only_b;
      public Currency bank_debit_card_cash_in_card_deposit_split1;
      public Currency bank_debit_card_cash_in_card_deposit_split2;
      public Currency c2go_commissions_split1;
      public Currency c2go_commissions_split2;
      public Currency c2go_net_amount_recharge_external_split1;
      public Currency c2go_net_amount_recharge_external_split2;
      public Currency c2go_net_amount_recharge_internal_split1;
      public Currency c2go_net_amount_recharge_internal_split2;
      public Currency card_print_credit_card;
      public Currency cards_usage_a;
      public Currency cash_net;
      public Currency cash_net_only_a;
      public Currency cash_out_currency_exchange;
      public Currency check_cash_in_card_deposit_split1;
      public Currency check_cash_in_card_deposit_split2;
      /// <summary>
      /// Because these are SortedDictionary fields, enumerating them yields currencies in
      /// CurrencyIsoType key order. Report rows built from them therefore come out in a stable
      /// order.
      /// </summary>
      public SortedDictionary<CurrencyIsoType, decimal> collect_currency_amount_to_cage;
      public SortedDictionary<CurrencyIsoType, decimal> collect_currency_amount_to_cashier;
      public Currency entrances_input_card;
      public Currency entrances_input_check;
      public Currency entrances_input_credit_card;
      public Currency entrances_input_currency;
      public Currency entrances_input_debit_card;
      public Currency handpay_tito_hold;
      public Currency jackpot_kiosk_payment;
      /// <summary>
      /// The three prize taxes are three separate fields rather than a collection, so code that
      /// handles one tax must name its own field. The report_prize_taxes_1 to 3 fields follow the
      /// same pattern.
      /// </summary>
      public Currency prize_taxes_1_pr_re;
      public Currency prize_taxes_2_pr_re;
      public Currency prize_taxes_3_pr_re;
      /// <summary>
      /// Refills and collections each keep two separate per-currency dictionaries, one ending
      /// _to_cage and one ending _to_cashier. An amount booked in one is not reflected in the
      /// other.
      /// </summary>
      public SortedDictionary<CurrencyIsoType, decimal> refill_currency_amount_to_cage;
      public SortedDictionary<CurrencyIsoType, decimal> refill_currency_amount_to_cashier;
      public Currency report_a_base_taxes;
      public Currency report_a_taxes;
      public Currency report_a_total_dev_gross;
      public Currency report_a_total_dev_net;
      public Currency report_a_total_dev_taxes;
      public Currency report_a_total_in_cashier;
      public Currency report_a_total_in_gross;
      public Currency report_a_total_in_net;
      public Currency report_a_total_in_taxes;
      public Currency report_b_total_in_cashier;
      public Currency report_b_total_in_dev_net;
      public Currency report_b_total_in_dev_taxes;
      public Currency report_funds_non_redeemable_promotion;
      public Currency report_prize_gross;
      public Currency report_prize_taxes_1;
      public Currency report_prize_taxes_2;
      public Currency report_prize_taxes_3;
      public Currency report_total_in_cashier;
      public Currency result_cashier_only_a;
      /// <summary>
      /// Transfer inputs and outputs are kept in separate dictionaries, so a net transfer per
      /// currency has to be computed as input minus output for the same key.
      /// </summary>
      public SortedDictionary<CurrencyIsoType, decimal> session_transfers_currency_input;
      public SortedDictionary<CurrencyIsoType, decimal> session_transfers_currency_output;
      /// <summary>
      /// This is a plain Dictionary, so the order in which its split tax entries are enumerated is
      /// not guaranteed.
      /// </summary>
      public Dictionary<Split_Taxes_Amount, Split_Tax_Amount> split_tax_amounts;
      public Currency tickets_canceled_or_redeemed_amount;
      /// <summary>
      /// Each count is an Int32 held apart from its Currency amount. For example,
      /// tickets_created_machine_count and tickets_created_machine_amount must be updated together
      /// by the filler.
      /// </summary>
      public Int32 tickets_canceled_or_redeemed_count;
      public Currency tickets_created_amount_redeemable_handpay;
      public Currency tickets_created_amount_redeemable_jackpot;
      public Currency tickets_created_machine_amount;
      public Int32 tickets_created_machine_count;
      public Int32 tickets_created_redeemable_handpay_count;
      public Int32 tickets_created_redeemable_jackpot_count;
      public Int32 tickets_expired_promo_no_redeemable_count;
      public Int32 tickets_expired_promo_redeemable_count;
      public Int32 tickets_expired_redeemable_count;
      public Currency tickets_offline_amount;
      public Int32 tickets_offline_count;
      public Currency tickets_played_machine_amount;
      public Int32 tickets_played_machine_count;
      public Currency total_bank_card_with_cash_advance;
      public Currency total_cash_in_aux;
      public Currency total_cash_in_only_a;
      public Currency total_cash_out_only_a;
      public Currency total_in_cashier;
      public Currency total_in_cashier_only_a;
      public Currency total_machine_ticket_voided;
    } // TYPE_CASHIER_SESSION_STATS
  } // Cashier
}
