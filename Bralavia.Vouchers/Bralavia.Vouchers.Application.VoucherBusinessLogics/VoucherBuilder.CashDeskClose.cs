// VoucherBuilder (Bralavia), part: the cash desk close vouchers, built by the cashier's WELVOLIA.Common.VoucherBuilder
// from the session stats the voucher information carries, taken back to the cashier's shape.
using System;
using System.Collections;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  public static partial class VoucherBuilder
  {
    // The vouchers of a cash desk close (the gaming table's session gets no unbalanced voucher), saved when printed.
    public static ArrayList CashDeskClose(VoucherBuilderCashDeskCloseDto VoucherInformation, SqlTransaction SQLTransaction)
    {
      // The stats are converted first and then handed over, together with the operation id, mode
      // and gaming-table flag, in the order the library's signature takes them. The ArrayList the
      // library returns is passed back unchanged. The transaction is handed on as given; nothing
      // here opens, commits or disposes it, so its lifetime stays with the caller. A null
      // VoucherInformation throws NullReferenceException on the first member access, before the
      // library is reached.
      return WELVOLIA.Common.VoucherBuilder.CashDeskClose(ToCashierSessionStats(VoucherInformation.CashierSessionStats),
                                                          VoucherInformation.OperationId,
                                                          VoucherInformation.Mode,
                                                          SQLTransaction,
                                                          VoucherInformation.IsUserGamingTable);
    } // CashDeskClose

    // The cashier's session stats from the voucher library's copy (what TypeVoucherSessionStatsMapper copies, but the
    // closing stock and the liabilities, which no cash desk close voucher prints).
    private static Cashier.TYPE_CASHIER_SESSION_STATS ToCashierSessionStats(Bralavia.Vouchers.Application.TypeVoucherSessionStats.TypeVoucherSessionStats Stats)
    {
      Cashier.TYPE_CASHIER_SESSION_STATS _stats;

      // The instance is created before the null check so that both exits return the same kind of
      // value: a fresh object when there is nothing to copy, and a filled one otherwise.
      _stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
      // A null source yields the fresh, unfilled instance instead of null, so the library call in
      // CashDeskClose always receives a stats object from here. Every field then holds whatever
      // construction of the type leaves in it.
      if (Stats == null)
      {
        return _stats;
      }

      // From here on, each line reads exactly one property and writes exactly one field. No value
      // is summed, rounded or recomputed, so derived figures such as FinalBalance or ResultCashier
      // arrive already worked out in the source. The order of the assignments carries no meaning,
      // because no line reads a field an earlier line wrote. A field added to either type needs
      // its own line here, or it keeps the value the fresh instance had.
      _stats.deposits = Stats.Deposits;
      // The cash advance commissions for check, bank transfer, generic, debit and credit card are
      // copied next to the cash advance amounts. Their company B counterparts are scattered
      // further down and are copied just as independently.
      _stats.cash_advance_check_comissions = Stats.CashAdvanceCheckComissions;
      _stats.cash_advance_bank_transfer_comissions = Stats.CashAdvanceBankTransferComissions;
      _stats.cash_advance_generic_card_comissions = Stats.CashAdvanceGenericCardComissions;
      _stats.cash_advance_debit_card_comissions = Stats.CashAdvanceDebitCardComissions;
      _stats.cash_advance_credit_card_comissions = Stats.CashAdvanceCreditCardComissions;
      _stats.cash_advance_generic_card = Stats.CashAdvanceGenericCard;
      _stats.cash_advance_debit_card = Stats.CashAdvanceDebitCard;
      _stats.cash_advance_credit_card = Stats.CashAdvanceCreditCard;
      // Transfers out and in stay two separate fields and are not netted. For example, an output
      // of 200 and an input of 150 arrive as 200 and 150, and any difference is left to the code
      // that reads them.
      _stats.session_transfers_output = Stats.SessionTransfersOutput;
      _stats.session_transfers_input = Stats.SessionTransfersInput;
      _stats.entrances_currency_input = Stats.EntrancesCurrencyInput;
      _stats.concepts_currency_output = Stats.ConceptsCurrencyOutput;
      _stats.concepts_currency_input = Stats.ConceptsCurrencyInput;
      _stats.handpay_manual_ticket_payment = Stats.HandpayManualTicketPayment;
      _stats.company_b_cash_advance_credit_card_comissions = Stats.CompanyBCashAdvanceCreditCardComissions;
      _stats.handpay_ticket_payment = Stats.HandpayTicketPayment;
      _stats.concepts_input = Stats.ConceptsInput;
      _stats.total_credit_line_payback = Stats.TotalCreditLinePayback;
      _stats.total_credit_line_marker = Stats.TotalCreditLineMarker;
      // Commission totals and their split parts (bank card, check, currency exchange, and the
      // company B ones) are copied side by side. Nothing checks that the parts add up to the
      // total.
      _stats.total_commission_currency_exchange = Stats.TotalCommissionCurrencyExchange;
      _stats.company_b_commissions_currency_exchange = Stats.CompanyBCommissionsCurrencyExchange;
      _stats.total_commission_check = Stats.TotalCommissionCheck;
      _stats.commissions_check = Stats.CommissionsCheck;
      _stats.total_commission_bank_card = Stats.TotalCommissionBankCard;
      _stats.company_b_commissions_credit_card = Stats.CompanyBCommissionsCreditCard;
      _stats.company_b_commissions_debit_card = Stats.CompanyBCommissionsDebitCard;
      _stats.company_b_commissions_bank_card = Stats.CompanyBCommissionsBankCard;
      _stats.commissions_bank_card = Stats.CommissionsBankCard;
      _stats.commissions_currency_exchange = Stats.CommissionsCurrencyExchange;
      _stats.concepts_output = Stats.ConceptsOutput;
      _stats.chips_sale = Stats.ChipsSale;
      _stats.company_b_cash_advance_debit_card_comissions = Stats.CompanyBCashAdvanceDebitCardComissions;
      _stats.company_b_cash_advance_check_comissions = Stats.CompanyBCashAdvanceCheckComissions;
      _stats.company_b_cash_advance_bank_transfer_comissions = Stats.CompanyBCashAdvanceBankTransferComissions;
      // The pinpad flag is copied under the names as they stand; its value is not inspected.
      _stats.m_cashier_session_has_pinpad_operations = Stats.MCashierSessionHasPinpadOperations;
      _stats.vouchers_delivered_amount = Stats.VouchersDeliveredAmount;
      // These two counts are the only values in the method that need an explicit (Int32)
      // conversion, because their source type differs from the fields'. A value outside Int32's
      // range follows the language's rule for the source type: a decimal source throws
      // OverflowException, and an integral one wraps in an unchecked context.
      _stats.vouchers_no_delivered = (Int32)Stats.VouchersNoDelivered;
      _stats.vouchers_delivered = (Int32)Stats.VouchersDelivered;
      _stats.service_charge_b = Stats.ServiceChargeB;
      _stats.service_charge_a = Stats.ServiceChargeA;
      // The c2go figures come as a set: recharges only A and only B, withdrawals internal and
      // external, card replacement and total commissions. Each is copied alone, with no check that
      // the parts agree.
      _stats.c2go_net_amount_withdrawal_external = Stats.C2goNetAmountWithdrawalExternal;
      _stats.c2go_net_amount_withdrawal_internal = Stats.C2goNetAmountWithdrawalInternal;
      _stats.c2go_amount_card_replacement = Stats.C2goAmountCardReplacement;
      _stats.c2go_total_commissions = Stats.C2goTotalCommissions;
      _stats.c2go_net_amount_recharge_only_b = Stats.C2goNetAmountRechargeOnlyB;
      _stats.c2go_net_amount_recharge_only_a = Stats.C2goNetAmountRechargeOnlyA;
      _stats.company_b_cash_advance_generic_card_comissions = Stats.CompanyBCashAdvanceGenericCardComissions;
      _stats.kiosk_withdrawal = Stats.KioskWithdrawal;
      _stats.operational_deposits = Stats.OperationalDeposits;
      // The cashier and cage collect and refill amounts are four separate directions, copied one
      // by one. Nothing here pairs a collect with a refill or nets them.
      _stats.add_withdrawmoney_amount_to_cashier = Stats.AddWithdrawmoneyAmountToCashier;
      _stats.add_amount_to_collect_from_cashier = Stats.AddAmountToCollectFromCashier;
      _stats.collect_amount_to_cashier = Stats.CollectAmountToCashier;
      _stats.refill_amount_to_cashier = Stats.RefillAmountToCashier;
      _stats.collect_amount_to_cage = Stats.CollectAmountToCage;
      _stats.refill_amount_to_cage = Stats.RefillAmountToCage;
      _stats.tickets_cancelled_count = Stats.TicketsCancelledCount;
      _stats.tickets_cancelled_amount = Stats.TicketsCancelledAmount;
      // Over and short amounts are both kept as given, so a session can carry both an over and a
      // short currency figure; no single net difference is formed here.
      _stats.total_cash_over = Stats.TotalCashOver;
      _stats.currency_cash_in_card_deposit = Stats.CurrencyCashInCardDeposit;
      _stats.currency_cash_in_card_deposit_split2 = Stats.CurrencyCashInCardDepositSplit2;
      _stats.currency_cash_in_card_deposit_split1 = Stats.CurrencyCashInCardDepositSplit1;
      _stats.kiosk_refill = Stats.KioskRefill;
      _stats.chips_purchase = Stats.ChipsPurchase;
      _stats.company_b_commissions_check = Stats.CompanyBCommissionsCheck;
      _stats.tax_custody = Stats.TaxCustody;
      _stats.over_currency = Stats.OverCurrency;
      _stats.short_currency = Stats.ShortCurrency;
      _stats.total_currency_exchange = Stats.TotalCurrencyExchange;
      _stats.currency_exchange_amount_only_b = Stats.CurrencyExchangeAmountOnlyB;
      _stats.currency_exchange_amount_only_a = Stats.CurrencyExchangeAmountOnlyA;
      _stats.total_bank_debit_card = Stats.TotalBankDebitCard;
      _stats.tax_custody_return = Stats.TaxCustodyReturn;
      _stats.total_bank_card = Stats.TotalBankCard;
      _stats.bank_card_amount_only_b = Stats.BankCardAmountOnlyB;
      _stats.bank_card_amount_only_a = Stats.BankCardAmountOnlyA;
      // CollectedDiff is taken as given rather than recomputed from Collected. For example,
      // Collected 1000 with CollectedDiff 20 stays 1000 and 20 even if another field implies
      // another difference.
      _stats.collected_diff = Stats.CollectedDiff;
      _stats.collected = Stats.Collected;
      _stats.total_cash_out = Stats.TotalCashOut;
      _stats.prize_payment = Stats.PrizePayment;
      _stats.refund_cards_usage = Stats.RefundCardsUsage;
      _stats.b_total_cash_out = Stats.BTotalCashOut;
      _stats.b_total_dev_only_a = Stats.BTotalDevOnlyA;
      _stats.b_total_dev = Stats.BTotalDev;
      _stats.a_total_dev = Stats.ATotalDev;
      _stats.total_cash_in = Stats.TotalCashIn;
      _stats.cards_usage_b = Stats.CardsUsageB;
      _stats.cards_usage = Stats.CardsUsage;
      _stats.card_encode_credit_card = Stats.CardEncodeCreditCard;
      _stats.b_total_in = Stats.BTotalIn;
      _stats.a_total_in = Stats.ATotalIn;
      _stats.payment_orders = Stats.PaymentOrders;
      _stats.withdraws = Stats.Withdraws;
      _stats.cash_out_handpay = Stats.CashOutHandpay;
      _stats.check_amount_only_a = Stats.CheckAmountOnlyA;
      _stats.bank_transfer_amount_only_a = Stats.BankTransferAmountOnlyA;
      _stats.bank_transfer_amount_only_b = Stats.BankTransferAmountOnlyB;
      _stats.total_bank_credit_card = Stats.TotalBankCreditCard;
      _stats.total_check = Stats.TotalCheck;
      // This is the one field whose source name differs by more than casing and underscores:
      // TotalTransfer lands in total_bank_transfer. A search for a matching name will not find
      // this pair.
      _stats.total_bank_transfer = Stats.TotalTransfer;
      // The split names and the enabled flag travel with the amounts. String fields are copied as
      // references, so both objects share the same immutable strings.
      _stats.split_b_company_name = Stats.SplitBCompanyName;
      _stats.split_enabled_b = Stats.SplitEnabledB;
      _stats.split_a_company_name = Stats.SplitACompanyName;
      // The only-A and only-B final balances are copied separately from final_balance further
      // down. Nothing checks that the two parts sum to the whole; for example, 300 and 200 beside
      // a final balance of 450 pass through as they are.
      _stats.final_balance_only_b = Stats.FinalBalanceOnlyB;
      _stats.final_balance_only_a = Stats.FinalBalanceOnlyA;
      _stats.check_amount_only_b = Stats.CheckAmountOnlyB;
      _stats.handpay_canceled = Stats.HandpayCanceled;
      _stats.handpay_payment = Stats.HandpayPayment;
      _stats.points_as_cashin = Stats.PointsAsCashin;
      _stats.points_as_cashin_only_b = Stats.PointsAsCashinOnlyB;
      _stats.points_as_cashin_only_a = Stats.PointsAsCashinOnlyA;
      // The promotional amounts and their cancellations further down are kept apart, with no
      // netting of a promotion against its cancellation.
      _stats.promo_nr_to_re = Stats.PromoNrToRe;
      _stats.promo_nr = Stats.PromoNr;
      _stats.prize_gross = Stats.PrizeGross;
      _stats.final_balance = Stats.FinalBalance;
      _stats.mb_pending = Stats.MbPending;
      _stats.mb_total_balance_lost = Stats.MbTotalBalanceLost;
      _stats.currencies_balance = Stats.CurrenciesBalance;
      _stats.fill_in_balance = Stats.FillInBalance;
      _stats.currency_cash_in = Stats.CurrencyCashIn;
      _stats.currency_cash_in_exchange = Stats.CurrencyCashInExchange;
      _stats.currency_cash_in_commissions = Stats.CurrencyCashInCommissions;
      _stats.fill_out_balance = Stats.FillOutBalance;
      _stats.currency_exchange_cash_in = Stats.CurrencyExchangeCashIn;
      _stats.currency_exchange_cash_out = Stats.CurrencyExchangeCashOut;
      // The single prize_taxes figure and the three numbered taxes further down are copied
      // independently; the single figure is not rebuilt as their sum.
      _stats.prize_taxes = Stats.PrizeTaxes;
      _stats.decimal_rounding = Stats.DecimalRounding;
      _stats.service_charge = Stats.ServiceCharge;
      _stats.currency_game_profit = Stats.CurrencyGameProfit;
      _stats.current_card_withdrawal_total = Stats.CurrentCardWithdrawalTotal;
      _stats.total_in_b = Stats.TotalInB;
      _stats.external_kiosk_total = Stats.ExternalKioskTotal;
      _stats.initial_amount = Stats.InitialAmount;
      _stats.result_cashier = Stats.ResultCashier;
      _stats.cancel_promo_nr = Stats.CancelPromoNr;
      _stats.cancel_promo_re = Stats.CancelPromoRe;
      _stats.card_encode = Stats.CardEncode;
      _stats.card_print = Stats.CardPrint;
      _stats.cash_advance_check = Stats.CashAdvanceCheck;
      _stats.cash_advance_bank_transfer = Stats.CashAdvanceBankTransfer;
      _stats.cash_in_currency_exchange = Stats.CashInCurrencyExchange;
      _stats.cash_in_tax_split1 = Stats.CashInTaxSplit1;
      _stats.cash_in_tax_split2 = Stats.CashInTaxSplit2;
      _stats.chips_sale_register_total = Stats.ChipsSaleRegisterTotal;
      _stats.entrances_input = Stats.EntrancesInput;
      _stats.gt_tournaments_enroll_in = Stats.GtTournamentsEnrollIn;
      _stats.gt_tournaments_payment_prizes = Stats.GtTournamentsPaymentPrizes;
      _stats.gt_tournaments_rebuy_in = Stats.GtTournamentsRebuyIn;
      _stats.handpay_ticket_payment_gross_amount = Stats.HandpayTicketPaymentGrossAmount;
      _stats.handpay_ticket_payment_gross_amount_cancelation = Stats.HandpayTicketPaymentGrossAmountCancelation;
      _stats.mb_deposit_amount = Stats.MbDepositAmount;
      _stats.national_game_profit = Stats.NationalGameProfit;
      _stats.not_redeemable_expired = Stats.NotRedeemableExpired;
      _stats.participation_in_draw = Stats.ParticipationInDraw;
      _stats.prize_gross_other = Stats.PrizeGrossOther;
      // Each numbered prize tax is copied together with its name string, so the amount and the
      // label stay paired by position: tax 1 with name 1, and so on.
      _stats.prize_taxes_1 = Stats.PrizeTaxes1;
      _stats.prize_taxes_1_name = Stats.PrizeTaxes1Name;
      _stats.prize_taxes_2 = Stats.PrizeTaxes2;
      _stats.prize_taxes_2_name = Stats.PrizeTaxes2Name;
      _stats.prize_taxes_3 = Stats.PrizeTaxes3;
      _stats.prize_taxes_3_name = Stats.PrizeTaxes3Name;
      _stats.promo_re = Stats.PromoRe;
      _stats.psa_adjustment = Stats.PsaAdjustment;
      _stats.redeemable_dev_expired = Stats.RedeemableDevExpired;
      _stats.redeemable_prize_expired = Stats.RedeemablePrizeExpired;
      _stats.settlement_newtin = Stats.SettlementNewtin;
      _stats.settlement_venue_newtin = Stats.SettlementVenueNewtin;
      _stats.show_short_over = Stats.ShowShortOver;
      _stats.split_a_name = Stats.SplitAName;
      _stats.split_b_name = Stats.SplitBName;
      _stats.splitconcept_a = Stats.SplitConceptA;
      _stats.tax_bill_in = Stats.TaxBillIn;
      _stats.tax_returning_on_prize_coupon = Stats.TaxReturningOnPrizeCoupon;
      // Most ticket figures come as amount and count pairs, and each half is copied on its own.
      // For example, an amount of 500 with a count of 4 arrives as 500 and 4; nothing divides or
      // checks them. The expired ticket figures have no count field.
      _stats.tickets_cancelled_redeemable_handpay = Stats.TicketsCancelledRedeemableHandpay;
      _stats.tickets_cancelled_redeemable_handpay_count = Stats.TicketsCancelledRedeemableHandpayCount;
      _stats.tickets_cancelled_redeemable_jackpot = Stats.TicketsCancelledRedeemableJackpot;
      _stats.tickets_cancelled_redeemable_jackpot_count = Stats.TicketsCancelledRedeemableJackpotCount;
      _stats.tickets_cashier_expired_redeemed = Stats.TicketsCashierExpiredRedeemed;
      _stats.tickets_cashier_expired_redeemed_count = Stats.TicketsCashierExpiredRedeemedCount;
      _stats.tickets_cashier_paid_cashable = Stats.TicketsCashierPaidCashable;
      _stats.tickets_cashier_paid_cashable_count = Stats.TicketsCashierPaidCashableCount;
      _stats.tickets_cashier_paid_promo_redeemable = Stats.TicketsCashierPaidPromoRedeemable;
      _stats.tickets_cashier_paid_promo_redeemable_count = Stats.TicketsCashierPaidPromoRedeemableCount;
      _stats.tickets_cashier_printed_cashable = Stats.TicketsCashierPrintedCashable;
      _stats.tickets_cashier_printed_cashable_count = Stats.TicketsCashierPrintedCashableCount;
      _stats.tickets_cashier_printed_promo_no_redeemable = Stats.TicketsCashierPrintedPromoNoRedeemable;
      _stats.tickets_cashier_printed_promo_no_redeemable_count = Stats.TicketsCashierPrintedPromoNoRedeemableCount;
      _stats.tickets_cashier_printed_promo_redeemable = Stats.TicketsCashierPrintedPromoRedeemable;
      _stats.tickets_cashier_printed_promo_redeemable_count = Stats.TicketsCashierPrintedPromoRedeemableCount;
      _stats.tickets_created_amount = Stats.TicketsCreatedAmount;
      _stats.tickets_created_count = Stats.TicketsCreatedCount;
      _stats.tickets_expired_promo_no_redeemable = Stats.TicketsExpiredPromoNoRedeemable;
      _stats.tickets_expired_promo_redeemable = Stats.TicketsExpiredPromoRedeemable;
      _stats.tickets_expired_redeemable = Stats.TicketsExpiredRedeemable;
      _stats.tickets_machine_played_cashable = Stats.TicketsMachinePlayedCashable;
      _stats.tickets_machine_played_cashable_count = Stats.TicketsMachinePlayedCashableCount;
      _stats.tickets_machine_played_promo_no_redeemable = Stats.TicketsMachinePlayedPromoNoRedeemable;
      _stats.tickets_machine_played_promo_no_redeemable_count = Stats.TicketsMachinePlayedPromoNoRedeemableCount;
      _stats.tickets_machine_played_promo_redeemable = Stats.TicketsMachinePlayedPromoRedeemable;
      _stats.tickets_machine_played_promo_redeemable_count = Stats.TicketsMachinePlayedPromoRedeemableCount;
      _stats.tickets_machine_printed_cashable = Stats.TicketsMachinePrintedCashable;
      _stats.tickets_machine_printed_cashable_count = Stats.TicketsMachinePrintedCashableCount;
      _stats.tickets_machine_printed_promo_no_redeemable = Stats.TicketsMachinePrintedPromoNoRedeemable;
      _stats.tickets_machine_printed_promo_no_redeemable_count = Stats.TicketsMachinePrintedPromoNoRedeemableCount;
      _stats.tickets_swap_chips = Stats.TicketsSwapChips;
      _stats.tickets_swap_chips_count = Stats.TicketsSwapChipsCount;
      _stats.total_buffet_amount = Stats.TotalBuffetAmount;
      _stats.total_tax1 = Stats.TotalTax1;
      _stats.total_tax2 = Stats.TotalTax2;
      _stats.total_tax3 = Stats.TotalTax3;
      // The unr and ure figures for k1 and k2 each carry a gross and three taxes as separate
      // values. No net is worked out here, so gross minus taxes is left to whoever reads them.
      _stats.unr_k1_gross = Stats.UnrK1Gross;
      _stats.unr_k1_tax1 = Stats.UnrK1Tax1;
      _stats.unr_k1_tax2 = Stats.UnrK1Tax2;
      _stats.unr_k1_tax3 = Stats.UnrK1Tax3;
      _stats.unr_k2_gross = Stats.UnrK2Gross;
      _stats.unr_k2_tax1 = Stats.UnrK2Tax1;
      _stats.unr_k2_tax2 = Stats.UnrK2Tax2;
      _stats.unr_k2_tax3 = Stats.UnrK2Tax3;
      _stats.ure_k1_gross = Stats.UreK1Gross;
      _stats.ure_k1_tax1 = Stats.UreK1Tax1;
      _stats.ure_k1_tax2 = Stats.UreK1Tax2;
      _stats.ure_k1_tax3 = Stats.UreK1Tax3;
      _stats.ure_k2_gross = Stats.UreK2Gross;
      _stats.ure_k2_tax1 = Stats.UreK2Tax1;
      _stats.ure_k2_tax2 = Stats.UreK2Tax2;
      _stats.ure_k2_tax3 = Stats.UreK2Tax3;
      // The prize payment breakdown by chips purchase, handpays and card withdrawal is copied
      // beside its total. The total is not rebuilt from the three parts.
      _stats.prize_payment_chips_purchase = Stats.PrizePayment_Chips_Purchase;
      _stats.prize_payment_handpays = Stats.PrizePayment_Handpays;
      _stats.prize_payment_withdrawal_card = Stats.PrizePayment_Withdrawal_Card;
      _stats.prize_payment_total = Stats.PrizePayment_Total;

      // The same instance that was filled above is returned; no second copy is made.
      return _stats;
    } // ToCashierSessionStats
  } // VoucherBuilder
}
