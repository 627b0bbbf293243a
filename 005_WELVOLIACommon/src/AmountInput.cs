/*
 * Builds a preview of a cashier voucher for the operation in m_voucher_type and returns the path
 * of a generated preview file. Computed amounts, labels and error messages are left in public
 * fields for the caller to read. State comes either from the long constructor or from one of the
 * two export methods, which reset every field first. PreviewVoucher opens its own SQL transaction
 * when there is no ambient one, switches on the voucher type, and rolls that transaction back in
 * its finally block, so balance changes made while building the preview are discarded. Cash-outs
 * go through PreviewVoucherTicketORCardRedeem, which can also append handpay vouchers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Transactions;

namespace WELVOLIA.Common
{

  /// <summary>
  /// One instance holds both the inputs and the results of a preview. Fields are not cleared
  /// between calls unless an export method resets them, so a second PreviewVoucher on the same
  /// instance sees what the first one changed, such as m_has_error, m_cage_amounts,
  /// m_currencies_amount and m_voucher_card. The only database resources it opens are the
  /// connection and transaction that PreviewVoucher creates and closes within one call.
  /// </summary>
  public class AmountInput : IDisposable
  {
    private Voucher.VoucherTypes m_voucher_type;
    private Boolean m_is_chips_sale_at_table_register; 
    /// <summary>
    /// When true, the cash-in path splits with chips_sale_pct instead of cashin_pct, reads the
    /// GamingTables cash-in tax parameters, builds TaxCustody in that mode, and always moves a
    /// positive split B into the account balance.
    /// </summary>
    public Boolean m_is_chips_sale_with_recharge;
    private CardData m_card_data;
    public Currency m_voucher_amount;
    private Boolean m_is_chips_operation;
    /// <summary>
    /// The cash-in path resets this to 0 and sets it to the promo reward only when the selected
    /// promotion's credit type is REDEEMABLE, so after a preview it holds either 0 or that reward.
    /// </summary>
    public decimal m_chips_promo_re;
    public Promotion.TYPE_PROMOTION_DATA m_selected_promo_data;
    public Currency m_promo_reward_amount;
    public Currency m_total_redeemable;
    private Boolean m_with_currency_exchange;
    public CurrencyExchangeResult m_exchange_result;
    private CurrencyExchange m_currency_exchange;
    private Currency m_creditline_spent;
    private Boolean m_hide_voucher_recharge;
    private Junkets.JunketsShared m_junket_info;
    public Currency m_total_to_pay;
    private String _voucher_file_name;
    /// <summary>
    /// Built from m_currencies_amount only in the constructor, so later changes to
    /// m_currencies_amount by CloseCash or ExitPreview do not reach it. FillIn, FillOut and
    /// OpenCash iterate it, which fixes the order of the per-currency bodies on those vouchers.
    /// </summary>
    private Dictionary<CurrencyIsoType, decimal> m_currencies_amount_order_to_config;
    /// <summary>
    /// Amount per currency entered by the cashier. CloseCash writes the counted amount into it, and
    /// ExitPreview removes the currency that failed the FillOut bank check.
    /// </summary>
    public SortedDictionary<CurrencyIsoType, decimal> m_currencies_amount;
    private String m_currency_text;
    private CurrencyExchange m_national_currency;
    private Currency m_aux_amount;
    private CurrencyExchange m_tmp_currency_exchange;
    private Boolean m_has_error;
    private Boolean m_IsGamingTable;
    private MBCardData m_mb_card_data;
    private Boolean m_is_voucher_loaded;
    /// <summary>
    /// For FillOut, the entry for the current cage key is replaced with a rebuilt item carrying the
    /// current balance and an AllowedFillOut flag that records whether the bank check passed.
    /// </summary>
    public CageDenominationsItems.CageDenominationsDictionary m_cage_amounts;
    private Boolean m_cage_enabled;
    public CashierSessionInfo m_cashierSessionInfo;
    /// <summary>
    /// Keeps the bank-card withdrawal body from an earlier FillOut preview so a later preview can
    /// reuse it without reading the card movements again.
    /// </summary>
    private Voucher m_voucher_card;
    /// <summary>
    /// Read with .Value in the FillOut bank-card branch, so it must hold a value there or the
    /// Nullable access throws.
    /// </summary>
    public Currency? m_input_amount;
    private HandPayCommon m_handpay;
    private Currency m_tito_max_devolution;
    public CASH_MODE m_cash_mode;
    private Currency m_cash_redeem_prize_amount;
    public MultiPromos.PromoBalance m_promo_lost;
    private Boolean m_is_apply_tax;
    private List<VoucherValidationNumber> m_validation_numbers;
    private Boolean m_payment_order_enabled;
    /// <summary>
    /// Starts true. The redeem path sets it to true again when the amount exceeds the bank in
    /// TOTAL_REDEEM mode; apart from the constructor argument, no shown code sets it to false.
    /// </summary>
    public Boolean m_cancel = true;
    public List<VoucherValidationNumber> m_jackpot_handpay_validation_numbers;
    private Currency m_payment_order_min_amount = 0;
    private decimal m_pct_tax_1;
    private decimal m_pct_tax_2;
    private decimal m_pct_tax_3;
    private decimal m_pct_tax_4;
    private decimal m_pct_tax_5;
    private decimal m_amount_tax_1;
    private decimal m_amount_tax_2;
    private decimal m_amount_tax_3;
    public String m_lbl_currency_to_pay;
    public String m_lbl_total_to_pay;
    /// <summary>
    /// Set by the redeem path to whether the total paid reaches m_payment_order_min_amount.
    /// </summary>
    public Boolean m_btn_check_redeem = true;
    /// <summary>
    /// Recreated empty at the start of each PreviewVoucher call. Each failed check appends one
    /// localized message, so an empty list after a call means no check failed.
    /// </summary>
    public List<String> m_errors;

    /// <summary>
    /// Filled only for C2GOCashInExternal and read back by PreviewVoucherC2GOExternal to build its
    /// result dictionary.
    /// </summary>
    public Currency m_deposit_company_a;
    public Currency m_deposit_company_b;
    public Currency m_deposit_tax_custody;

    /// <summary>
    /// Filled only for C2GOCashOutExternal. Each value is clamped so that a negative result is
    /// stored as 0, and the export methods read them back into their dictionaries.
    /// </summary>
    public Currency m_withdraw_premium;
    public Currency m_withdraw_reteined;
    public Currency m_withdraw_rounding;
    public Currency m_withdraw_promotion;
    public Currency m_withdraw_card;
    public Currency m_withdraw_tax_custody_dev;
    public Currency m_withdraw_service_charge;
    public Currency m_withdraw_retention_base;
    public Percentage m_withdraw_retention_pct;
    public Currency m_withdraw_devolution;
    public Currency m_withdraw_ini_balance;
    public Currency m_withdraw_fin_balance;
    public Currency m_withdraw_ini_promotion;
    public Currency m_withdraw_payable;
    public Int64 m_selected_promo_id;

    /// <summary>
    /// Leaves every field at its default, so m_errors and the currency collections stay null until
    /// PreviewVoucher or an export method assigns them. Use this form only with the export methods,
    /// which set all the state themselves.
    /// </summary>
    public AmountInput()
    {

    }

    /// <summary>
    /// Copies each argument into its field and derives the configuration-ordered currency map.
    /// m_junket_info and m_is_apply_tax are not set here: the first keeps its default and the
    /// second is set by PreviewVoucher from its IsApplyTaxes argument.
    /// </summary>
    public AmountInput(Voucher.VoucherTypes VoucherType
                      , Boolean is_chips_sale_at_table_register
                      , Boolean is_chips_sale_with_recharge
                      , CardData card_data
                      , Currency voucher_amount
                      , Boolean is_chips_operation
                      , decimal chips_promo_re
                      , Promotion.TYPE_PROMOTION_DATA selected_promo_data
                      , Currency promo_reward_amount
                      , Currency total_redeemable
                      , Boolean with_currency_exchange
                      , CurrencyExchangeResult exchange_result
                      , CurrencyExchange currency_exchange
                      , Currency creditline_spent
                      , Boolean hide_voucher_recharge
                      , Currency total_to_pay
                      , SortedDictionary<CurrencyIsoType, decimal> currencies_amount
                      , String currency_text
                      , CurrencyExchange national_currency
                      , Currency aux_amount
                      , CurrencyExchange tmp_currency_exchange
                      , Boolean has_error
                      , Boolean IsGamingTable
                      , MBCardData mb_card_data
                      , Boolean is_voucher_loaded
                      , CageDenominationsItems.CageDenominationsDictionary cage_amounts
                      , Boolean cage_enabled
                      , CashierSessionInfo cashierSessionInfo
                      , Voucher voucher_card
                      , Currency? input_amount
                      , Currency tito_max_devolution
                      , CASH_MODE cash_mode
                      , Currency cash_redeem_prize_amount
                      , MultiPromos.PromoBalance promo_lost
                      , List<VoucherValidationNumber> validation_numbers
                      , Boolean payment_order_enabled
                      , Boolean cancel
                      , List<VoucherValidationNumber> jackpot_handpay_validation_numbers
                      , Currency payment_order_min_amount
                      , decimal pct_tax_1
                      , decimal pct_tax_2
                      , decimal pct_tax_3
                      , decimal pct_tax_4
                      , decimal pct_tax_5
                      , Int64 SelectedPromoId
                      , HandPayCommon Hp_common
                      )
    {
      this.m_voucher_type = VoucherType;
      this.m_is_chips_sale_at_table_register = is_chips_sale_at_table_register;
      this.m_is_chips_sale_with_recharge = is_chips_sale_with_recharge;
      this.m_card_data = card_data;
      this.m_voucher_amount = voucher_amount;
      this.m_is_chips_operation = is_chips_operation;
      this.m_chips_promo_re = chips_promo_re;
      this.m_selected_promo_data = selected_promo_data;
      this.m_promo_reward_amount = promo_reward_amount;
      this.m_total_redeemable = total_redeemable;
      this.m_with_currency_exchange = with_currency_exchange;
      this.m_exchange_result = exchange_result;
      this.m_currency_exchange = currency_exchange;
      this.m_creditline_spent = creditline_spent;
      this.m_hide_voucher_recharge = hide_voucher_recharge;
      this.m_total_to_pay = total_to_pay;
      this.m_currencies_amount = currencies_amount;
      // The order is computed once here from the dictionary passed in, and the same dictionary
      // object is kept in m_currencies_amount.
      m_currencies_amount_order_to_config = CurrencyExchange.OrderCurrenciesFromCurrencyConfiguration(m_currencies_amount);
      this.m_currency_text = currency_text;
      this.m_national_currency = national_currency;
      this.m_aux_amount = aux_amount;
      this.m_tmp_currency_exchange = tmp_currency_exchange;
      this.m_has_error = has_error;
      this.m_IsGamingTable = IsGamingTable;
      this.m_mb_card_data = mb_card_data;
      this.m_is_voucher_loaded = is_voucher_loaded;
      this.m_cage_amounts = cage_amounts;
      this.m_cage_enabled = cage_enabled;
      this.m_cashierSessionInfo = cashierSessionInfo;
      this.m_voucher_card = voucher_card;
      this.m_input_amount = input_amount;
      this.m_tito_max_devolution = tito_max_devolution;
      this.m_cash_mode = cash_mode;
      this.m_cash_redeem_prize_amount = cash_redeem_prize_amount;
      this.m_promo_lost = promo_lost;
      this.m_validation_numbers = validation_numbers;
      this.m_payment_order_enabled = payment_order_enabled;
      this.m_cancel = cancel;
      this.m_jackpot_handpay_validation_numbers = jackpot_handpay_validation_numbers;
      this.m_payment_order_min_amount = payment_order_min_amount;
      this.m_pct_tax_1 = pct_tax_1;
      this.m_pct_tax_2 = pct_tax_2;
      this.m_pct_tax_3 = pct_tax_3;
      this.m_pct_tax_4 = pct_tax_4;
      this.m_pct_tax_5 = pct_tax_5;
      m_selected_promo_id = SelectedPromoId;
      m_handpay = Hp_common;
    }

    /// <summary>
    /// Returns the preview file path for m_voucher_type, or "" when an early check fails.
    /// session_stats is used only by CloseCash, which fills it from the database when
    /// collected_diff is null and then writes the collected amounts into it. Any exception is
    /// logged and not rethrown.
    /// </summary>
    public String PreviewVoucher(Currency VoucherAmount, Boolean IsApplyTaxes, ref Cashier.TYPE_CASHIER_SESSION_STATS session_stats)
    {
      SqlConnection _sql_conn = null;
      SqlTransaction _sql_trx = null;

      Currency _deposit;
      Currency _total_deposit;

      ArrayList _voucher_list;
      decimal _session_balance;
      decimal _cash_in_sigma_amount;
      Junkets.JunketsBusinessLogic jk_bl = null;
      CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION draw_configuration = CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00;

      // Labels, the tax flag and the error list are reset on every call, so the results never mix
      // with those of an earlier preview.
      m_lbl_currency_to_pay = "";
      m_lbl_total_to_pay = "";
      m_is_apply_tax = IsApplyTaxes;
      m_errors = new List<String>();
      bool IsPromo1 = false;

      CurrencyExchange.OrderCurrenciesFromCurrencyConfiguration(this.m_currencies_amount);

      try
      {

        // A private connection and transaction are opened only when no ambient System.Transactions
        // scope exists. Otherwise _sql_trx stays null and that null is what every helper below
        // receives.
        if (Transaction.Current == null)
        {
          _sql_conn = WGDB.Connection();
          _sql_trx = _sql_conn.BeginTransaction();
        }


        switch (m_voucher_type)
        {
          case Voucher.VoucherTypes.CardAdd:
          case Voucher.VoucherTypes.C2GOCashInInternal:
          case Voucher.VoucherTypes.C2GOCashInExternal:
            {
              Currency _cash_to_split_a;
              Currency _cash_to_split_b;
              Currency _split_b_to_balance;

              Currency _card_price;
              Currency _rounding;
              decimal _voucher_sr;
              decimal _voucher_nr;
              decimal _promo_points;

              Currency _cash_in_tax;
              Currency _cash_in_tax2;
              Currency _cash_in_tax_custody;

              OperationCode _opcode = OperationCode.NOT_SET;

              _cash_in_sigma_amount = 0;
              // Chips operations are tagged CHIPS_SALE. This code is passed to ApplySplitConcept
              // both here and when filling the voucher details, so the two SIGMA decisions always
              // match.
              _opcode = m_is_chips_operation ? OperationCode.CHIPS_SALE : OperationCode.NOT_SET;

              // The card deposit price is charged unless the chips sale is made at a table
              // register, in which case the price is 0.
              if (!m_is_chips_sale_at_table_register)
              {
                _card_price = Accounts.CardDepositToPay(m_card_data);
              }
              else
              {
                _card_price = 0;
              }

              TYPE_SPLITS _splits;
              // If the split parameters cannot be read the preview stops with "", and the finally
              // block still rolls back and closes the private connection.
              if (!Split.ReadSplitParameters(out _splits))
              {
                return "";
              }

              // Split in A & B
              if (!m_is_chips_sale_with_recharge)
              {
                // Split A is the company A percentage of the amount, rounded to cents away from
                // zero, and B takes the remainder, so A + B always equals the voucher amount. For
                // example, 10.01 at 50 % gives 5.005, which rounds to 5.01 for A and leaves 5.00
                // for B.
                _cash_to_split_a = (Currency)Math.Round(((m_voucher_amount * _splits.company_a.cashin_pct) / 100), 2, MidpointRounding.AwayFromZero);

                _cash_to_split_b = m_voucher_amount - _cash_to_split_a;
              }
              else
              {
                // Same rounding as the cash-in case, but with the chips-sale percentage of company
                // A.
                _cash_to_split_a = (Currency)Math.Round(((m_voucher_amount * _splits.company_a.chips_sale_pct) / 100), 2, MidpointRounding.AwayFromZero);

                _cash_to_split_b = m_voucher_amount - _cash_to_split_a;
              }

              //Splits SIGMA concept

              if (Misc.ApplySplitConcept(0, _opcode, CASHIER_MOVEMENT.NOT_ASSIGNED))
              {
                // The SIGMA amount is computed from A and moved from A to B, which keeps the sum
                // unchanged. For example, with A 40 and B 60 and a SIGMA of 5, A becomes 35 and B
                // becomes 65.
                _cash_in_sigma_amount = Misc.CalculateSplitConcept(_cash_to_split_a, _opcode == OperationCode.CHIPS_SALE_WITH_RECHARGE);

                _cash_to_split_a -= _cash_in_sigma_amount;
                _cash_to_split_b += _cash_in_sigma_amount;
              }

              // Before any tax this equals the voucher amount. The taxes below lower it only by
              // what they take from split A.
              _total_deposit = _cash_to_split_a + _cash_to_split_b;

              if (!m_is_chips_sale_with_recharge)
              {
                // Cash-in tax on A lowers both A and the total deposit. The optional tax on B
                // lowers only B, so _total_deposit still includes the untaxed B until the B > 0
                // branch further down replaces it.
                if (GeneralParam.GetBoolean("Cashier", "CashInTax.Enabled"))
                {
                  _cash_in_tax = Accounts.CalculateCashInTax(_cash_to_split_a);
                  _cash_to_split_a -= _cash_in_tax;
                  _total_deposit -= _cash_in_tax;

                  if (GeneralParam.GetBoolean("Cashier", "CashInTax.AlsoApplyToSplitB"))
                  {
                    _cash_in_tax2 = Accounts.CalculateCashInTax(_cash_to_split_b);
                    _cash_to_split_b -= _cash_in_tax2;
                  }
                  else
                  {
                    _cash_in_tax2 = 0;
                  }
                }
                else
                {
                  _cash_in_tax = 0;
                  _cash_in_tax2 = 0;
                }
              }
              else
              {
                // Gaming-table variant of the same tax steps, driven by the GamingTables
                // parameters instead of the Cashier ones.
                if (GeneralParam.GetBoolean("GamingTables", "CashInTax.Enabled"))
                {
                  _cash_in_tax = Accounts.CalculateCashInTaxGamingTables(_cash_to_split_a);
                  _cash_to_split_a -= _cash_in_tax;
                  _total_deposit -= _cash_in_tax;

                  if (GeneralParam.GetBoolean("GamingTables", "CashInTax.AlsoApplyToSplitB"))
                  {
                    _cash_in_tax2 = Accounts.CalculateCashInTaxGamingTables(_cash_to_split_b);
                    _cash_to_split_b -= _cash_in_tax2;
                  }
                  else
                  {
                    _cash_in_tax2 = 0;
                  }
                }
                else
                {
                  _cash_in_tax = 0;
                  _cash_in_tax2 = 0;
                }
              }
              //Tax custody
              TaxCustody _custody = new TaxCustody(m_is_chips_sale_with_recharge);
              // Tax custody is computed on A after the cash-in tax has been taken, and it lowers
              // both A and the total deposit.
              _cash_in_tax_custody = _custody.ComputeForSplitA(_cash_to_split_a);
              _cash_to_split_a -= _cash_in_tax_custody;
              _total_deposit -= _cash_in_tax_custody;

              // Cash desk draw is not relevant for terminal draw
              _split_b_to_balance = 0;
              // When B is positive the deposit is reduced to A alone. B is credited to the balance
              // only for a chips sale with recharge, or when neither cash desk draws nor the
              // terminal draw are enabled; otherwise it stays out of _ops_cash.
              if (_cash_to_split_b > 0)
              {
                _total_deposit = _cash_to_split_a;
                if (m_is_chips_sale_with_recharge || (!CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(0) && !Voucher.IsTerminalDraw()))
                {
                  _split_b_to_balance = _cash_to_split_b;
                }
              }

              // No Recharge is not relevant for chips sale
              _rounding = 0;              
              // For non-chips operations without a terminal draw, GetNR2 provides a rounding value
              // through its first output, and that value is copied into _rounding before the
              // outputs are reset below. A failed call ends the preview with "".
              if (!m_is_chips_operation && !Voucher.IsTerminalDraw())
              {
                if (!Cashier.GetNR2(m_card_data.AccountId, m_voucher_amount, out _voucher_sr, out _voucher_nr))
                {
                  return "";
                }
                _rounding = (Currency)_voucher_sr;
              }

              // The variables are reset so that only the selected promotion fills them. A null
              // promotion or an UNKNOWN credit type leaves all three at 0.
              _promo_points = 0;
              _voucher_sr = 0;
              _voucher_nr = 0;
              m_chips_promo_re = 0;
              if (m_selected_promo_data != null)
              {
                // A REDEEMABLE reward goes to the redeemable promo part, POINT becomes points on
                // the final balance, and NR1 or NR2 becomes non-redeemable promo.
                switch (m_selected_promo_data.credit_type)
                {
                  case ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN:
                    break;
                  case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
                    _voucher_sr = m_promo_reward_amount;
                    m_chips_promo_re = _voucher_sr;
                    break;
                  case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
                    _promo_points = m_promo_reward_amount;
                    break;
                  case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
                  case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
                    _voucher_nr = m_promo_reward_amount;
                    break;
                }
              }
              // With A 35 and B 65 and no taxes, the B > 0 branch set the deposit to 35, so the
              // total redeemable comes to 35 + 65 = 100.
              m_total_redeemable = _total_deposit + _cash_to_split_b;

              // Balance change shown on the voucher: the deposit, then split B (when credited)
              // plus the redeemable promo, then the non-redeemable promo plus rounding.
              MultiPromos.AccountBalance _ops_cash = new MultiPromos.AccountBalance(_total_deposit, _split_b_to_balance + _voucher_sr, _voucher_nr + _rounding);

              _voucher_list = null;
              // With a currency exchange, its vouchers are built first and the cash-in vouchers
              // are appended after them, so they come first in the preview file.
              if (this.m_with_currency_exchange == true)
              {
                _voucher_list = VoucherBuilder.CurrencyExchange(m_card_data.VoucherAccountInfo(false, null)
                                                              , m_card_data.AccountId
                                                              , _splits
                                                              , m_exchange_result
                                                              , m_currency_exchange.Type
                                                              , CurrencyExchange.GetNationalCurrency()
                                                              , 0
                                                              , PrintMode.Preview
                                                              , _sql_trx);

                // For a credit line, SpentAmount is raised by the exchanged amount only while the
                // marker voucher is rendered and is then restored, so the card data stays
                // unchanged after the preview.
                if (m_currency_exchange.Type == CurrencyExchangeType.CREDITLINE)
                {
                  m_creditline_spent = m_card_data.CreditLineData.SpentAmount;
                  m_card_data.CreditLineData.SpentAmount = m_creditline_spent + m_exchange_result.InAmount;
                  VoucherBuilder.GetVoucherCreditLineGetMarker(_voucher_list
                                                              , m_card_data.VoucherAccountInfo(false, null)
                                                              , m_exchange_result.InAmount + m_exchange_result.CardPrice
                                                              , m_card_data.CreditLineData
                                                              , _splits
                                                              , 0
                                                              , PrintMode.Preview
                                                              , _sql_trx);
                  m_card_data.CreditLineData.SpentAmount = m_creditline_spent;
                }

                // Hiding the recharge voucher discards every exchange and marker voucher built
                // above, leaving an empty list for the cash-in vouchers to be added to.
                if (m_hide_voucher_recharge)
                {
                  _voucher_list = new ArrayList();
                }

                // The exchange's NR2 amount is added to the non-redeemable promo part of the
                // balance change shown as the final balance.
                _ops_cash.PromoNotRedeemable += m_exchange_result.NR2Amount;
              }

              Currency _split2_base_tax;
              Currency _split2_tax;
              // The split B tax is computed from the card price and split B, and both outputs are
              // passed to the voucher details.
              Accounts.CalculateSplit2Tax(_card_price, _cash_to_split_b, out _split2_base_tax, out _split2_tax);


              VoucherCashIn.InputDetails _in_details = new VoucherCashIn.InputDetails();

              // The initial balance is the current account balance with no points, and the final
              // balance adds _ops_cash to it with the promo points.
              _in_details.InitialBalance = new MultiPromos.PromoBalance(m_card_data.AccountBalance, 0);
              _in_details.FinalBalance = new MultiPromos.PromoBalance(m_card_data.AccountBalance + _ops_cash, _promo_points);
              _in_details.CashIn1 = _cash_to_split_a;
              _in_details.CashIn2 = _cash_to_split_b;
              // Because SIGMA was added to B earlier, the voucher shows B without it and lists
              // SIGMA on its own line. With B 65 after adding a SIGMA of 5, CashIn2 is 60 and
              // CashInSIG is 5.
              if (Misc.ApplySplitConcept(0, _opcode, CASHIER_MOVEMENT.NOT_ASSIGNED))
              {
                _in_details.CashIn2 = _cash_to_split_b - _cash_in_sigma_amount;
                _in_details.CashInSIG = _cash_in_sigma_amount;
              }
              _in_details.CardPrice = _card_price;
              _in_details.CashInTaxSplit1 = _cash_in_tax;
              _in_details.CashInTaxSplit2 = _cash_in_tax2;
              _in_details.CashInTaxCustody = _cash_in_tax_custody;
              _in_details.TotalBaseTaxSplit2 = _split2_base_tax;
              _in_details.TotalTaxSplit2 = _split2_tax;
              _in_details.IsIntegratedChipsSale = m_is_chips_operation;

              // Payment type, commission and bank document data come from the exchange result
              // whenever one exists, even if m_with_currency_exchange is false.
              if (m_exchange_result != null)
              {
                _in_details.PaymentType = m_exchange_result.InType;
                _in_details.ExchangeCommission = m_exchange_result.Comission;
                _in_details.WasForeingCurrency = m_exchange_result.WasForeingCurrency;
                _in_details.CardNumber = m_exchange_result.BankTransactionData.DocumentNumber;
                _in_details.CardHolder = m_exchange_result.BankTransactionData.HolderName;
                _in_details.IsPayingWithCreditCard = (_in_details.PaymentType == CurrencyExchangeType.CARD);

                if (m_hide_voucher_recharge)
                {
                  _in_details.CardAmount = m_exchange_result.CardPrice;
                  _in_details.CardCommission = m_exchange_result.Comission;
                }
              }

              // Draw configuration DRAW_01 is used only for an integrated chips sale with recharge
              // on a CardAdd voucher; every other case keeps DRAW_00.
              if (m_is_chips_operation && m_voucher_type == Voucher.VoucherTypes.CardAdd && m_is_chips_sale_with_recharge)
              {
                draw_configuration = CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_01;
              }

              if (m_junket_info != null)
              {
                if (m_junket_info.BusinessLogic != null)
                {
                  jk_bl = m_junket_info.BusinessLogic;
                }
              }

              // Promo 1 means a promotion id is selected and its promo game id is zero. The promo
              // data is read here with the same null check used above.
              IsPromo1 = m_selected_promo_id > 0 && m_selected_promo_data != null && m_selected_promo_data.PromoGameId == 0;

              // The promo game id is 0 when no promotion data is present, mirroring the null check
              // used for IsPromo1.
              ArrayList _voucher_list_cash_in = VoucherBuilder.CashIn(m_card_data.VoucherAccountInfo(false, null)
                                               , m_card_data.AccountId
                                               , _splits
                                               , _in_details
                                               , null
                                               , 0
                                               , PrintMode.Preview
                                               , draw_configuration
                                               , _sql_trx
                                               , jk_bl
                                               , m_selected_promo_data != null ? m_selected_promo_data.PromoGameId : 0
                                               , IsPromo1);
              // With no exchange vouchers the cash-in list is used as is; otherwise its vouchers
              // are appended in order.
              if (_voucher_list == null)
              {
                _voucher_list = _voucher_list_cash_in;
              }
              else
              {
                foreach (Voucher _voucher in _voucher_list_cash_in)
                {
                  _voucher_list.Add(_voucher);
                }
              }

              String _label_amount;
              _label_amount = "";

              // For a foreign-currency exchange the amount is formatted with the incoming currency
              // code; for a national one, card and check payments get their own caption label.
              if (m_with_currency_exchange == true)
              {
                if (m_exchange_result.WasForeingCurrency)
                {
                  _label_amount = Currency.Format(m_exchange_result.InAmount, m_exchange_result.InCurrencyCode);

                  if (m_exchange_result.InType == CurrencyExchangeType.CURRENCY)
                  {
                    this.m_lbl_currency_to_pay = this.m_currency_text;
                  }
                }
                else
                {
                  _label_amount = ((Currency)m_exchange_result.InAmount).ToString();

                  switch (m_exchange_result.InType)
                  {
                    case CurrencyExchangeType.CARD:
                      this.m_lbl_currency_to_pay = Resource.String("STR_FRM_AMOUNT_INPUT_CREDIT_CARD_PAYMENT");
                      break;
                    case CurrencyExchangeType.CHECK:
                      this.m_lbl_currency_to_pay = Resource.String("STR_FRM_AMOUNT_INPUT_CHECK_PAYMENT");
                      break;
                    default:
                      break;
                  }
                }
              }
              else
              {
                // Without an exchange, the total to pay is the voucher amount plus the card price,
                // for example 100 + 5 = 105.
                m_total_to_pay = m_voucher_amount + _card_price;
                _label_amount = m_total_to_pay.ToString();
              }

              // A separate tax custody voucher is added only when custody is enabled, the custody
              // amount is positive and the voucher mode is OnlyOneVoucher.
              if (TaxCustody.IsEnabled() && _cash_in_tax_custody > 0)
              {
                if (Misc.GetTaxCustodyVoucher() == TaxCustody.TaxCustodyVoucher.OnlyOneVoucher)
                {
                  VoucherTaxCustody _voucher_tax_custody = new VoucherTaxCustody(m_card_data.VoucherAccountInfo(false, null),
                                                                                 _splits,
                                                                                 _cash_in_tax_custody,
                                                                                 PrintMode.Preview,
                                                                                 _sql_trx);

                  if (_voucher_list == null)
                  {
                    _voucher_list = new ArrayList();
                    _voucher_list.Add(_voucher_tax_custody);
                  }
                  else
                  {
                    _voucher_list.Add(_voucher_tax_custody);
                  }
                }
              }

              // A junket voucher is appended only when junket info with business logic is present
              // and asks for a voucher to be printed.
              if (m_junket_info != null
                && m_junket_info.BusinessLogic != null
                && m_junket_info.BusinessLogic.PrintVoucher)
              {
                VoucherJunket _voucher_junket = m_junket_info.CreateVoucher(0, m_card_data, PrintMode.Preview, _sql_trx);
                if (_voucher_list == null)
                {
                  _voucher_list = new ArrayList();
                  _voucher_list.Add(_voucher_junket);
                }
                else
                {
                  _voucher_list.Add(_voucher_junket);
                }
              }

              // Only the external card-to-go cash-in keeps the split amounts, which
              // PreviewVoucherC2GOExternal reads after this call returns.
              switch (m_voucher_type)
              {
                case Voucher.VoucherTypes.C2GOCashInExternal:                    
                    m_deposit_company_a = _cash_to_split_a;
                    m_deposit_company_b = _cash_to_split_b;
                    m_deposit_tax_custody = _cash_in_tax_custody;
                    break;

              }
                
              // All collected vouchers are written to a single preview file, and its path is what
              // this method returns.
              _voucher_file_name = VoucherPrint.GenerateFileForPreview(_voucher_list);
                
              this.m_lbl_total_to_pay = _label_amount.ToString();
                break;
            }

          // All cash-out types share the redeem preview. Its "" result on failure becomes the
          // return value, and it fills m_errors itself.
          case Voucher.VoucherTypes.CardRedeem:
          case Voucher.VoucherTypes.TicketRedeem:
          case Voucher.VoucherTypes.C2GOCashOutInternal:
          case Voucher.VoucherTypes.C2GOCashOutExternal:
          {
            _voucher_file_name = PreviewVoucherTicketORCardRedeem(VoucherAmount, _sql_trx, IsApplyTaxes);
            break;
          }

          // One body is added per configured currency, in configuration order. The balance shown
          // is read from the cashier session and stays 0 when the session id is 0.
          case Voucher.VoucherTypes.FillIn:
            {
              VoucherCashDeskOpen _voucher_open = new VoucherCashDeskOpen(CASHIER_MOVEMENT.FILLER_IN, PrintMode.Preview, _sql_trx);
              VoucherCashDeskOpenBody _voucher_body;
              foreach (KeyValuePair<CurrencyIsoType, decimal> _curr_amount in m_currencies_amount_order_to_config)
              {
                _session_balance = 0;
                if (m_cashierSessionInfo.CashierSessionId != 0)
                {
                  // The national currency in cash, or the case with no exchange set, uses the
                  // overload without a currency. Every other currency and type asks for its own
                  // session balance.
                  if (m_currency_exchange == null || (m_national_currency.CurrencyCode == _curr_amount.Key.IsoCode && _curr_amount.Key.Type == CurrencyExchangeType.CURRENCY))
                  {
                    _session_balance = Cashier.UpdateSessionBalance(_sql_trx, m_cashierSessionInfo.CashierSessionId, 0, (GU_USER_TYPE)GU_USER_TYPE.SYS_REDEMPTION);
                  }
                  else
                  {
                    _session_balance = Cashier.UpdateSessionBalance(_sql_trx, m_cashierSessionInfo.CashierSessionId, 0, _curr_amount.Key.IsoCode, _curr_amount.Key.Type, (GU_USER_TYPE)GU_USER_TYPE.SYS_REDEMPTION);
                  }
                }
                _voucher_body = new VoucherCashDeskOpenBody(CASHIER_MOVEMENT.FILLER_IN, _curr_amount.Key, _session_balance, _curr_amount.Value);
                _voucher_open.SetParameterValue("@VOUCHER_CASH_DESK_OPEN_BODY", _voucher_body.VoucherHTML);
              }
              _voucher_open.AddString("VOUCHER_CASH_DESK_OPEN_BODY", "");

              _voucher_file_name = _voucher_open.GetFileName();
              break;
            }

          // Checks the requested fill-out against the available balance, updates the cage item for
          // the currency, and builds the withdrawal voucher with one body per currency.
          case Voucher.VoucherTypes.FillOut:
            {
              _voucher_list = new ArrayList();
              Voucher _voucher_withdraw = new Voucher();
              Voucher _voucher_body;
              if (m_currency_exchange != null)
              {
                // Withdrawal.Type is static state shared with the card-movement reads further
                // down, so it is set before them.
                Withdrawal.Type = m_currency_exchange.Type;
              }
              _deposit = 0;
              // If reading the balance throws, the error is logged and the deposit stays 0, so any
              // positive amount then fails the bank check below.
              try
              {
                if (m_currency_exchange == null || (m_national_currency.CurrencyCode == m_currency_exchange.CurrencyCode && m_currency_exchange.Type == CurrencyExchangeType.CURRENCY))
                {
                  _deposit = m_aux_amount;
                }
                else
                {
                  _deposit = Cashier.UpdateSessionBalance(_sql_trx, m_cashierSessionInfo.CashierSessionId, 0, m_currency_exchange.CurrencyCode, m_currency_exchange.Type, (GU_USER_TYPE)GU_USER_TYPE.SYS_REDEMPTION);
                }
              }
              catch(Exception _ex)
              { 
                Log.Exception(_ex);
              }

              string _iso_code;

              // Cage entries are keyed by the currency code with a type-specific suffix: "-1" for
              // card, "-2" for check and "-6" for card-to-go. String concatenation with the
              // negative number puts the minus sign in the key, and other types use the plain
              // code.
              switch (m_tmp_currency_exchange.Type)
              {
                case CurrencyExchangeType.CARD:
                  _iso_code = m_tmp_currency_exchange.CurrencyCode + -1;
                  break;

                case CurrencyExchangeType.CHECK:
                  _iso_code = m_tmp_currency_exchange.CurrencyCode + -2;
                  break;

                case CurrencyExchangeType.CARD2GO:
                  _iso_code = m_tmp_currency_exchange.CurrencyCode + -6;
                  break;

                default:
                  _iso_code = m_tmp_currency_exchange.CurrencyCode;
                  break;
              }

              // The check fails only when the amount exceeds the available deposit, no earlier
              // error was recorded and the operation is not at a gaming table. Because m_has_error
              // is set here, a later preview on the same instance skips the check.
              if((m_voucher_amount > _deposit) && !m_has_error && !m_IsGamingTable)
              {
                if (FeatureChips.IsChipsType(m_tmp_currency_exchange.Type))
                {
                  this.m_errors.Add(Resource.String("STR_FRM_AMOUNT_INPUT_MSG_CHIPS_EXCEED_BANK"));
                }
                else
                {
                  this.m_errors.Add(Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_BANK"));
                }
                m_is_voucher_loaded = false;

                m_has_error = true;

                // The cage item is rebuilt with the current balance from GetCurrentBalance and
                // with AllowedFillOut copied from m_is_voucher_loaded, which was just set to
                // false.
                if (m_cage_enabled && m_cage_amounts.ContainsKey(_iso_code, m_tmp_currency_exchange.Type))
                { 
                  CageDenominationsItems.CageDenominationsItem _denominations_error = new CageDenominationsItems.CageDenominationsItem();

                  _denominations_error.ItemAmounts = m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type].ItemAmounts;
                  _denominations_error.TotalAmount = GetCurrentBalance(_iso_code, m_tmp_currency_exchange.Type);
                  _denominations_error.TotalTips = m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type].TotalTips;
                  _denominations_error.AllowedFillOut = m_is_voucher_loaded;
                  _denominations_error.HasTicketsTito = m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type].HasTicketsTito;

                  m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type] = _denominations_error;
                }

                // ExitPreview removes the failing currency; when nothing is left, the preview ends
                // with "". Otherwise the voucher is still built for the remaining currencies.
                if (ExitPreview())
                {
                  return "";
                }
              }
              else
              {
                // On success the same cage item is rebuilt with AllowedFillOut set to true.
                if (m_cage_enabled && m_cage_amounts.ContainsKey(_iso_code, m_tmp_currency_exchange.Type))
                {
                  CageDenominationsItems.CageDenominationsItem _denominations_error = new CageDenominationsItems.CageDenominationsItem();

                  _denominations_error.ItemAmounts = m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type].ItemAmounts;
                  _denominations_error.TotalAmount = GetCurrentBalance(_iso_code, m_tmp_currency_exchange.Type);
                  _denominations_error.TotalTips = m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type].TotalTips;
                  _denominations_error.AllowedFillOut = true;
                  _denominations_error.HasTicketsTito = m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type].HasTicketsTito;

                  m_cage_amounts[_iso_code, m_tmp_currency_exchange.Type] = _denominations_error;
                }
              }

              if (m_voucher_type == Voucher.VoucherTypes.FillOut)
              {
                // The withdrawal voucher is created inside this check, and the parameterless
                // Voucher created before it is only kept when the check does not pass.
                _voucher_withdraw = new VoucherCashDeskWithdraw(CASHIER_MOVEMENT.FILLER_OUT, PrintMode.Preview, _sql_trx, CashierVoucherType.CashWithdrawal);

                // A card body saved by an earlier preview is reused unless the current exchange is
                // a card. With no exchange set, the saved body is also reused.
                if (!String.IsNullOrEmpty(m_voucher_card.VoucherHTML) && (m_currency_exchange == null || m_currency_exchange.Type != CurrencyExchangeType.CARD))
                {
                  _voucher_body = m_voucher_card;
                  _voucher_withdraw.SetParameterValue("@VOUCHER_CASH_DESK_WITHDRAW_BODY", _voucher_body.VoucherHTML);
                }

                // For a bank-card withdrawal, the pinpad movements of the session are read into
                // the static Withdrawal state, and the body is built from the input amount,
                // truncated by Convert.ToInt32, plus the movement count and total. The body is
                // saved in m_voucher_card for later previews.
                if (Misc.IsBankCardWithdrawalEnabled() && m_currency_exchange != null && m_currency_exchange.Type == CurrencyExchangeType.CARD)
                {
                  Withdrawal.GetPinpanMovements(m_cashierSessionInfo.CashierSessionId);
                  Withdrawal.Type = CurrencyExchangeType.CARD;
                  _voucher_body = new VoucherCashDeskWithdrawCardBody(Convert.ToInt32(m_input_amount.Value), Withdrawal.Count, Withdrawal.AmountTotal);
                  m_voucher_card = _voucher_body;
                  _voucher_withdraw.SetParameterValue("@VOUCHER_CASH_DESK_WITHDRAW_BODY", _voucher_body.VoucherHTML);
                }

                // The national currency in cash shows m_aux_amount, while every other currency
                // shows its own session balance.
                foreach (KeyValuePair<CurrencyIsoType, decimal> _currencies_amount_order_to_config in m_currencies_amount_order_to_config)
                {
                  if (m_national_currency.CurrencyCode == _currencies_amount_order_to_config.Key.IsoCode
                      && _currencies_amount_order_to_config.Key.Type == CurrencyExchangeType.CURRENCY)
                  {
                    _deposit = m_aux_amount;
                  }
                  else
                  {
                    _deposit = Cashier.UpdateSessionBalance(_sql_trx, m_cashierSessionInfo.CashierSessionId, 0, _currencies_amount_order_to_config.Key.IsoCode, _currencies_amount_order_to_config.Key.Type, (GU_USER_TYPE)GU_USER_TYPE.SYS_REDEMPTION);
                  }
                  // Card-type currencies get no body when bank-card close cash is enabled; all
                  // other currencies always get one.
                  if (_currencies_amount_order_to_config.Key.Type != CurrencyExchangeType.CARD
                      || !Misc.IsBankCardCloseCashEnabled())
                  {
                    _voucher_body = new VoucherCashDeskWithdrawBody(_currencies_amount_order_to_config.Key, _deposit, _currencies_amount_order_to_config.Value);
                    _voucher_withdraw.SetParameterValue("@VOUCHER_CASH_DESK_WITHDRAW_BODY", _voucher_body.VoucherHTML);
                  }
                }
              }
              // The empty string is added to the body key after every body has been set.
              _voucher_withdraw.AddString("VOUCHER_CASH_DESK_WITHDRAW_BODY", "");
              _voucher_withdraw.VoucherHTML = VoucherManager.FontSetupPreview(_voucher_withdraw.VoucherHTML);               
              _voucher_file_name = _voucher_withdraw.GetFileName();

              break;
            }

          // Records the counted amount as collected and computes its difference from the expected
          // balance, then renders the close voucher from the session statistics.
          case Voucher.VoucherTypes.CloseCash:
            {
              CurrencyIsoType _currency = new CurrencyIsoType();

              // Session statistics are read from the database only when the caller has not loaded
              // them yet, as shown by collected_diff being null.
              if (session_stats.collected_diff == null)
              {
                Cashier.ReadCashierSessionData(_sql_trx, m_cashierSessionInfo.CashierSessionId, ref session_stats);
              }

              // National cash difference is the counted amount minus the session final balance,
              // for example 1000 − 980 = 20.
              if (m_currency_exchange == null || (m_currency_exchange.CurrencyCode == m_national_currency.CurrencyCode && m_currency_exchange.Type == CurrencyExchangeType.CURRENCY))
              {
                _currency.IsoCode = m_national_currency.CurrencyCode;
                _currency.Type = m_national_currency.Type;
                session_stats.collected_diff[_currency] = VoucherAmount - session_stats.final_balance;
              }
              else
              {
                // A foreign currency or non-cash type starts from the counted amount. Without
                // bank-card close cash, the expected balance for that currency is subtracted when
                // present; with it, the difference stays equal to the counted amount.
                _currency.IsoCode = m_currency_exchange.CurrencyCode;
                _currency.Type = m_currency_exchange.Type;
                VoucherAmount.CurrencyIsoCode = m_currency_exchange.CurrencyCode;
                session_stats.collected_diff[_currency] = VoucherAmount;

                if (!Misc.IsBankCardCloseCashEnabled())
                {
                  // Only diference
                  if (session_stats.currencies_balance.ContainsKey(_currency))
                  {
                    session_stats.collected_diff[_currency] -= session_stats.currencies_balance[_currency];
                  }
                }
              }

              // The counted amount is written to both the statistics and m_currencies_amount,
              // under the same currency key that was used for the difference.
              session_stats.collected[_currency] = VoucherAmount;
              m_currencies_amount[_currency] = VoucherAmount;

              // With bank-card close cash, the pinpad cut-off movements are read and the static
              // flag for printing the bank card section is set before the vouchers are built.
              if ((Voucher.VoucherTypes.CloseCash == m_voucher_type) && Misc.IsBankCardCloseCashEnabled())
              {
                Withdrawal.GetPinpanMovementsCutOff(m_cashierSessionInfo.CashierSessionId);
                Misc.PrintBankCardSection_StatusCash = true;
              }

              _voucher_list = VoucherBuilder.CashDeskClose(session_stats
                                                          , 0
                                                          , PrintMode.Preview
                                                          , _sql_trx, Cage.IsGamingTable(m_cashierSessionInfo.CashierSessionId));

              _voucher_file_name = VoucherPrint.GenerateFileForPreview(_voucher_list);

              break;
            }

          // Opening balances are shown as 0 and each configured currency adds one body with its
          // entered amount.
          case Voucher.VoucherTypes.OpenCash:
            {
              VoucherCashDeskOpen _voucher_open = new VoucherCashDeskOpen(CASHIER_MOVEMENT.OPEN_SESSION, CashierVoucherType.CashOpening, PrintMode.Preview, _sql_trx);
              foreach (KeyValuePair<CurrencyIsoType, decimal> _curr_amount in m_currencies_amount_order_to_config)
              {
                VoucherCashDeskOpenBody _voucher_body = new VoucherCashDeskOpenBody(CASHIER_MOVEMENT.OPEN_SESSION, _curr_amount.Key, 0, _curr_amount.Value);
                _voucher_open.SetParameterValue("@VOUCHER_CASH_DESK_OPEN_BODY", _voucher_body.VoucherHTML);
              }
              _voucher_open.AddString("VOUCHER_CASH_DESK_OPEN_BODY", "");

              _voucher_open.VoucherHTML = VoucherManager.FontSetupPreview(_voucher_open.VoucherHTML);
              _voucher_file_name = _voucher_open.GetFileName();

              break;
            }

          // The final limit for Set is the entered amount, and for Change it is the current limit
          // plus the amount. For example, changing a limit of 500 by 200 gives 700.
          case Voucher.VoucherTypes.MBCardChangeLimit:
          case Voucher.VoucherTypes.MBCardSetLimit:
            {
              VoucherMBCardChange _voucher = new VoucherMBCardChange(PrintMode.Preview, m_mb_card_data, _sql_trx);
              _voucher.AddCurrency("VOUCHER_MBCARD_CHANGE_INITIAL", m_mb_card_data.SalesLimit);

              _voucher.AddCurrency("VOUCHER_MBCARD_CHANGE_AMOUNT", m_voucher_amount);

              if (m_voucher_type == Voucher.VoucherTypes.MBCardSetLimit)
              {
                _voucher.AddCurrency("VOUCHER_MBCARD_CHANGE_FINAL", m_voucher_amount);
              }
              else
              {
                _voucher.AddCurrency("VOUCHER_MBCARD_CHANGE_FINAL", m_mb_card_data.SalesLimit + m_voucher_amount);
              }

              _voucher.VoucherHTML = VoucherManager.FontSetupPreview(_voucher.VoucherHTML);
              _voucher_file_name = _voucher.GetFileName();
              break;
            }

          // The amount is applied to the pending cash first. With pending cash 300 and a deposit
          // of 500, pending shows 0, the excess is 200 and 300 counts as the deposit. With pending
          // 500 and a deposit of 300, pending shows 200, the excess is 0 and 300 counts.
          case Voucher.VoucherTypes.MBCardCashDeposit:
            {
              // This parameter only chooses which caption the pending line uses.
              Boolean _include_pending_deposits = MobileBank.GP_GetRegisterShortfallOnDeposit();

              VoucherMBCardDepositCash _voucher = new VoucherMBCardDepositCash(PrintMode.Preview, CashierVoucherType.MBDeposit, m_mb_card_data, _sql_trx);
              _voucher.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_TITLE", Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_TITLE"));
              _voucher.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_AMOUNT", Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_AMOUNT") + ":");
              _voucher.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_CASH", Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_CASH") + ":");
              if (_include_pending_deposits)
              {
                _voucher.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_PENDING", Resource.String("STR_UC_CARD_PENDING_DEPOSITS") + ":");
              }
              else
              {
                _voucher.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_PENDING", Resource.String("STR_VOUCHER_MBCARD_CASH_DEPOSIT_PENDING") + ":");
              }
              _voucher.AddString("STR_VOUCHER_MBCARD_CASH_DEPOSIT_EXCESS", Resource.String("STR_VOUCHER_CASH_DESK_CLOSE_COLL_DIFF_EXTRA") + ":");
              _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_INITIAL", m_mb_card_data.SalesLimit);
              _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_AMOUNT", m_voucher_amount);

              Currency _salesAfterDeposit;
              Currency _pendingBalanceAfterDeposit = m_mb_card_data.PendingCash - m_voucher_amount;
              Currency _deposit_amount;
              if (_pendingBalanceAfterDeposit < 0)
              {
                _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_PENDING", 0);
                _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_EXCESS", Math.Abs(_pendingBalanceAfterDeposit));
                _deposit_amount = m_mb_card_data.PendingCash;
              }
              else
              {
                _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_PENDING", m_mb_card_data.PendingCash - m_voucher_amount);
                _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_EXCESS", 0);
                _deposit_amount = m_voucher_amount;
              }

              // A failed read is logged and the preview continues with whatever value the out
              // parameter holds.
              if (!Cashier.GetSalesLimitAutoIncrement(m_cashierSessionInfo.UserId, m_cashierSessionInfo.CashierSessionId, _deposit_amount, out _salesAfterDeposit))
              {
                Log.Error("PreviewVoucher. Reading Available Sales After Deposit. UserId: " + m_cashierSessionInfo.UserId + " Cashier Session: " + m_cashierSessionInfo.CashierSessionId);
              }

              _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_CASH", m_voucher_amount);
              // The final sales limit adds the absolute value of the available sales after the
              // deposit to the current limit.
              _voucher.AddCurrency("VOUCHER_MBCARD_CASH_DEPOSIT_FINAL", m_mb_card_data.SalesLimit + Math.Abs(_salesAfterDeposit));
              _voucher.VoucherHTML = VoucherManager.FontSetupPreview(_voucher.VoucherHTML);
              _voucher_file_name = _voucher.GetFileName();
              break;
            }

          // Reads fresh session statistics independently of the ref argument, then uses the
          // gaming-hall voucher in gaming-hall mode and the cash desk status voucher otherwise.
          case Voucher.VoucherTypes.StatusCash:
            {
              Cashier.TYPE_CASHIER_SESSION_STATS _cashier_session_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();
              Cashier.ReadCashierSessionData(_sql_trx, m_cashierSessionInfo.CashierSessionId, ref _cashier_session_stats);

              if (Misc.IsGamingHallMode())
              {
                VoucherGamingHallCashDeskStatus _gaming_hall_status;

                _gaming_hall_status = new VoucherGamingHallCashDeskStatus(PrintMode.Preview, _sql_trx, _cashier_session_stats);

                _gaming_hall_status.VoucherHTML = VoucherManager.FontSetupPreview(_gaming_hall_status.VoucherHTML);
                _voucher_file_name = _gaming_hall_status.GetFileName();
              }
              else
              {
                VoucherCashDeskStatus _cash_desk_status;

                _cash_desk_status = new VoucherCashDeskStatus(PrintMode.Preview, _sql_trx);
                _cash_desk_status.SetupCashStatusVoucher(_cashier_session_stats);
                _cash_desk_status.VoucherHTML = VoucherManager.FontSetupPreview(_cash_desk_status.VoucherHTML);
                _voucher_file_name = _cash_desk_status.GetFileName();
              }
              break;
            }

          // The replacement data comes from the card data, and the replacement price comes from
          // m_aux_amount.
          case Voucher.VoucherTypes.CardReplacement:
            {
              TYPE_CARD_REPLACEMENT _card_replacement = new TYPE_CARD_REPLACEMENT();
              _card_replacement.account_id = m_card_data.AccountId;
              _card_replacement.card_replacement_price = m_aux_amount;
              _card_replacement.old_track_data = m_card_data.TrackData;
              _card_replacement.new_track_data = m_card_data.LoggedInTerminalName;
              _card_replacement.AccountInfo = m_card_data.VoucherAccountInfo(_card_replacement.new_track_data);

              // The split B tax is computed only when the card price goes to company B; otherwise
              // -1 is stored instead of a computed value.
              if (GeneralParam.GetBoolean("Cashier.PlayerCard", "AmountToCompanyB", false))
              {
                Accounts.CalculateSplit2Tax(_card_replacement.card_replacement_price, out _card_replacement.TotalBaseTaxSplit2, out _card_replacement.TotalTaxSplit2);
              }
              else
              {
                _card_replacement.TotalTaxSplit2 = -1;
              }

              _card_replacement.ExchangeResult = m_exchange_result;
              // The result of reading the split parameters is not checked here, unlike in the
              // cash-in path.
              Split.ReadSplitParameters(out _card_replacement.Splits);
              _voucher_list = VoucherBuilder.CardPlayerReplacement(0, _card_replacement, OperationCode.CARD_REPLACEMENT, PrintMode.Preview, _sql_trx, m_card_data.CardPaid);
              _voucher_file_name = VoucherPrint.GenerateFileForPreview(_voucher_list);
              break;
            }
        }
      }
      catch (Exception ex)
      {
        // Rolls back only the transaction this method opened. An ambient transaction is left to
        // its owner.
        if (Transaction.Current == null && _sql_trx != null)
        {
          _sql_trx.Rollback();
        }
        Log.Exception(ex);
      }
      finally
      {
        // Preview changes are never committed: a transaction that is still open is rolled back.
        // After the rollback in the catch block, SqlTransaction.Connection is null, so the second
        // rollback is skipped.
        if (_sql_trx != null)
        {
          if (_sql_trx.Connection != null)
          {
            _sql_trx.Rollback();
          }
          _sql_trx.Dispose();
          _sql_trx = null;
        }

        if (_sql_conn != null)
        {
          _sql_conn.Close();
          _sql_conn = null;
        }

      }
      return _voucher_file_name; 
    }

    /// <summary>
    /// Computes the cash-out amounts for a ticket, card or card-to-go redeem, checks them against
    /// the cashier bank, and renders the cash-out vouchers plus any jackpot or handpay vouchers
    /// into one preview file. It returns "" after logging or adding an error, and sets
    /// m_is_voucher_loaded to false on calculation and bank-check failures.
    /// </summary>
    private String PreviewVoucherTicketORCardRedeem(Currency VoucherAmount, SqlTransaction sql_trx, Boolean IsApplyTaxes)
    {
      TYPE_CASH_REDEEM _cash_redeem;
      TYPE_CASH_REDEEM _cash_redeem_a;
      TYPE_CASH_REDEEM _cash_redeem_b;
      TYPE_SPLITS _splits;
      MultiPromos.PromoBalance _promo_balance;
      MultiPromos.PromoBalance _out_promo_balance;
      MultiPromos.AccountBalance _initial_balance = MultiPromos.AccountBalance.Zero;
      MultiPromos.AccountBalance _final_balance = MultiPromos.AccountBalance.Zero;
      Terminal.TerminalInfo _terminal_info;
      HANDPAY_TYPE _handpay_type;
      String _html;
      String _error_str;
      String _error_str_2;

      CashDeskDrawBusinessLogic.ENUM_TAX_TYPE _tax_type = CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_DEFAULT;

      CashAmount _cash_amount = new CashAmount();

      // Returns "" when the split parameters cannot be read.
      if (!Split.ReadSplitParameters(out _splits))
      {
        return String.Empty;
      }

      // For a ticket redeem, the ticket amount is first credited to the account inside the
      // transaction, limited by m_tito_max_devolution, and the card data is reloaded so the cash
      // calculation sees the new balance. The caller's rollback then undoes the credit.
      if (m_voucher_type == Voucher.VoucherTypes.TicketRedeem)
      {
        if (!WELVOLIA.Common.TITO.Utils.AccountBalanceIn(m_card_data.AccountId, VoucherAmount, m_tito_max_devolution,
                                            out _initial_balance, out _final_balance, sql_trx))
        {
          Log.Error("TITO.TicketRedeem: AccountBalanceIn. Error adding credit to card.");

          return String.Empty;
        }

        if (!CardData.DB_CardGetAllData(m_card_data.AccountId, m_card_data, sql_trx))
        {
          Log.Error("TITO.TicketRedeem: DB_CardGetAllData. Error reading card data.");

          return String.Empty;
        }
      }

      // Also use NR&SR promotion
      _promo_balance = new MultiPromos.PromoBalance(m_card_data.AccountBalance
                                                                   , m_card_data.PlayerTracking.TruncatedPoints);

      Handpays.HPAmountsCalculated _hp_amounts_incalculated;
      // With a handpay set, its own calculation supplies the total, A and B redeem parts, and the
      // handpay tax type is used for the vouchers.
      if (m_handpay != null)
      {
        _tax_type = m_handpay.TaxType;
        if (!Handpays.CalculateCashAmountHandpay(m_handpay.Status, m_handpay.Amount, 
                                                 m_handpay.TaxBaseAmount, m_handpay.Type, 
                                                 m_card_data, IsApplyTaxes, 
                                                 Tax.ApplyTaxCollectionByHandPay(m_handpay.Type, m_handpay.Level), m_handpay.TaxType, m_handpay.TaxAmount,
                                                 out _hp_amounts_incalculated))
        {
          _cash_amount.CalculateCashAmount_GetErrorMessage(_promo_balance.Balance.TotalRedeemable,
                                            m_voucher_amount,
                                            m_card_data,
                                            out _error_str_2);
          this.m_errors.Add(_error_str_2);
          this.m_is_voucher_loaded = false;
          return String.Empty;
        }

       _cash_redeem  = _hp_amounts_incalculated.CashRedeem;
       _cash_redeem_a = _hp_amounts_incalculated.CashRedeemA;
       _cash_redeem_b = _hp_amounts_incalculated.CashRedeemB;
      }
      else
      {
        // Without a handpay, the ticket payment calculation works on the account balance and
        // points for the entered amount in the chosen cash mode.
        if (!_cash_amount.CalculateCashAmountTicketPayment(m_cash_mode, _splits
                                                  , _promo_balance, m_voucher_amount, false, IsApplyTaxes, 
                                                  Tax.ApplyTaxCollectionTicketPayment(), true, m_card_data
                                                  , out _out_promo_balance, out _cash_redeem, out _cash_redeem_a, out _cash_redeem_b))
        {
          _cash_amount.CalculateCashAmount_GetErrorMessage(_promo_balance.Balance.TotalRedeemable,
                                            m_voucher_amount,
                                            m_card_data,
                                            out _error_str);
          this.m_errors.Add(_error_str);
          this.m_is_voucher_loaded = false;
          return String.Empty;
        }
      }

      // The prize of the main calculation is kept before the jackpot loop below reuses
      // _cash_redeem.
      m_cash_redeem_prize_amount = _cash_redeem.prize;

      // The lost promo starts from the calculated lost balance and points, then the B-side
      // cancellation is subtracted from its redeemable promo.
      m_promo_lost = new MultiPromos.PromoBalance(_cash_redeem.lost_balance.Balance, _cash_redeem.lost_balance.Points);
      m_promo_lost.Balance.PromoRedeemable -= _cash_redeem_b.cancellation;

      Currency _session_balance = 0;
      try
      {
        // The external card-to-go cash-out takes no money from the cashier bank, so its session
        // balance is left at 0.
        if (m_voucher_type == Voucher.VoucherTypes.C2GOCashOutExternal)
        {
          _session_balance = 0;
        }
        else
        {
          _session_balance = Cashier.UpdateSessionBalance(sql_trx, m_cashierSessionInfo.CashierSessionId, 0, (GU_USER_TYPE)GU_USER_TYPE.SYS_REDEMPTION);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // The bank check applies only when payment orders are disabled, no simple cash dispenser is
      // installed and the operation is not a card-to-go cash-out. In TOTAL_REDEEM mode it also
      // sets m_cancel.
      if (!m_payment_order_enabled && _cash_redeem.TotalPaid > _session_balance && !CashDispenser.SimpleCashDispenser.Installed && (m_voucher_type != Voucher.VoucherTypes.C2GOCashOutExternal) && (m_voucher_type != Voucher.VoucherTypes.C2GOCashOutInternal) && m_voucher_type != Voucher.VoucherTypes.C2GOCashOutExternal)
      {
        this.m_errors.Add(Resource.String("STR_FRM_AMOUNT_INPUT_MSG_AMOUNT_EXCEED_BANK"));
        if (m_cash_mode == CASH_MODE.TOTAL_REDEEM)
        {
          m_cancel = true;
        }

        m_is_voucher_loaded = false;
        return String.Empty;
      }

      // The check button is enabled when the total paid reaches the payment order minimum; with a
      // minimum of 0, any non-negative total enables it.
      m_btn_check_redeem = (_cash_redeem.TotalPaid >= m_payment_order_min_amount);

      m_jackpot_handpay_validation_numbers = new List<VoucherValidationNumber>();
      if (m_validation_numbers != null)
      {
        // Jackpot and handpay tickets are collected from the last entry to the first, so the list,
        // and the handpay vouchers built from it, appear in reverse input order.
        for (int i = m_validation_numbers.Count - 1; i >= 0; i--)
        {
          if (m_validation_numbers[i].TicketType == TITO_TICKET_TYPE.JACKPOT
              || m_validation_numbers[i].TicketType == TITO_TICKET_TYPE.HANDPAY)
          {
            m_jackpot_handpay_validation_numbers.Add(m_validation_numbers[i]);
          }
        }
      }

      // When Everi taxes are enabled, the full redeem result is passed as the A part of the
      // cash-out voucher.
      if (Misc.IsEveriTaxesEnabled())
      {
        _cash_redeem_a = _cash_redeem;
      }
      // The ticket validation numbers go to the cash-out voucher and the handpay voucher list is
      // appended to it below.
      ArrayList _voucher_list = VoucherBuilder.CashOut(m_card_data.VoucherAccountInfo(false, null)
                                                     , m_card_data.AccountId, m_card_data.CurrentBalance
                                                     , _splits
                                                     , _cash_redeem_a
                                                     , _cash_redeem_b
                                                     , 0
                                                     , PrintMode.Preview
                                                     , m_validation_numbers
                                                     , sql_trx, false, IsApplyTaxes, true, _tax_type);


      // Without taxes, the payable total shown is the prize rather than the total paid.
      m_total_to_pay = IsApplyTaxes ? _cash_redeem.TotalPaid : _cash_redeem.prize;
      m_pct_tax_1 = _cash_redeem.tax1;
      m_pct_tax_2 = _cash_redeem.tax2;
      m_pct_tax_3 = _cash_redeem.tax3;

      // Each jackpot or handpay ticket gets its own cash calculation and voucher. The card's
      // MaxDevolution is set per ticket and restored after the loop, so the card data ends
      // unchanged.
      if (m_jackpot_handpay_validation_numbers.Count > 0)
      {
        Currency _max_devolution = m_card_data.MaxDevolution;
        foreach (VoucherValidationNumber _voucher_validation_number in m_jackpot_handpay_validation_numbers)
        {
          if (_voucher_validation_number.TicketType == TITO_TICKET_TYPE.HANDPAY)
          {
            _handpay_type = HANDPAY_TYPE.CANCELLED_CREDITS;
          }
          else
          {
            _handpay_type = HANDPAY_TYPE.JACKPOT;
          }


          Terminal.Trx_GetTerminalInfo(_voucher_validation_number.CreatedTerminalName, out _terminal_info, sql_trx);

          Currency _session_played_amount;
          string _denomination_str;
          string _denomination_value;
          WELVOLIA.Common.TITO.HandPay.GetHandpaySessionPlayedAmount(_voucher_validation_number.CreatedAccountId, _voucher_validation_number.CreatedPlaySessionId,
                                                      out _session_played_amount, out _denomination_str, out _denomination_value, sql_trx);

          //
          // Initial promo balance = 0 -> Used only for calculate the cashier limit (which it does not have taxes) and fills a data structure that is not used by callers.
          MultiPromos.PromoBalance _jackpot_handpay_promo_balance;
          // The ticket amount is the only balance, with no promo and no points.
          _jackpot_handpay_promo_balance = new MultiPromos.PromoBalance(new MultiPromos.AccountBalance(_voucher_validation_number.Amount, 0, 0), 0);

          // The devolution limit depends on the ticket amount and on whether the ticket is a
          // jackpot.
          m_card_data.MaxDevolution = WELVOLIA.Common.TITO.Utils.MaxDevolutionAmount(_voucher_validation_number.Amount,
                                                                                _voucher_validation_number.TicketType == TITO_TICKET_TYPE.JACKPOT);

          // Calculate cash amount
          _cash_amount = new CashAmount();
          // If any ticket fails, the whole preview returns "" with the error message, even when
          // earlier tickets succeeded.
          if (!_cash_amount.CalculateCashAmount(m_cash_mode, _splits
                                      , _jackpot_handpay_promo_balance
                                      , _voucher_validation_number.Amount, false, m_is_apply_tax,
                                      Tax.ApplyTaxCollectionTicketPayment(), m_card_data
                                      , out _out_promo_balance, out _cash_redeem, out _cash_redeem_a, out _cash_redeem_b))
          {
            _cash_amount.CalculateCashAmount_GetErrorMessage(_promo_balance.Balance.TotalRedeemable,
                                              m_voucher_amount,
                                              m_card_data,
                                              out _error_str);
            this.m_errors.Add(_error_str);
            this.m_is_voucher_loaded = false;
            return String.Empty;
          }

          VoucherCardHandpay.VoucherCardHandpayInputParams _params = new VoucherCardHandpay.VoucherCardHandpayInputParams() 
                                    {
                                      VoucherAccountInfo = m_card_data.VoucherAccountInfo(false, null),
                                      TerminalName = _voucher_validation_number.CreatedTerminalName,
                                      TerminalProvider = _terminal_info.ProviderName,
                                      Type = _handpay_type,
                                      TypeName = Handpays.HandpayTypeString(_handpay_type, 0),
                                      CardBalance = 0,
                                      Amount = _cash_redeem.TotalPaid,
                                      SessionPlayedAmount = _session_played_amount,
                                      DenominacionStr = _denomination_str,
                                      DenominacionValue = _denomination_value,
                                      Mode = PrintMode.Preview,
                                      ValidationNumber = _voucher_validation_number,
                                      InitialAmount = _cash_redeem.TotalRedeemed,
                                      TerminalId = _terminal_info.TerminalId,
                                      TaxAmount = 0,
                                      TaxBaseAmount = 0,
                                      TaxPct = 0,
                                      Deductions = 0
                                    };

          // m_handpay is null when the method took the ticket payment path above: no handpay id (-1).
          VoucherCardHandpay _voucher_card_handpay = new VoucherCardHandpay(_params, OperationCode.NOT_SET, sql_trx, m_handpay != null ? m_handpay.HandpayId : -1);

          _voucher_list.Add(_voucher_card_handpay);
        }

        m_card_data.MaxDevolution = _max_devolution;
      }

      // The handpay is calculated again so that _cash_redeem holds its result instead of the last
      // jackpot ticket's, and its voucher and total to pay come from that result.
      if (m_handpay != null)
      {
        if (!Handpays.CalculateCashAmountHandpay(m_handpay.Status, m_handpay.Amount, 
                                                 m_handpay.TaxBaseAmount, m_handpay.Type, 
                                                 m_card_data, IsApplyTaxes, 
                                                 Tax.ApplyTaxCollectionByHandPay(m_handpay.Type, m_handpay.Level), m_handpay.TaxType, m_handpay.TaxAmount,
                                                 out _hp_amounts_incalculated))
        {
          _cash_amount = new CashAmount();
          _cash_amount.CalculateCashAmount_GetErrorMessage(_promo_balance.Balance.TotalRedeemable, m_voucher_amount, m_card_data, out _error_str);
          this.m_errors.Add(_error_str);
          this.m_is_voucher_loaded = false;
          return String.Empty;
        }

        VoucherCardHandpay _voucher_card_handpay = new VoucherCardHandpay(FillVoucherHandPayInputParams(ref _cash_redeem), OperationCode.NOT_SET, sql_trx, m_handpay.HandpayId); 
        _voucher_list.Add(_voucher_card_handpay);

        m_total_to_pay = _cash_redeem.TotalPaid;
      }

      // The tax percentages are read from _cash_redeem after all the steps above, so they belong
      // to the last calculation that assigned it.
      _html = VoucherPrint.GenerateFileForPreview(_voucher_list);
      m_pct_tax_1 = _cash_redeem.tax1_pct;
      m_pct_tax_2 = _cash_redeem.tax2_pct;
      m_pct_tax_3 = _cash_redeem.tax3_pct;

      this.m_lbl_total_to_pay = m_total_to_pay.ToString();
      // Only the external card-to-go cash-out stores the breakdown, with each amount clamped at 0.
      // Tax amounts are copied without the clamp.
      switch (m_voucher_type)
      {
        case Voucher.VoucherTypes.C2GOCashOutExternal:
          m_withdraw_premium = _cash_redeem.TotalRedeemed >= 0 ? _cash_redeem.TotalRedeemed : 0;
          m_withdraw_reteined = _cash_redeem.TotalTaxes >= 0 ? _cash_redeem.TotalTaxes : 0;
          m_withdraw_rounding = _cash_redeem.TotalRounding >= 0 ? _cash_redeem.TotalRounding : 0;
          m_withdraw_promotion = 0;
          m_withdraw_card = 0;
          m_withdraw_tax_custody_dev = _cash_redeem.DevolutionCustody >= 0 ? _cash_redeem.DevolutionCustody : 0;
          m_withdraw_service_charge = _cash_redeem.ServiceCharge >= 0 ? _cash_redeem.ServiceCharge : 0;
          m_withdraw_retention_base = _cash_redeem.TotalRedeemed >= 0 ? _cash_redeem.TotalRedeemed : 0;
          m_withdraw_retention_pct = _cash_redeem.TotalTaxesPct >= 0 ? _cash_redeem.TotalTaxesPct : 0;
          m_withdraw_devolution = _cash_redeem.TotalDevolution >= 0 ? _cash_redeem.TotalDevolution : 0;
          m_withdraw_ini_balance = _initial_balance.TotalBalance >= 0 ? _initial_balance.TotalBalance : 0;
          m_withdraw_fin_balance = _final_balance.TotalBalance >= 0 ? _final_balance.TotalBalance : 0;
          m_withdraw_payable = _cash_redeem.TotalPaid >= 0 ? _cash_redeem.TotalPaid : 0;
          m_amount_tax_1 = _cash_redeem.tax1;
          m_amount_tax_2 = _cash_redeem.tax2;
          m_amount_tax_3 = _cash_redeem.tax3;

          break;
        default:
          break;
      }

      return _html;
    }

    /// <summary>
    /// Chip colours are counted in units and every other type by amount. A currency missing from
    /// the cage yields 0.
    /// </summary>
    private Decimal GetCurrentBalance(String IsoCode, CageCurrencyType Type)
    {
      if (Type == CageCurrencyType.ChipsColor)
      {
        return m_cage_amounts.ContainsKey(IsoCode, Type) ? m_cage_amounts[IsoCode, Type].TotalUnits : 0;
      }

      return m_cage_amounts.ContainsKey(IsoCode, Type) ? m_cage_amounts[IsoCode, Type].TotalAmount : 0;
    }

    /// <summary>
    /// Converts the exchange type to its cage type and uses the overload above.
    /// </summary>
    private Decimal GetCurrentBalance(String IsoCode, CurrencyExchangeType Type)
    {
      return GetCurrentBalance(IsoCode, FeatureChips.ConvertToCageCurrencyType(Type));
    }

    /// <summary>
    /// Drops the currency of the current exchange, or the national currency when no exchange is
    /// set, and reports whether any entered currency remains. For example, with two entries and one
    /// removed it returns false; an already empty map returns true without removing anything.
    /// </summary>
    private Boolean ExitPreview()
    {
      CurrencyIsoType _iso_type = new CurrencyIsoType();

      if (m_currencies_amount.Count == 0)
      {
        return true;
      }

      _iso_type.IsoCode = m_national_currency.CurrencyCode;
      _iso_type.Type = m_national_currency.Type;

      if (m_currency_exchange != null)
      {
        _iso_type.IsoCode = m_currency_exchange.CurrencyCode;
        _iso_type.Type = m_currency_exchange.Type;
      }  

      m_currencies_amount.Remove(_iso_type);
      
      if (m_currencies_amount.Count == 0)
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Copies the terminal, type, denomination and tax data of m_handpay, together with the paid
    /// and redeemed totals of the given calculation, into voucher parameters with no validation
    /// number.
    /// </summary>
    private VoucherCardHandpay.VoucherCardHandpayInputParams FillVoucherHandPayInputParams(ref TYPE_CASH_REDEEM _cash_redeem_ab)
    {
      VoucherCardHandpay.VoucherCardHandpayInputParams _vcound_par = new VoucherCardHandpay.VoucherCardHandpayInputParams();
      
      _vcound_par.VoucherAccountInfo = m_card_data.VoucherAccountInfo(false, null);
      _vcound_par.TerminalName = m_handpay.TerminalName;
      _vcound_par.TerminalProvider = m_handpay.TerminalProvider;
      _vcound_par.Type = m_handpay.Type;
      _vcound_par.TypeName = m_handpay.TypeName;
      _vcound_par.CardBalance = 0;
      _vcound_par.Amount = _cash_redeem_ab.TotalPaid;
      _vcound_par.SessionPlayedAmount = m_handpay.SessionPlayedAmount;
      _vcound_par.DenominacionStr = m_handpay.DenominationStr;
      _vcound_par.DenominacionValue = m_handpay.DenominationValue;
      _vcound_par.Mode = PrintMode.Preview;
      _vcound_par.ValidationNumber = null;
      _vcound_par.InitialAmount = _cash_redeem_ab.TotalRedeemed;
      _vcound_par.TaxAmount = m_handpay.TaxAmount;
      _vcound_par.TaxBaseAmount = m_handpay.TaxBaseAmount;
      _vcound_par.TaxPct = m_handpay.TaxPct;
      // With the TITO tax waiver enabled and taxes applied, deductions are recomputed as base ×
      // pct, for example 1000 × 0.30 = 300; otherwise the handpay's stored tax amount is used.
      if (Tax.EnableTitoTaxWaiver(true) && m_is_apply_tax)
      {
        _vcound_par.Deductions = _vcound_par.TaxBaseAmount * _vcound_par.TaxPct;
      }
      else
      {
        _vcound_par.Deductions = _vcound_par.TaxAmount;
      }
      
      return _vcound_par;
    }

    /// <summary>
    /// Export kiosk preview voucher
    /// </summary>
    public Boolean PreviewVoucherExternalKiosk(Currency VoucherAmount, Boolean IsApplyTaxes, Voucher.VoucherTypes VoucherType, CardData Carddata, CASH_MODE CashMode, out VoucherPrintPreview _voucherPreview)
    {
      // Resets every field to a neutral value so the preview does not depend on an earlier use of
      // this instance. The exchange type is set to card-to-go and the currency maps are left
      // empty.
      m_voucher_type = VoucherType;

      m_is_chips_sale_at_table_register = false;
      m_is_chips_sale_with_recharge = false;
      m_card_data = Carddata;
      m_voucher_amount = VoucherAmount;
      m_is_chips_operation = false;
      m_chips_promo_re = 0;
      m_selected_promo_data = new Promotion.TYPE_PROMOTION_DATA();
      m_promo_reward_amount = 0;
      m_total_redeemable = 0;
      m_with_currency_exchange = false;
      m_exchange_result = new CurrencyExchangeResult();
      m_currency_exchange = new CurrencyExchange();
      m_currency_exchange.Type = CurrencyExchangeType.CARD2GO;
      m_creditline_spent = 0;
      m_hide_voucher_recharge = false;
      m_junket_info = null;
      m_total_to_pay = 0;
      _voucher_file_name = "";
      m_currencies_amount_order_to_config = new Dictionary<CurrencyIsoType, decimal>();
      m_currencies_amount = new SortedDictionary<CurrencyIsoType, decimal>();
      m_currency_text = "";
      m_national_currency = new CurrencyExchange();
      m_national_currency.Type = CurrencyExchangeType.CURRENCY;
      m_aux_amount = 0;
      m_tmp_currency_exchange = new CurrencyExchange();
      m_has_error = false;
      m_IsGamingTable = false;
      m_mb_card_data = new MBCardData();
      m_is_voucher_loaded = false;
      m_cage_amounts = new CageDenominationsItems.CageDenominationsDictionary();
      m_cage_enabled = false;
      m_cashierSessionInfo = new CashierSessionInfo();
      m_voucher_card = new Voucher();
      m_input_amount = new Currency();
      m_handpay = null;
      m_tito_max_devolution = 0;
      m_cash_mode = CashMode;
      m_cash_redeem_prize_amount = 0;
      m_promo_lost = new MultiPromos.PromoBalance();
      // The tax flag is set here and again by PreviewVoucher from the same argument.
      m_is_apply_tax = IsApplyTaxes;
      m_validation_numbers = new List<VoucherValidationNumber>();
      m_payment_order_enabled = false;
      m_cancel = true;
      m_jackpot_handpay_validation_numbers = new List<VoucherValidationNumber>();
      m_payment_order_min_amount = 0;
      m_pct_tax_1 = 0;
      m_pct_tax_2 = 0;
      m_pct_tax_3 = 0;
      m_pct_tax_4 = 0;
      m_pct_tax_5 = 0;
      m_lbl_currency_to_pay = "0";
      m_lbl_total_to_pay = "0";
      m_btn_check_redeem = true;
      m_errors = new List<string>();

      Cashier.TYPE_CASHIER_SESSION_STATS session_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();

      _voucherPreview = new VoucherPrintPreview();
      _voucherPreview.Fields = new Dictionary<string, decimal>();

      // The ref statistics are fresh and empty, so CloseCash, if requested here, would load them
      // from the database.
      this._voucher_file_name = this.PreviewVoucher(VoucherAmount, IsApplyTaxes, ref session_stats);

      // If PreviewVoucher produced no file path, the field still holds the "" assigned above, so
      // no file is read and HTML stays unset.
      if (this._voucher_file_name != "")
      {
        _voucherPreview.HTML = File.ReadAllText(this._voucher_file_name);

      }
      // Only the external cash-out fills Fields. Each label must be distinct, since Dictionary.Add
      // throws on a duplicate key.
      switch (m_voucher_type)
      {
        case Voucher.VoucherTypes.C2GOCashOutExternal:
          _voucherPreview.Fields.Add((String)Resource.String("STR_FRM_TOURNAMENT_MAIN_PRIZE"), m_withdraw_premium);
          _voucherPreview.Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_WITHHOLDING"), m_withdraw_reteined);
          _voucherPreview.Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_ROUNDING"), m_withdraw_rounding);
          if (TaxCustody.IsEnabled())
          {
            // Tax custody is listed only when custody is enabled.
            _voucherPreview.Fields.Add((String)"TaxCustody", m_withdraw_tax_custody_dev);
          }
          _voucherPreview.Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_BALANCE_NAME"), Carddata.CurrentBalance);
          _voucherPreview.Fields.Add((String)Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_CASH_IN"), m_withdraw_devolution);
          _voucherPreview.Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_PROMO"), m_withdraw_promotion);
          _voucherPreview.Fields.Add((String)Resource.String("STR_FRM_LAST_MOVEMENTS_SERVICE_CHARGE"), m_withdraw_service_charge);
          _voucherPreview.Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_CASHEABLE"), m_withdraw_payable);
          _voucherPreview.Fields.Add((String)"TAX1", m_amount_tax_1);
          _voucherPreview.Fields.Add((String)"TAX2", m_amount_tax_2);
          _voucherPreview.Fields.Add((String)"TAX3", m_amount_tax_3);
          break;
        default:
          break;

      }

      // Returns true in every case that does not throw; failures show up in m_errors and in an
      // empty HTML.
      return true;

    }

    /// <summary>
    /// Export OCL format for preview
    /// </summary>
    public WELVOLIA.Common.OCL.Definitions.OCLOperationPreview PreviewVoucherC2GOExternal(Currency VoucherAmount, Boolean IsApplyTaxes, Voucher.VoucherTypes VoucherType, CardData Carddata, CASH_MODE CashMode = CASH_MODE.TOTAL_REDEEM)
    {
      // Same reset as the kiosk export, but the cash mode defaults to TOTAL_REDEEM and the result
      // is returned as one object instead of an out parameter.
      m_voucher_type = VoucherType;
      m_is_chips_sale_at_table_register = false;
      m_is_chips_sale_with_recharge = false;
      m_card_data = Carddata;
      m_voucher_amount = VoucherAmount;
      m_is_chips_operation = false;
      m_chips_promo_re = 0;
      m_selected_promo_data = new Promotion.TYPE_PROMOTION_DATA();
      m_promo_reward_amount = 0;
      m_total_redeemable = 0;
      m_with_currency_exchange = false;
      m_exchange_result = new CurrencyExchangeResult();
      m_currency_exchange = new CurrencyExchange();
      m_currency_exchange.Type = CurrencyExchangeType.CARD2GO;
      m_creditline_spent = 0;
      m_hide_voucher_recharge = false;
      m_junket_info = null;
      m_total_to_pay = 0;
      _voucher_file_name = "";
      m_currencies_amount_order_to_config = new Dictionary<CurrencyIsoType, decimal>();
      m_currencies_amount = new SortedDictionary<CurrencyIsoType, decimal>();
      m_currency_text = "";
      m_national_currency = new CurrencyExchange();
      m_national_currency.Type = CurrencyExchangeType.CURRENCY;
      m_aux_amount = 0;
      m_tmp_currency_exchange = new CurrencyExchange();
      m_has_error = false;
      m_IsGamingTable = false;
      m_mb_card_data = new MBCardData();
      m_is_voucher_loaded = false;
      m_cage_amounts = new CageDenominationsItems.CageDenominationsDictionary();
      m_cage_enabled = false;
      m_cashierSessionInfo = new CashierSessionInfo();
      m_voucher_card = new Voucher();
      m_input_amount = new Currency();
      m_handpay = null;
      m_tito_max_devolution = 0;
      m_cash_mode = CashMode;
      m_cash_redeem_prize_amount = 0;
      m_promo_lost = new MultiPromos.PromoBalance();
      m_is_apply_tax = IsApplyTaxes;
      m_validation_numbers = new List<VoucherValidationNumber>();
      m_payment_order_enabled = false;
      m_cancel = true;
      m_jackpot_handpay_validation_numbers = new List<VoucherValidationNumber>();
      m_payment_order_min_amount = 0;
      m_pct_tax_1 = 0;
      m_pct_tax_2 = 0;
      m_pct_tax_3 = 0;
      m_pct_tax_4 = 0;
      m_pct_tax_5 = 0;
      m_lbl_currency_to_pay = "0";
      m_lbl_total_to_pay = "0";
      m_btn_check_redeem = true;
      m_errors = new List<string>();

      Cashier.TYPE_CASHIER_SESSION_STATS session_stats = new Cashier.TYPE_CASHIER_SESSION_STATS();

      string HTML = "";
      Dictionary<string, decimal> Fields = new Dictionary<string, decimal>();

      // PreviewVoucher leaves the deposit or withdraw fields filled for the two external
      // card-to-go types, and they are read back below.
      this._voucher_file_name = this.PreviewVoucher(VoucherAmount, IsApplyTaxes, ref session_stats);

      if (this._voucher_file_name != "")
      {
        HTML = File.ReadAllText(this._voucher_file_name);

      }
      switch (m_voucher_type)
      {
        // The cash-in fields are labelled with the configured split names and carry the amounts
        // stored by the cash-in path. Two equal names would make Dictionary.Add throw.
        case Voucher.VoucherTypes.C2GOCashInExternal:

          Fields.Add((String)GeneralParam.GetString("Cashier", "Split.A.Name"), m_deposit_company_a);
          Fields.Add((String)GeneralParam.GetString("Cashier", "Split.B.Name"), m_deposit_company_b);
          if (TaxCustody.IsEnabled())
          {
            Fields.Add((String)GeneralParam.GetString("Cashier.TaxCustody", "Voucher.Name"), m_deposit_tax_custody);
          }

          break;

        // Same cash-out breakdown as the kiosk export, without the three tax lines.
        case Voucher.VoucherTypes.C2GOCashOutExternal:
          Fields.Add((String)Resource.String("STR_FRM_TOURNAMENT_MAIN_PRIZE"), m_withdraw_premium);
          Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_WITHHOLDING"), m_withdraw_reteined);
          Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_ROUNDING"), m_withdraw_rounding);
          if (TaxCustody.IsEnabled())
          {
            Fields.Add((String)"TaxCustody", m_withdraw_tax_custody_dev);
          }
          Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_BALANCE_NAME"), Carddata.CurrentBalance);
          Fields.Add((String)Resource.String("STR_VOUCHER_CARD_REDEEM_CASH_FROM_CASH_IN"), m_withdraw_devolution);
          Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_PROMO"), m_withdraw_promotion);
          Fields.Add((String)Resource.String("STR_FRM_LAST_MOVEMENTS_SERVICE_CHARGE"), m_withdraw_service_charge);
          Fields.Add((String)Resource.String("STR_UC_CARD_BALANCE_CASHEABLE"), m_withdraw_payable);
          break;
        default:
          break;

      }

      // HTML stays "" when no preview file was produced.
      return new WELVOLIA.Common.OCL.Definitions.OCLOperationPreview()
      {
        HTML = HTML,
        Fields = Fields
      };

    }

    /// <summary>
    /// Only drops references so they can be collected. No connection is held between calls, and
    /// value-type fields keep their values.
    /// </summary>
    public void Dispose()
    {
      m_card_data = null;
      m_selected_promo_data = null;
      m_exchange_result = null;
      m_currency_exchange = null;
      m_junket_info = null;
      _voucher_file_name = null;
      m_currencies_amount_order_to_config = null;
      m_currencies_amount = null;
      m_currency_text = null;
      m_national_currency = null;
      m_tmp_currency_exchange = null;
      m_mb_card_data = null;
      m_cage_amounts = null;
      m_cashierSessionInfo = null;
      m_voucher_card = null;
      m_input_amount = null;
      m_handpay = null;
      m_promo_lost = null;
      m_validation_numbers = null;
      m_jackpot_handpay_validation_numbers = null;
      m_lbl_currency_to_pay = null;
      m_lbl_total_to_pay = null;
      m_errors = null;
    }
  }
}
