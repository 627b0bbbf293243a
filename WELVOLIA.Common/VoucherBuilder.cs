/*
 * Builds the printable cashier vouchers for each cash-desk operation: desk close, cash in, cash
 * out, promotions, TITO tickets, gifts, PIN changes, currency exchange, undo, card replacement,
 * reception, chips stock, credit-line markers, cash-out receipts and terminal draws. Most builders
 * follow the same steps. They construct one or more voucher objects from the caller's data and
 * general parameters, blank the currency symbol when the split settings ask for it, and save each
 * voucher through the caller's SqlTransaction only when the mode is PrintMode.Print. Every voucher
 * then goes into an ArrayList that is returned or that the caller passed in. When split company B
 * is enabled, extra company B vouchers are added after the company A voucher, so list order
 * follows the order of construction. A few private helpers run their own queries to fill footers,
 * tax-haven flags and terminal-draw names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;
using Bralavia.Constants.Legacy.Promotions;
using System.Collections;
using WELVOLIA.Common.Junkets;
using WELVOLIA.Common.CreditLines;
using WELVOLIA.Common.AutoPrint.Entities;
using Bralavia.Utilities;
using Bralavia.Utilities.Input;
using Bralavia.Enums.WinUp;
using Bralavia.Database;
using Bralavia.Utilities.Input.ChipsIntegration;
using WELVOLIA.Common.CT;
using static Bralavia.CommonExtended.FeatureChips.Chips;
// using FeatureChips.Common; (names no namespace)

namespace WELVOLIA.Common
{
  public static partial class VoucherBuilder
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Cash Desk Close
    //        
    //  PARAMS:
    //      - INPUT:
    //          - CashierSessionStats
    //          - Mode
    //
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList CashDeskClose(Cashier.TYPE_CASHIER_SESSION_STATS CashierSessionStats,
                                          Int64 OperationId,
                                          PrintMode Mode,
                                          SqlTransaction SQLTransaction,
                                          Boolean IsGamingTable)
    {
      ArrayList _voucherList;
      CommonA.Voucher _voucher_card;

      _voucherList = new ArrayList();

      // The main close voucher depends on the site mode. Gaming-hall sites get
      // VoucherGamingHallCashDeskClose; every other site gets VoucherCashDeskClose built with type
      // ALL, which covers both companies together.
      if (Misc.IsGamingHallMode())
      {
        _voucher_card = new VoucherGamingHallCashDeskClose(OperationId, Mode, SQLTransaction, CashierSessionStats);
      }
      else
      {
        _voucher_card = new VoucherCashDeskClose(OperationId, CashierSessionStats, CashDeskCloseVoucherType.ALL, Mode, SQLTransaction);
      }

      // Saving happens only in Print mode. In any other mode the voucher is still built and
      // returned, so the caller can show it without writing a row inside the transaction.
      if (Mode == PrintMode.Print)
      {
        _voucher_card.Save(OperationId, SQLTransaction);
      }
      _voucherList.Add(_voucher_card);

      // With the split enabled, the combined ALL voucher is followed by one voucher for company A
      // and one for company B. In that case the list holds three close vouchers, in the order ALL,
      // A, B.
      if (CashierSessionStats.split_enabled_b) // Voucher Company A
      {
        _voucher_card = new VoucherCashDeskClose(OperationId, CashierSessionStats, CashDeskCloseVoucherType.A, Mode, SQLTransaction);
        if (Mode == PrintMode.Print)
        {
          _voucher_card.Save(OperationId, SQLTransaction);
        }
        _voucherList.Add(_voucher_card);
        // Voucher Company B

        _voucher_card = new VoucherCashDeskClose(OperationId, CashierSessionStats, CashDeskCloseVoucherType.B, Mode, SQLTransaction);
        if (Mode == PrintMode.Print)
        {
          _voucher_card.Save(OperationId, SQLTransaction);
        }
        _voucherList.Add(_voucher_card);
      }

      // Pending to print vouchers for Unbalanced.
      Boolean _is_gp_unbalanced_print_enabled = GeneralParam.GetBoolean("Cashier.Voucher", "CashClosing.Unbalanced.Print", false);
      // The unbalanced voucher is never built for gaming tables, and it is built only when the
      // "CashClosing.Unbalanced.Print" general parameter is on (default false).
      if (!IsGamingTable
          && _is_gp_unbalanced_print_enabled)
      {
        VoucherCashDeskCloseUnbalanced _voucher_unbalanced;
        Decimal _balance_diff;

        // The collected differences of all currencies are added into one plain decimal. For
        // example, diffs of +10 and -10 in two currencies sum to 0, and no unbalanced voucher is
        // produced.
        _balance_diff = 0;

        foreach (KeyValuePair<CurrencyIsoType, Decimal> _diff in CashierSessionStats.collected_diff)
        {
          _balance_diff += _diff.Value;
        }

        // Any non-zero total, positive or negative, adds one VoucherCashDeskCloseUnbalanced as the
        // last voucher of the list.
        if (_balance_diff != 0)
        {
          _voucher_unbalanced = new VoucherCashDeskCloseUnbalanced(OperationId, CashierSessionStats, Mode, SQLTransaction);
          if (Mode == PrintMode.Print)
          {
            _voucher_unbalanced.Save(OperationId, SQLTransaction);
          }
          _voucherList.Add(_voucher_unbalanced);
        }
      }


      return _voucherList;

    } // CashDeskClose


    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Card Add Credit
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - AccountId
    //          - SplitInformation
    //          - Details
    //          - OperationId
    //          - Mode
    //          - CashDeskId
    //
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList CashIn(String[] VoucherAccountInfo,
                                   Int64 AccountId,
                                   TYPE_SPLITS SplitInformation,
                                   VoucherCashIn.InputDetails Details,
                                   Result CashDeskDrawResult,
                                   Int64 OperationId,
                                   PrintMode Mode,
                                   ENUM_DRAW_CONFIGURATION CashDeskId,
                                   SqlTransaction SQLTransaction,
                                   JunketsBusinessLogic JunketInfo = null,
                                   Int64 PromoGameId = 0,
                                   Boolean ShowPromotionalCouponLine = false)
    {
      // Forwards to the full overload with OperationCode.NOT_SET as the operation code. Every
      // other argument, including the optional junket, promo game and coupon-line values, passes
      // through unchanged.
      return CashIn(VoucherAccountInfo, AccountId, SplitInformation, Details, CashDeskDrawResult, OperationId,
                    OperationCode.NOT_SET,
                    Mode, CashDeskId, SQLTransaction, JunketInfo, PromoGameId, ShowPromotionalCouponLine);

    } // CashIn

    /// <summary>
    /// Builds the cash-in vouchers in a fixed order: the company A voucher, then any company B,
    /// exchange-commission and card-price vouchers, then the split-concept voucher, then the draw
    /// summaries, and last the cash-desk draw vouchers. Operations coded
    /// CASH_NOTE_COUNTER_FOR_COLLECTION skip most of these vouchers. For those operations the
    /// voucher objects are still constructed, but they are not saved or listed.
    /// </summary>
    public static ArrayList CashIn(String[] VoucherAccountInfo,
                                   Int64 AccountId,
                                   TYPE_SPLITS SplitInformation,
                                   VoucherCashIn.InputDetails Details,
                                   Result CashDeskDrawResult,
                                   Int64 OperationId,
                                   OperationCode OpCode,
                                   PrintMode Mode,
                                   ENUM_DRAW_CONFIGURATION CashDeskId,
                                   SqlTransaction SQLTransaction,
                                   JunketsBusinessLogic JunketInfo = null,
                                   Int64 PromoGameId = 0,
                                   Boolean ShowPromotionalCouponLine = false)
    {
      ArrayList _voucherList;
      VoucherCashIn _voucher_cashin_a;
      VoucherCashIn.InputDetails _details;
      List<VoucherDrawCashDesk> _list_draw_vouchers;
      // The payment type, the exchange commission and the foreign-currency flag are read once
      // here. They are used only later, to pick the company B exchange-commission movement.
      CurrencyExchangeType _payment_type_company_b = Details.PaymentType;
      Currency _comision_cambio = Details.ExchangeCommission;
      Boolean _was_foreing_currency = Details.WasForeingCurrency;
      // -1 is used as a "no movement chosen" marker. The commission voucher further down is built
      // only if the switch replaces this value.
      CASHIER_MOVEMENT _movement_exchange = (CASHIER_MOVEMENT)(-1);

      // The general parameter "Cashier.Voucher"/"Mode" is read as an integer (default 0). It is
      // compared here only with the INDUSTRIAL voucher mode, to decide whether the card price is
      // shown.
      Int32 _voucher_mode = GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);

      VoucherCashDeskParticipationDraw _summary_exchange_draw;
      VoucherSummaryCredits _summary_credits;

      MultiPromos.PromoBalance _net_balance;
      Currency _net_deposit = 0;
      // Stays true unless cash-desk draws are enabled and a draw result was supplied. In that case
      // the result's winner flag replaces it.
      Boolean _won = true;
      OperationCode _opCode;

      // Integrated chips sales use INTEGRATED_CHIPS_SALE in place of the passed code. This
      // adjusted code feeds only the ApplySplitConcept check; every voucher is still built with
      // OpCode.
      _opCode = Details.IsIntegratedChipsSale ? OperationCode.INTEGRATED_CHIPS_SALE : OpCode;

      // Manage Voucher Discount of CashDesk Draws
      if (CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(Convert.ToInt16(CashDeskId)))
      {
        // The draw's non-redeemable award is subtracted from Details.FinalBalance before that
        // balance is copied into _details and before _net_balance is computed. Both therefore see
        // the reduced amount. Moving this step later would change the printed final balance and
        // the net deposit.
        if (CashDeskDrawResult != null)
        {
          // The CashIn voucher has already the Awarded previously added to the player's balance
          // When printing the CashIn voucher, we must substract the awarded number of given prizes from the player's balance
          Details.FinalBalance.Balance.PromoNotRedeemable = (Details.FinalBalance.Balance.PromoNotRedeemable - CashDeskDrawResult.m_nr_awarded);

          _won = CashDeskDrawResult.m_is_winner;

        }
      }

      // Cash In Voucher
      _details = new VoucherCashIn.InputDetails();
      // Fresh InputDetails are filled field by field for the company A voucher. Fields that are
      // not copied keep the defaults of a new InputDetails.
      _details.InitialBalance = Details.InitialBalance;
      _details.FinalBalance = Details.FinalBalance;
      _details.CashIn1 = Details.CashIn1;
      _details.CashIn2 = Details.CashIn2;
      _details.CashInSIG = Details.CashInSIG;
      _details.CashInTaxSplit1 = Details.CashInTaxSplit1;
      _details.CashInTaxSplit2 = Details.CashInTaxSplit2;
      _details.CashInTaxCustody = Details.CashInTaxCustody;
      _details.TotalBaseTaxSplit2 = Details.TotalBaseTaxSplit2;
      _details.TotalTaxSplit2 = Details.TotalTaxSplit2;
      _details.IsIntegratedChipsSale = Details.IsIntegratedChipsSale;
      // The chips-sale winner flag comes from the draw outcome, not from Details. It is true by
      // default when there was no draw.
      _details.IsIntegratedChipsSaleWinner = _won;
      _details.CashInTaxBillIn = Details.CashInTaxBillIn;


      // The net deposit is the growth of the promotional balances during the operation. For
      // example, an initial 100 redeemable and 0 non-redeemable, with a final 150 and 20, gives a
      // net deposit of 50 + 20 = 70. It is used only in the draw summary voucher.
      _net_balance = Details.FinalBalance - Details.InitialBalance;
      _net_deposit = _net_balance.Balance.PromoRedeemable + _net_balance.Balance.PromoNotRedeemable;

      _details.CardNumber = Details.CardNumber;
      if (Details.CardNumber != null)
      {
        // Card numbers shorter than four characters are left-padded with spaces, so "123" becomes
        // " 123". Longer numbers are unchanged, and a null card number is left as null.
        _details.CardNumber = _details.CardNumber.PadLeft(4, ' ');
      }
      _details.CardHolder = Details.CardHolder;
      _details.IsPayingWithCreditCard = Details.IsPayingWithCreditCard;

      // In INDUSTRIAL voucher mode the card price is forced to 0 on the company A voucher. Every
      // other mode copies it from Details.
      if (_voucher_mode != (Int32)CommonA.Voucher.VoucherModeId.INDUSTRIAL)
      {
        _details.CardPrice = Details.CardPrice;
      }
      else
      {
        _details.CardPrice = 0;
      }

      // The company A voucher uses the CASH_IN movement. It is the only cash-in voucher here that
      // receives the junket information; the company B vouchers pass null.
      _voucher_cashin_a = new VoucherCashIn(VoucherAccountInfo, AccountId, SplitInformation,
                                            _details, CASHIER_MOVEMENT.CASH_IN, OpCode, Mode, SQLTransaction, JunketInfo, OperationId, ShowPromotionalCouponLine);

      // Added option to not display the code ISO
      if (SplitInformation.company_a.hide_currency_symbol
          && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
      {
        // The symbol is removed only when company A asks for it and the current culture actually
        // defines a currency symbol. Replacing an empty symbol would have nothing to remove.
        _voucher_cashin_a.ReplaceCurrencySimbol("");
      }

      _voucherList = new ArrayList();

      // Notes Counter.
      if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION)
      {
        // Inside this block the voucher is saved only in Print mode, but it is listed in every
        // mode.
        if (Mode == PrintMode.Print)
        {
          _voucher_cashin_a.Save(OperationId, SQLTransaction);
        }

        _voucherList.Add(_voucher_cashin_a);
      }

      // In RETENTION voucher mode, no company B, commission or card-price voucher is produced.
      // Only the company A voucher, the split-concept voucher and the draw vouchers can appear.
      if (_voucher_cashin_a.VoucherMode != (Int32)CommonA.Voucher.VoucherModeId.RETENTION)
      {
        // Voucher Company B
        if (Details.CashIn1 > 0 && SplitInformation.enabled_b)
        {
          // The company B details reuse the company A amounts, except that CashInTaxSplit1 is
          // zeroed, and the custody and bill-in taxes are not copied.
          _details = new VoucherCashIn.InputDetails();
          _details.InitialBalance = Details.InitialBalance;
          _details.FinalBalance = Details.FinalBalance;
          _details.CashIn1 = Details.CashIn1;
          _details.CashIn2 = Details.CashIn2;
          _details.CashInSIG = Details.CashInSIG;
          _details.CashInTaxSplit1 = 0;
          _details.CashInTaxSplit2 = Details.CashInTaxSplit2;
          _details.TotalBaseTaxSplit2 = Details.TotalBaseTaxSplit2;
          _details.TotalTaxSplit2 = Details.TotalTaxSplit2;
          _details.IsIntegratedChipsSale = Details.IsIntegratedChipsSale;

          // In TV voucher mode the card price is also reported as the card amount, together with
          // its commission. Every other mode prints a card price of 0 on the company B voucher.
          if (CommonA.Misc.IsVoucherModeTV())
          {
            _details.CardPrice = Details.CardPrice;
            _details.CardAmount = Details.CardPrice;
            _details.CardCommission = Details.CardCommission;
          }
          else
          {
            _details.CardPrice = 0;
          }


          // The CASH_IN_COMPANY_B movement marks this as the company B side of the same cash-in.
          // It is built only when CashIn1 is positive and company B is enabled.
          _voucher_cashin_a = new VoucherCashIn(VoucherAccountInfo, AccountId, SplitInformation, _details,
                                                CASHIER_MOVEMENT.CASH_IN_COMPANY_B, OpCode, Mode, SQLTransaction, null, OperationId, ShowPromotionalCouponLine);

          // Added option to not display the code ISO
          if (SplitInformation.company_b.hide_currency_symbol
              && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
          {
            _voucher_cashin_a.ReplaceCurrencySimbol("");
          }

          if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION)
          {
            if (Mode == PrintMode.Print)
            {
              _voucher_cashin_a.Save(OperationId, SQLTransaction);
            }

            _voucherList.Add(_voucher_cashin_a);
          }

          // A commission of exactly 0 still passes this check. A voucher is then built only if the
          // payment type maps to a company B commission movement.
          if (CommonA.Misc.IsCommissionToCompanyBEnabled() && _comision_cambio >= 0)
          {
            switch (_payment_type_company_b)
            {
              case CurrencyExchangeType.CARD:
                _movement_exchange = CASHIER_MOVEMENT.EXCHANGE_COMMISSION_CARD_COMPANY_B;
                break;

              case CurrencyExchangeType.CHECK:
                _movement_exchange = CASHIER_MOVEMENT.EXCHANGE_COMMISSION_CHECK_COMPANY_B;
                break;

              case CurrencyExchangeType.CURRENCY:
                // Currency payments count as an exchange commission only when the original payment
                // was in foreign currency. Otherwise the marker stays at -1 and no commission
                // voucher is built.
                if (_was_foreing_currency)
                {
                  _movement_exchange = CASHIER_MOVEMENT.DEV_EXCHANGE_COMMISSION_CURRENCY_COMPANY_B;
                }
                break;

              default:
                break;

            }

            // CARD and CHECK always select a movement. CURRENCY selects one only for foreign
            // currency, and every other payment type leaves the marker unset.
            if (_movement_exchange != (CASHIER_MOVEMENT)(-1))
            {
              // The commission voucher reuses the company B details, with the commission added.
              // The movement type passed to the voucher decides that it prints the commission.
              _details.ExchangeCommission = _comision_cambio;
              _voucher_cashin_a = new VoucherCashIn(VoucherAccountInfo, AccountId, SplitInformation, _details,
                                                  _movement_exchange, OpCode, Mode, SQLTransaction, null, OperationId);

              if (SplitInformation.company_b.hide_currency_symbol
                  && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
              {
                _voucher_cashin_a.ReplaceCurrencySimbol("");
              }

              if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION)
              {
                if (Mode == PrintMode.Print)
                {
                  _voucher_cashin_a.Save(OperationId, SQLTransaction);
                }

                _voucherList.Add(_voucher_cashin_a);
              }
            }
          }
        }

        // When the card price goes to company B, a separate voucher carries only that price. Both
        // cash-in amounts and both split taxes are zero, and the movement is
        // CASH_IN_ALL_COMPANY_B.
        if (CommonA.Misc.IsCardPlayerToCompanyB() && Details.CardPrice > 0)
        {
          _details = new VoucherCashIn.InputDetails();
          _details.InitialBalance = Details.InitialBalance;
          _details.FinalBalance = Details.FinalBalance;
          _details.CashIn1 = 0;
          _details.CashIn2 = 0;
          _details.CardPrice = Details.CardPrice;
          _details.CashInTaxSplit1 = 0;
          _details.CashInTaxSplit2 = 0;


          _voucher_cashin_a = new VoucherCashIn(VoucherAccountInfo, AccountId, SplitInformation, _details,
                                                CASHIER_MOVEMENT.CASH_IN_ALL_COMPANY_B, OpCode, Mode, SQLTransaction, null, OperationId);

          // Added option to not display the code ISO
          if (SplitInformation.company_a.hide_currency_symbol
              && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
          {
            // This voucher has the symbol removed by editing its VoucherHTML text directly, with
            // no call to ReplaceCurrencySimbol.
            _voucher_cashin_a.VoucherHTML = _voucher_cashin_a.VoucherHTML.Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, "");
          }

          if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION)
          {
            if (Mode == PrintMode.Print)
            {
              _voucher_cashin_a.Save(OperationId, SQLTransaction);
            }

            _voucherList.Add(_voucher_cashin_a);
          }
        }
      }
      // Voucher Cash In all for Company B and emmission = 0
      if (CommonA.Misc.ApplySplitConcept(0, _opCode, CASHIER_MOVEMENT.UNASSIGNED) && OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION)
      {
        // _details is whichever set was built last above: the company A details, or the company B
        // or card-price details when those branches ran. This voucher is skipped entirely for
        // note-counter collections, instead of being built and left unlisted.
        _voucher_cashin_a = new VoucherCashIn(VoucherAccountInfo, AccountId, SplitInformation, _details,
                                              CASHIER_MOVEMENT.IMPORTE_A_1, OpCode, Mode, SQLTransaction, null, OperationId, ShowPromotionalCouponLine);

        // Added option to not display the code ISO
        if (SplitInformation.company_b.hide_currency_symbol
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
        {
          _voucher_cashin_a.ReplaceCurrencySimbol("");
        }

        if (Mode == PrintMode.Print)
        {
          _voucher_cashin_a.Save(OperationId, SQLTransaction);
        }

        _voucherList.Add(_voucher_cashin_a);

      }


      // The draw vouchers are generated before the summaries, because the summaries depend on
      // whether any draw vouchers exist. They are appended to the list only at the end.
      _list_draw_vouchers = CashDeskDrawBusinessLogic.GenerateVoucherDrawCashDesk(VoucherAccountInfo, CashDeskDrawResult, OperationId, OpCode, Mode, SQLTransaction, SplitInformation, CashDeskId);

      // Get TITĄ TITĄ amd  Get CheckPrize vouchers only if the Loser Voucher was not generated
      if ((_list_draw_vouchers.Count > 0) && (CashDeskDrawBusinessLogic.GetPrizeMode(Convert.ToInt16(CashDeskId)) == PrizeMode.ParticipationOnly))
      {

        // The credited amount on the summary is CashIn1 plus the value returned by
        // Accounts.SubtractParticipationInDraw for this draw result. The participation price is
        // passed on its own as the second amount.
        _summary_credits = new VoucherSummaryCredits(OperationId, VoucherAccountInfo, SplitInformation,
                                                    (Currency)(Details.CashIn1 + (Currency)Accounts.SubtractParticipationInDraw(CashDeskDrawResult, CashDeskId)),
                                                    (Currency)(CashDeskDrawBusinessLogic.GetParticipationPrice(Convert.ToInt16(CashDeskId))), // CASHIN - COMISSION (WITHOUT TAX)
                                                    CashDeskDrawResult.m_re_awarded,
                                                    _net_deposit,
                                                    Mode, SQLTransaction);

        // Unlike most vouchers in this file, the summary is added to the list only when it is also
        // saved. In preview mode it is built but not returned.
        if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION && Mode == PrintMode.Print)
        {
          _summary_credits.Save(OperationId, SQLTransaction);

          // Summary TITĄ TITĄ Prize
          _voucherList.Add(_summary_credits);
        }

        // The participation voucher is built only when the desk's participation price is positive,
        // and like the summary it is listed only in Print mode.
        if (CashDeskDrawBusinessLogic.GetParticipationPrice(Convert.ToInt16(CashDeskId)) > 0)
        {
          _summary_exchange_draw = new VoucherCashDeskParticipationDraw(OperationId, VoucherAccountInfo, SplitInformation,
                                                                        (Currency)CashDeskDrawBusinessLogic.GetParticipationPrice(Convert.ToInt16(CashDeskId)), Mode, SQLTransaction);
          // Comisión por participacion en el sorteo

          if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION && Mode == PrintMode.Print)
          {
            _summary_exchange_draw.Save(OperationId, SQLTransaction);

            // Summary Exchange Draw
            _voucherList.Add(_summary_exchange_draw);
          }
        }
      }

      if (OpCode != OperationCode.CASH_NOTE_COUNTER_FOR_COLLECTION)
      {
        // The cash-desk draw vouchers always come last in the list. For note-counter collections
        // they are generated but dropped.
        _voucherList.AddRange(_list_draw_vouchers);
      }

      return _voucherList;

    } // CashIn

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Card Withdraw 
    //        
    //  PARAMS:
    //      - INPUT:    
    //          - VoucherCashoutEntity
    //
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList CashOut(VoucherCashOutEntity VoucherCashoutEntity)
    {
      ArrayList _voucherList;
      VoucherCashOut _voucherCashout;
      VoucherCashOutPrize _voucher_melnolor_cashout;
      VoucherCancel _voucherCancel;
      VoucherCashOutCompanyB _voucherCompanyB;
      Boolean _isVoucherModeMelnolorNewSeries = false;
      // The voucher mode is read once and used only to keep the service-charge voucher out of
      // INDUSTRIAL mode.
      Int32 _voucherMode = GeneralParam.GetInt32("Cashier.Voucher", "Mode", 0);

      // True only in the Melnolor new-series mode, and only when company A has both a devolution
      // and a prize above zero. In that case the two company A vouchers below are each saved with
      // some amount columns zeroed.
      if (CommonA.Misc.IsVoucherModeMelnolorNewSeries())
      {
          _isVoucherModeMelnolorNewSeries = VoucherCashoutEntity.CompanyA.TotalDevolution > 0 && VoucherCashoutEntity.CompanyA.prize > 0;
      }

      _voucherList = new ArrayList();
      // One PayOrder barcode is derived from the operation id. Its external code is stored on the
      // entity before any voucher is built, so every voucher created from the entity can read it.
      Barcode _externalBarcode = Barcode.Create(BarcodeType.PayOrder, VoucherCashoutEntity.OperationId);
      VoucherCashoutEntity.BarCodeExternal = _externalBarcode.ExternalCode;

      try
      {
        // Card withdraw voucher
        if (!CommonA.Misc.IsVoucherModeMelnolorNewSeries())
        {
            // Outside the Melnolor new-series mode, the CASH_OUT voucher is always built. Its
            // currency symbol is kept in Jalvofen voucher mode even when company A asks to hide
            // it.
            VoucherCashoutEntity.MovementType = CASHIER_MOVEMENT.CASH_OUT;
            _voucherCashout = new VoucherCashOut(VoucherCashoutEntity);
         
            // Added option to not display the code ISO
            if (VoucherCashoutEntity.SplitInformation.company_a.hide_currency_symbol
                && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol)
                && !CommonA.Misc.IsVoucherModeJalvofen())
            {
              _voucherCashout.ReplaceCurrencySimbol("");
            }

            if (VoucherCashoutEntity.Mode == PrintMode.Print)
            {
              _voucherCashout.Save(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.SQLTransaction);
            }
            _voucherList.Add(_voucherCashout);
        }
        else if (VoucherCashoutEntity.CompanyA.TotalDevolution > 0)
        {
            // In the Melnolor new-series mode, the cash-out voucher appears only when there is a
            // devolution to return.
            VoucherCashoutEntity.MovementType = CASHIER_MOVEMENT.CASH_OUT;
            _voucherCashout = new VoucherCashOut(VoucherCashoutEntity);

            // Added option to not display the code ISO
            if (VoucherCashoutEntity.SplitInformation.company_a.hide_currency_symbol
                && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
            {
                _voucherCashout.ReplaceCurrencySimbol("");
            }

            if (VoucherCashoutEntity.Mode == PrintMode.Print)
            {
                // The CV_M01 base, tax and final values are zeroed only when this operation also
                // produces a prize voucher, and only on the saved copy.
                if (_isVoucherModeMelnolorNewSeries)
                {
                    _voucherCashout.SetValue("CV_M01_BASE", 0);
                    _voucherCashout.SetValue("CV_M01_TAX1", 0);
                    _voucherCashout.SetValue("CV_M01_TAX2", 0);
                    _voucherCashout.SetValue("CV_M01_FINAL", 0);
                }

                _voucherCashout.Save(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.SQLTransaction);
            }

            _voucherList.Add(_voucherCashout);
        }
        // The prize voucher exists only in the Melnolor new-series mode and only for a positive
        // company A prize. It carries the pay-order cash, check and code values from the entity.
        if (CommonA.Misc.IsVoucherModeMelnolorNewSeries())
        {
          if(VoucherCashoutEntity.CompanyA.prize > 0)
          {
            // The barcode is created again from the same operation id and passed to the prize
            // voucher directly; the entity's stored external code is not updated here.
            _externalBarcode = Barcode.Create(BarcodeType.PayOrder, VoucherCashoutEntity.OperationId);
            _voucher_melnolor_cashout = new VoucherCashOutPrize(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.VoucherAccountInfo, VoucherCashoutEntity.AccountId,
                VoucherCashoutEntity.BalanceBeforeCashOut, VoucherCashoutEntity.SplitInformation, VoucherCashoutEntity.CompanyA, VoucherCashoutEntity.CompanyB,
                VoucherCashoutEntity.Mode, _externalBarcode.ExternalCode, VoucherCashoutEntity.PayOrder.CashPayment, VoucherCashoutEntity.PayOrder.CheckPayment,
                VoucherCashoutEntity.PayOrder.CheckCode, VoucherCashoutEntity.OperationCode, VoucherCashoutEntity.SQLTransaction,
                VoucherCashoutEntity.IsChipsPurchaseWithCashOut, VoucherCashoutEntity.IsApplyTaxes,VoucherCashoutEntity.IsTicketPayment);

            if (VoucherCashoutEntity.SplitInformation.company_a.hide_currency_symbol
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
            {
                _voucher_melnolor_cashout.ReplaceCurrencySimbol("");
            }

            if (VoucherCashoutEntity.Mode == PrintMode.Print)
            {
                if (_isVoucherModeMelnolorNewSeries)
                {
                    // When both company A vouchers are produced, the prize voucher is saved with
                    // CV_M01_DEV set to zero.
                    _voucher_melnolor_cashout.SetValue("CV_M01_DEV", 0);
                }
                _voucher_melnolor_cashout.Save(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.SQLTransaction);
            }
            _voucherList.Add(_voucher_melnolor_cashout);
           }
        }

        // Cancel operation melnolor / promotion voucher
        if (VoucherCashoutEntity.SplitInformation.company_b.devolution_pct > 0 || VoucherCashoutEntity.CompanyB.cancellation > 0)
        {
          // One cancellation voucher is produced for each cancellable company B operation, as long
          // as company B has a devolution percentage or a cancellation amount.
          foreach (CancellableOperation _cancellable_operation in VoucherCashoutEntity.CompanyB.cancellable_operations)
          {
            // Cancel operation for melnolor negative not needed create voucher.
            if (_cancellable_operation.Balance.PromoRedeemable == 0)
            {
              // Operations with a redeemable balance of zero are skipped, so a list of only such
              // operations adds no cancellation voucher.
              continue;
            }
            _voucherCancel = new VoucherCancel(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.VoucherAccountInfo, VoucherCashoutEntity.SplitInformation,
                                                  VoucherCashoutEntity.CompanyB, _cancellable_operation, CASHIER_MOVEMENT.PROMOTION_TO_REDEEM_CANCELLATION,
                                                  VoucherCashoutEntity.OperationCode, VoucherCashoutEntity.Mode, VoucherCashoutEntity.SQLTransaction);

            // Added option to not display the code ISO
            if (VoucherCashoutEntity.SplitInformation.company_b.hide_currency_symbol
                && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
            {
              _voucherCancel.ReplaceCurrencySimbol("");
            }

            if (VoucherCashoutEntity.Mode == PrintMode.Print)
            {
              _voucherCancel.Save(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.SQLTransaction);
            }
            _voucherList.Add(_voucherCancel);
          }
        }

        // With the card price assigned to company B and a company B deposit, one chip-sale card
        // voucher is added under the CHIP_SALE_CARD_COMPANY_B movement.
        if (CommonA.Misc.IsCardPlayerToCompanyB() && VoucherCashoutEntity.CompanyB.is_deposit)
        {
          _voucherCompanyB = new VoucherCashOutCompanyB(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.VoucherAccountInfo, VoucherCashoutEntity.SplitInformation,
                                                  VoucherCashoutEntity.CompanyB, CASHIER_MOVEMENT.CHIP_SALE_CARD_COMPANY_B,
                                                  VoucherCashoutEntity.OperationCode, VoucherCashoutEntity.Mode, VoucherCashoutEntity.SQLTransaction);

          // Added option to not display the code ISO
          if (VoucherCashoutEntity.SplitInformation.company_b.hide_currency_symbol
                  && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
          {
            // As with the card-price voucher in CashIn, the symbol is removed by editing
            // VoucherHTML directly.
            _voucherCompanyB.VoucherHTML = _voucherCompanyB.VoucherHTML.Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, "");
          }

          if (VoucherCashoutEntity.Mode == PrintMode.Print)
          {
            _voucherCompanyB.Save(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.SQLTransaction);
          }
          _voucherList.Add(_voucherCompanyB);
        }

        // Service Charge
        if (VoucherCashoutEntity.CompanyB.ServiceCharge > 0 && _voucherMode != (Int32)CommonA.Voucher.VoucherModeId.INDUSTRIAL && !CommonA.Misc.IsVoucherModeMelnolorNewSeries())
        {
          // The service charge is printed as a cash-in voucher whose only amount is CashIn2, set
          // to the charge, with zero balances. This happens only for a positive charge, outside
          // INDUSTRIAL mode and outside the Melnolor new-series mode.
          VoucherCashIn.InputDetails _input_amount = new VoucherCashIn.InputDetails();
          _input_amount.InitialBalance = MultiPromos.PromoBalance.Zero;
          _input_amount.FinalBalance = MultiPromos.PromoBalance.Zero;
          _input_amount.CashIn1 = 0;
          _input_amount.CashIn2 = VoucherCashoutEntity.CompanyB.ServiceCharge;
          _input_amount.CardPrice = 0;
          _input_amount.CashInTaxSplit1 = 0;
          _input_amount.CashInTaxSplit2 = 0;
          _input_amount.IsChipsPurchaseWithCashOut = VoucherCashoutEntity.IsChipsPurchaseWithCashOut;

          VoucherCashIn _voucher_cashin = new VoucherCashIn(VoucherCashoutEntity.VoucherAccountInfo, VoucherCashoutEntity.AccountId, VoucherCashoutEntity.SplitInformation,
                                                            _input_amount,
                                                            CASHIER_MOVEMENT.CHIP_SALE_SERVICE_CHARGE, VoucherCashoutEntity.OperationCode, VoucherCashoutEntity.Mode,
                                                            VoucherCashoutEntity.SQLTransaction, null, VoucherCashoutEntity.OperationId);

          if (VoucherCashoutEntity.SplitInformation.company_b.hide_currency_symbol
              && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
          {
            _voucher_cashin.ReplaceCurrencySimbol("");
          }

          if (VoucherCashoutEntity.Mode == PrintMode.Print)
          {
            _voucher_cashin.Save(VoucherCashoutEntity.OperationId, VoucherCashoutEntity.SQLTransaction);
          }

          _voucherList.Add(_voucher_cashin);

        }

        return _voucherList;
      }
      catch (Exception _ex)
      {
        // Every failure is logged and rethrown unchanged, so the caller's transaction handling
        // still sees the original exception.
        Log.Exception(_ex);
        throw;
      }

    } // CashOut

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Card Promotion LOst
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - SplitInformation
    //          - PromoConcepts
    //          - OperationId
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList PromoLost(String[] VoucherAccountInfo,
                                      Int64 AccountId,
                                      TYPE_SPLITS SplitInformation,
                                      DataTable Promotions,
                                      Boolean RewardTitle,
                                      Int64 OperationId,
                                      PrintMode Mode,
                                      SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;

      // Convenience overload that always builds a single ticket. It ignores the Boolean result, so
      // a failure comes back as an empty or partial list.
      PromoLost(VoucherAccountInfo, AccountId, SplitInformation, true, Promotions,
                RewardTitle,
                OperationId, Mode, SQLTransaction, out _voucherList);

      return _voucherList;
    }

    public static Boolean PromoLost(String[] VoucherAccountInfo,
                                    Int64 AccountId,
                                    TYPE_SPLITS SplitInformation,
                                    Boolean SingleTicket,
                                    DataTable Promotions,
                                    Boolean IsReward,
                                    Int64 OperationId,
                                    PrintMode Mode,
                                    SqlTransaction SQLTransaction,
                                    out ArrayList VoucherList)
    {
      // Forwards with OperationCode.NOT_SET and no promotional TITO ticket text.
      return PromoLost(VoucherAccountInfo, AccountId, SplitInformation, SingleTicket, Promotions,
                       IsReward,
                       OperationId, Mode, OperationCode.NOT_SET, null, SQLTransaction, out VoucherList);
    }

    public static Boolean PromoLost(String[] VoucherAccountInfo,
                                    Int64 AccountId,
                                    TYPE_SPLITS SplitInformation,
                                    Boolean SingleTicket,
                                    DataTable Promotions,
                                    Boolean IsReward,
                                    Int64 OperationId,
                                    PrintMode Mode,
                                    OperationCode OperationCode,
                                    String PromotionalTitoTicket,
                                    SqlTransaction SQLTransaction,
                                    out ArrayList VoucherList)
    {
      VoucherPromoLost _voucher_promo_lost;
      DataTable[] _list_table;
      DataRow _dr_promo;
      DataTable _copy_promotiones;
      Boolean _hide_promo_pregiven;
      Boolean _hide_draw_cashdesk_awarded;
      Boolean _hide_draw_cashdesk_checkprize;
      Boolean _hide_draw_cashdesk_tities;
      String _footer;

      // These four general parameters decide which promotion types are dropped before printing.
      // Draw winners and losers are hidden by default; pregiven and not-selected draw entries are
      // shown by default.
      _hide_promo_pregiven = GeneralParam.GetBoolean("Cashier.Voucher", "VoucherOnPromotion.HidePrizeCoupon", false);
      _hide_draw_cashdesk_awarded = GeneralParam.GetBoolean("Cashier.Voucher", "VoucherOnPromotion.HideCashDeskDrawWinner", true);
      _hide_draw_cashdesk_checkprize = GeneralParam.GetBoolean("Cashier.Voucher", "VoucherOnPromotion.HideCashDeskDrawLoser", true);
      _hide_draw_cashdesk_tities = GeneralParam.GetBoolean("Cashier.Voucher", "VoucherOnPromotion.HideCashDeskDrawNotSelected", false);

      VoucherList = new ArrayList();

      try
      {

        // The footer column is added to the caller's Promotions table itself, before the copy is
        // made, so the caller's table also gains it.
        if (!Promotions.Columns.Contains("ACP_TICKET_FOOTER"))
        {
          Promotions.Columns.Add("ACP_TICKET_FOOTER", System.Type.GetType("System.String"));
        }

        _list_table = new DataTable[1];
        // The filtering and footer writes happen on a copy, so rows deleted here stay in the
        // caller's table. AcceptChanges marks every copied row Unchanged, so Delete below only
        // flags a row and does not remove it while the foreach is still walking the collection.
        _copy_promotiones = Promotions.Copy();
        _copy_promotiones.AcceptChanges();

        // Each row's ACP_PROMO_TYPE is cast to PROMOTION_TYPE and checked against the hide flags.
        // Types not named in the switch are always kept.
        foreach (DataRow _dr in _copy_promotiones.Rows)
        {
          switch ((PROMOTION_TYPE)_dr["ACP_PROMO_TYPE"])
          {
            case PROMOTION_TYPE.PREGIVEN:
              if (_hide_promo_pregiven)
              {
                _dr.Delete();
              }
              break;

            case PROMOTION_TYPE.PROMOTION_DRAW_BET:
              if (_hide_draw_cashdesk_tities)
              {
                _dr.Delete();
              }
              break;

            case PROMOTION_TYPE.PROMOTION_DRAW_AWARDED:
            case PROMOTION_TYPE.PROMOTION_DRAW_EXCHANGE:
            case PROMOTION_TYPE.RESERVED_PROMOTION_FOR_TERMINAL_ASSIGNATION_TERMINAL_DRAW:
            case PROMOTION_TYPE.CUSTODY_DEPOSIT_PROMOTION:
              if (_hide_draw_cashdesk_awarded)
              {
                _dr.Delete();
              }
              break;

            case PROMOTION_TYPE.PROMOTION_DRAW_LOST:
            case PROMOTION_TYPE.PROMOTION_DRAW_LOST_BALLOTS:
            case PROMOTION_TYPE.CUSTODY_WITHDRAW_PROMOTION:
              if (_hide_draw_cashdesk_checkprize)
              {
                _dr.Delete();
              }
              break;

            // Chips-sale devolution promotions are removed in every case, whatever the general
            // parameters say.
            case PROMOTION_TYPE.RESERVED_CHIPS_SALE_DEVOLUTION:
              _dr.Delete();
              break;
          }
        }

        // The second AcceptChanges physically removes the rows flagged as deleted, so Rows.Count
        // and the index loop below see only the kept promotions.
        _copy_promotiones.AcceptChanges();

        // If every promotion was filtered out, the method returns true with an empty voucher list,
        // meaning nothing to print.
        if (_copy_promotiones.Rows.Count == 0)
        {
          return true;
        }

        _list_table[0] = _copy_promotiones;

        // In single-ticket mode, the one table holds every row and yields one voucher. Otherwise
        // the array is resized to one slot per row. For example, three kept rows give three
        // one-row tables and three vouchers.
        if (!SingleTicket)
        {
          _list_table = new DataTable[_copy_promotiones.Rows.Count];
        }

        // Get the GP Footer
        for (Int32 _idx = 0; _idx < _copy_promotiones.Rows.Count; _idx++)
        {
          _dr_promo = _copy_promotiones.Rows[_idx];

          // One footer query runs per row, inside the caller's transaction. The first failure
          // returns false; VoucherList is still empty at that point, because no voucher has been
          // built yet.
          if (!GetPromoFooter((Int64)_dr_promo["ACP_PROMO_ID"], SQLTransaction, out _footer))
          {
            return false;
          }
          _dr_promo["ACP_TICKET_FOOTER"] = _footer;

          if (!SingleTicket)
          {
            // Each per-row table is a schema clone holding a single imported row. The import comes
            // after the footer assignment, so each row carries its footer.
            _list_table[_idx] = _copy_promotiones.Clone();
            _list_table[_idx].ImportRow(_dr_promo);
          }
        }

        // In multi-ticket mode, every array slot is filled by the loop above before this point, so
        // each voucher receives exactly one promotion.
        foreach (DataTable _dt_promo in _list_table)
        {
          // NEW VOUCHER, ONLY REWARD
          _voucher_promo_lost = new VoucherPromoLost(OperationId, VoucherAccountInfo, AccountId, SplitInformation, Mode, _dt_promo, IsReward, SingleTicket, OperationCode, PromotionalTitoTicket, SQLTransaction);

          // Added option to not display the code ISO
          if (SplitInformation.company_a.hide_currency_symbol || GeneralParam.GetBoolean("Cashier.Voucher", "VoucherOnPromotion.HideCurrencySymbol"))
          {
            // Symbol removal can be triggered by company A's split setting or by the
            // promotion-specific general parameter. Either one is enough, as long as the culture
            // defines a symbol.
            if (!String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
            {
              _voucher_promo_lost.ReplaceCurrencySimbol("");
            }
          }

          if (Mode == PrintMode.Print)
          {
            _voucher_promo_lost.Save(OperationId, SQLTransaction);
          }
          VoucherList.Add(_voucher_promo_lost);
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Exceptions are logged and turned into a false result. Any vouchers already built stay in
        // VoucherList.
        Log.Exception(_ex);
      }

      return false;

    } // PromoLost

    /// <summary>
    /// Reads a promotion's ticket footer with a parameterised scalar query inside the caller's
    /// transaction. It returns false only if the query throws.
    /// </summary>
    private static Boolean GetPromoFooter(Int64 PromoId, SqlTransaction SQLTransaction, out String PromoFooter)
    {
      StringBuilder _sb;

      PromoFooter = "";

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   PM_TICKET_FOOTER                    ");
        _sb.AppendLine("  FROM   PROMOTIONS                          ");
        _sb.AppendLine("  WHERE  (PM_PROMOTION_ID = @pPromoId)       ");

        // The command joins the caller's transaction and connection, so the read sees data written
        // earlier in the same operation.
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SQLTransaction.Connection, SQLTransaction))
        {
          _sql_cmd.Parameters.Add("@pPromoId", SqlDbType.BigInt).Value = PromoId;
          object _aux_object = _sql_cmd.ExecuteScalar();
          // A database NULL footer becomes an empty string.
          PromoFooter = (_aux_object == DBNull.Value ? "" : (string)_aux_object);
        }
      }
      catch (Exception)
      {
        // Any exception is reported only through the false result; PromoFooter keeps the empty
        // string set above.
        return false;
      }

      return true;

    } // GetPromoFooter

    /// <summary>
    /// Returns the HTML rows of a four-column table header: a thick rule, the captions, then a thin
    /// rule. The caption set depends on the cage currency type, and the captions come from
    /// localised resources.
    /// </summary>
    public static string GetColumnHeaderByType(CageCurrencyType CurrencyExchangeType)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      switch (CurrencyExchangeType)
      {
        // Both chip types use three captions: denomination, quantity and subtotal. Widths are 30 +
        // 25 + 45 = 100 percent, with the subtotal spanning two columns.
        case CageCurrencyType.ChipsRedimible:
        case CageCurrencyType.ChipsNoRedimible:
          _sb.AppendLine("	<tr> ");
          _sb.AppendLine("	   <td width='100%' colspan=4><hr noshade size=\"4\"></td> ");
          _sb.AppendLine("	</tr> ");
          _sb.AppendLine("	<tr>  ");
          _sb.AppendLine("	   <td align='left' width='30%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "</td> ");
          _sb.AppendLine("	   <td align='right' width='25%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
          _sb.AppendLine("	   <td align='right' width='45%' colspan=2>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + "</td> ");
          _sb.AppendLine("	</tr> ");
          _sb.AppendLine("	<tr> ");
          _sb.AppendLine("	   <td width='100%' colspan=4><hr noshade size=\"2\"></td> ");
          _sb.AppendLine("	</tr> ");
          break;
        // Colour chips show name, draw and quantity in place of denomination and subtotal. Widths
        // are 34 + 34 + 32 = 100 percent.
        case CageCurrencyType.ChipsColor:
          _sb.AppendLine("	<tr> ");
          _sb.AppendLine("	   <td width='100%' colspan=4><hr noshade size=\"4\"></td> ");
          _sb.AppendLine("	</tr> ");
          _sb.AppendLine("	<tr>  ");
          _sb.AppendLine("	   <td align='left' width='34%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_NAME") + "</td> ");
          _sb.AppendLine("	   <td align='left' width='34%'>" + Resource.String("STR_UC_CARD_BTN_PRIZE_DRAW") + "</td> ");
          _sb.AppendLine("	   <td align='right' width='32%' colspan=2>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
          _sb.AppendLine("	</tr> ");
          _sb.AppendLine("	<tr> ");
          _sb.AppendLine("	   <td width='100%' colspan=4><hr noshade size=\"2\"></td> ");
          _sb.AppendLine("	</tr> ");
          break;
        // Every other type gets four captions: denomination, currency type, quantity and subtotal.
        // Widths are 32 + 6 + 24 + 38 = 100 percent.
        default:
          _sb.AppendLine("	<tr> ");
          _sb.AppendLine("	   <td width='100%' colspan=4><hr noshade size=\"4\"></td> ");
          _sb.AppendLine("	</tr> ");
          _sb.AppendLine("	<tr>  ");
          _sb.AppendLine("	   <td align='left' width='32%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_DENOMINATION") + "&nbsp</td> ");
          _sb.AppendLine("	   <td align='center' width='6%'>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SESSION_CURRENCY_TYPE") + "</td> ");
          _sb.AppendLine("	   <td align='right' width='24%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_QUANTITY") + "</td> ");
          _sb.AppendLine("	   <td align='right' width='38%'>" + Resource.String("STR_VOUCHER_CASH_CHIPS_SUBTOTAL") + "</td> ");
          _sb.AppendLine("	</tr> ");
          _sb.AppendLine("	<tr> ");
          _sb.AppendLine("	   <td width='100%' colspan=4><hr noshade size=\"2\"></td> ");
          _sb.AppendLine("	</tr> ");
          break;
      }


      return _sb.ToString();
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Ticket Print out
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - TicketId
    //          - Amount
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList TicketPrintOut(Int64 OperationId,
                                           String[] VoucherAccountInfo,
                                           Int64 TicketId,
                                           String ValidationNumber,
                                           Currency Amount,
                                           DateTime CreatedDateTime,
                                           DateTime ExpirationDateTime,
                                           Number PromotionId,
                                           String MrvFontPath,
                                           PrintMode Mode,
                                           SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherTitoTicketPrintout _voucher_tito_ticket;

      _voucherList = new ArrayList();

      // A single TITO ticket voucher. The MRV font path and the promotion id are passed straight
      // to the voucher.
      _voucher_tito_ticket = new VoucherTitoTicketPrintout(OperationId, VoucherAccountInfo, TicketId, ValidationNumber, Amount, CreatedDateTime, ExpirationDateTime, PromotionId, MrvFontPath, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_tito_ticket.Save(OperationId, SQLTransaction);
      }
      _voucherList.Add(_voucher_tito_ticket);

      return _voucherList;
    } // TicketPrintOut

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Gift Request
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - InitialPoints
    //          - SpentPoints
    //          - GiftType
    //          - GiftNumber
    //          - GiftName
    //          - NotRedeemableCredits
    //          - GiftUnits
    //          - ExpirationDateTime
    //          - IsGiftPromo
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList GiftRequest(Int64 OperationId,
                                        String[] VoucherAccountInfo,
                                        Points InitialPoints,
                                        Points SpentPoints,
                                        GIFT_TYPE GiftType,
                                        String GiftNumber,
                                        String GiftName,
                                        Currency NotRedeemableCredits,
                                        Decimal GiftUnits,
                                        DateTime ExpirationDateTime,
                                        Boolean IsGiftPromo,
                                        PrintMode Mode,
                                        SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherGiftRequest _voucher_gift_request;

      _voucherList = new ArrayList();

      // Exactly one voucher per call. All the gift and points values are handled by the
      // VoucherGiftRequest constructor.
      _voucher_gift_request = new VoucherGiftRequest(OperationId, VoucherAccountInfo, InitialPoints, SpentPoints, GiftType, GiftName, GiftNumber, NotRedeemableCredits, GiftUnits, ExpirationDateTime, IsGiftPromo, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_gift_request.Save(OperationId, SQLTransaction);
      }
      _voucherList.Add(_voucher_gift_request);

      return _voucherList;
    } // GiftRequest

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Gift Delivery
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - GiftNumber
    //          - GiftName
    //          - GiftNumUnits
    //          - Mode
    //
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    public static ArrayList GiftDelivery(Int64 OperationId,
                                         String[] VoucherAccountInfo,
                                         String GiftNumber,
                                         String GiftName,
                                         String GiftNumUnits,
                                         PrintMode Mode,
                                         SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherGiftDelivery _voucher_gift_delivery;

      _voucherList = new ArrayList();

      // One delivery voucher. The unit count is passed as text exactly as the caller supplies it.
      _voucher_gift_delivery = new VoucherGiftDelivery(OperationId, VoucherAccountInfo, GiftNumber, GiftName, GiftNumUnits, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_gift_delivery.Save(OperationId, SQLTransaction);
      }

      _voucherList.Add(_voucher_gift_delivery);

      return _voucherList;
    } // GiftDelivery

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Gift Cancellation
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - InitialPoints
    //          - SpentPoints
    //          - GiftType
    //          - GiftNumber
    //          - GiftName
    //          - NotRedeemableCredits
    //          - GiftUnits
    //          - IsGiftPromo
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList GiftCancellation(Int64 OperationId,
                                             String[] VoucherAccountInfo,
                                             Points InitialPoints,
                                             Points SpentPoints,
                                             GIFT_TYPE GiftType,
                                             String GiftNumber,
                                             String GiftName,
                                             Currency NotRedeemableCredits,
                                             Decimal GiftUnits,
                                             Boolean IsGiftPromo,
                                             PrintMode Mode,
                                             SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherGiftCancellation _voucher_gift_cancellation;

      _voucherList = new ArrayList();

      // One cancellation voucher, built from the same kind of points and gift values as the
      // request voucher.
      _voucher_gift_cancellation = new VoucherGiftCancellation(OperationId, VoucherAccountInfo, InitialPoints, SpentPoints, GiftType, GiftNumber, GiftName, NotRedeemableCredits, GiftUnits, IsGiftPromo, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_gift_cancellation.Save(OperationId, SQLTransaction);
      }

      _voucherList.Add(_voucher_gift_cancellation);

      return _voucherList;
    } // GiftCancellation

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Generate PIN
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - AccountId
    //          - SplitInformation
    //          - OperationId
    //          - NewPin
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList GeneratePIN(String[] VoucherAccountInfo,
                                        Int64 AccountId,
                                        TYPE_SPLITS SplitInformation,
                                        Int64 OperationId,
                                        String NewPin,
                                        PrintMode Mode,
                                        SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherGeneratePIN _voucher_generate_pin;

      _voucherList = new ArrayList();

      // One voucher showing the new PIN for the account, saved only in Print mode.
      _voucher_generate_pin = new VoucherGeneratePIN(OperationId, VoucherAccountInfo, AccountId, SplitInformation, NewPin, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_generate_pin.Save(OperationId, SQLTransaction);
      }

      _voucherList.Add(_voucher_generate_pin);

      return _voucherList;
    } // GeneratePIN

    // The PIN change voucher from the data its factory fills (VoucherBuilderGeneratePinFactory), with the
    // split parameters read as its caller reads them.
    public static ArrayList GeneratePIN(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherGeneratePINDto VoucherInformation,
                                        SqlTransaction SQLTransaction)
    {
      TYPE_SPLITS _splits;

      // The split parameters are read again through the split controller, not passed in by the
      // caller, and then used by the main GeneratePIN overload.
      _splits = new Bralavia.Taxes.Application.Controllers.SplitController(Log.GetLogger()).SplitBusinessLogic.ReadSplitParameters().DataOut;

      return GeneratePIN(VoucherInformation.VoucherAccountInfo,
                         VoucherInformation.AccountId,
                         _splits,
                         VoucherInformation.OperationId,
                         VoucherInformation.NewPin,
                         VoucherInformation.Mode,
                         SQLTransaction);
    } // GeneratePIN

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Recharges Summary
    //        
    //  PARAMS:
    //      - INPUT:
    //            - VoucherAccountInfo
    //            - NotesList
    //            - TotalRecharges
    //            - AccountId
    //            - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList RechargesSummary(String[] VoucherAccountInfo,
                                             String[] NotesList,
                                             Currency TotalRecharges,
                                             Int64 AccountId,
                                             Int64 OperationId,
                                             PrintMode Mode,
                                             SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherRechargesSummary _voucher_recharges_summary;

      _voucherList = new ArrayList();

      _voucher_recharges_summary = new VoucherRechargesSummary(OperationId, VoucherAccountInfo, NotesList, TotalRecharges, AccountId, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_recharges_summary.Save(OperationId, SQLTransaction);
      }
      _voucherList.Add(_voucher_recharges_summary);

      return _voucherList;
    } // RechargesSummary

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Currency Exchange.
    //          By default the operationCode will be OperationCode.CURRENCY_EXCHANGE.
    //          If you want to specify the operation type, use the alternative version with the OperationCode param.
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - AccountId
    //          - SplitInformation
    //          - ExchangeResult
    //          - ExchangeType
    //          - NationalCurrency                    
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList CurrencyExchange(String[] VoucherAccountInfo,
                                             Int64 AccountId,
                                             TYPE_SPLITS SplitInformation,
                                             CurrencyExchangeResult ExchangeResult,
                                             CurrencyExchangeType ExchangeType,
                                             String NationalCurrency,
                                             Int64 OperationId,
                                             PrintMode Mode,
                                             SqlTransaction Trx)
    {
      // Fixes the operation code to CURRENCY_EXCHANGE; cash advances must call the overload that
      // takes an OperationCode.
      return CurrencyExchange(VoucherAccountInfo, AccountId, SplitInformation, ExchangeResult, ExchangeType, NationalCurrency, OperationId, OperationCode.CURRENCY_EXCHANGE, Mode, Trx);
    }

    public static ArrayList CurrencyExchange(String[] VoucherAccountInfo,
                                             Int64 AccountId,
                                             TYPE_SPLITS SplitInformation,
                                             CurrencyExchangeResult ExchangeResult,
                                             CurrencyExchangeType ExchangeType,
                                             String NationalCurrency,
                                             Int64 OperationId,
                                             OperationCode Operation,
                                             PrintMode Mode,
                                             SqlTransaction Trx)
    {
      ArrayList _voucherList;
      VoucherCardAddCurrencyExchange _voucher_currency_exchange;
      VoucherCardAddCurrencyExchange _voucher_currency_exchange2;

      Boolean _hide_card_voucher;

      _voucherList = new ArrayList();

      // Decides whether the main exchange voucher is hidden. Each payment type reads its own
      // general parameter, and card and check also depend on whether the operation is a currency
      // exchange or a cash advance.
      switch (ExchangeType)
      {
        case CurrencyExchangeType.CARD:
          switch (Operation)
          {
            case OperationCode.CURRENCY_EXCHANGE:
              // For bank-card exchanges, TV voucher mode hides the voucher even when the general
              // parameter is off.
              _hide_card_voucher = (GeneralParam.GetBoolean("Cashier.Voucher", "PaymentMethod.BankCard.HideVoucher") || CommonA.Misc.IsVoucherModeTV());
              break;
            case  OperationCode.CASH_ADVANCE:
              _hide_card_voucher = GeneralParam.GetBoolean("Cashier.Voucher", "PaymentMethod.CashAdvance.BankCard.HideVoucher");
              break;
            default:
              _hide_card_voucher = false;
              break;
          }
          break;

        case CurrencyExchangeType.CHECK:
          switch (Operation)
          {
            case OperationCode.CURRENCY_EXCHANGE:
              _hide_card_voucher = GeneralParam.GetBoolean("Cashier.Voucher", "PaymentMethod.Check.HideVoucher");
              break;
            case  OperationCode.CASH_ADVANCE:
              _hide_card_voucher = GeneralParam.GetBoolean("Cashier.Voucher", "PaymentMethod.CashAdvance.Check.HideVoucher");
              break;
            default:
              _hide_card_voucher = false;
              break;
          }
          break;
        case CurrencyExchangeType.CURRENCY:
          _hide_card_voucher = GeneralParam.GetBoolean("Cashier.Voucher", "PaymentMethod.Currency.HideVoucher");
          break;
        case CurrencyExchangeType.CASINOCHIP:
          // Casino-chip exchanges are hidden in every case.
          _hide_card_voucher = true;
          break;
        default:
          _hide_card_voucher = false;
          break;
      }

      // Returning here also skips the company B commission voucher below, so a hidden payment type
      // yields an empty list.
      if (_hide_card_voucher)
      {
        return _voucherList;
      }

      _voucher_currency_exchange = new VoucherCardAddCurrencyExchange(VoucherAccountInfo,
                                                                      AccountId,
                                                                      SplitInformation,
                                                                      ExchangeResult,
                                                                      ExchangeType,
                                                                      NationalCurrency,
                                                                      Operation,
                                                                      Mode,
                                                                      false,
                                                                      Trx,
                                                                      OperationId);

      // The voucher decides through its own Show flag whether it is printed. When Show is false it
      // is neither saved nor listed, but the commission voucher can still follow.
      if (_voucher_currency_exchange.Show)
      {
        // Added option to not display the code ISO
        if (SplitInformation.company_a.hide_currency_symbol
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
        {
          _voucher_currency_exchange.ReplaceCurrencySimbol("");
        }

        if (Mode == PrintMode.Print)
        {
          _voucher_currency_exchange.Save(OperationId, Trx);
        }

        _voucherList.Add(_voucher_currency_exchange);
      }

      // Some Companies uses the concept of bank commision
      if (CommonA.Misc.IsCommissionToCompanyBEnabled()
          && ExchangeResult.Comission >= 0
          && Operation == OperationCode.CASH_ADVANCE)
      {
        // The second voucher is built with the flag true, and only for cash advances with a
        // commission of zero or more while commission to company B is enabled.
        _voucher_currency_exchange2 = new VoucherCardAddCurrencyExchange(VoucherAccountInfo,
                                                                         AccountId,
                                                                         SplitInformation,
                                                                         ExchangeResult,
                                                                         ExchangeType,
                                                                         NationalCurrency,
                                                                         Operation,
                                                                         Mode,
                                                                         true,
                                                                         Trx,
                                                                         OperationId);

        // Added option to not display the code ISO
        if (SplitInformation.company_b.hide_currency_symbol
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
        {
          _voucher_currency_exchange2.ReplaceCurrencySimbol("");
        }

        // This voucher is added to the list before it is saved, the reverse of the order used for
        // the first voucher.
        _voucherList.Add(_voucher_currency_exchange2);

        if (Mode == PrintMode.Print)
        {
          _voucher_currency_exchange2.Save(OperationId, Trx);
        }
      }

      return _voucherList;

    } // Currency exchange

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Undo Operation.
    //        
    //  PARAMS:
    //      - INPUT:
    //          - OperationIdToUndo
    //          - CodeOperationToUndo
    //          - CodeOperation
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList UndoOperation(Int64 OperationIdToUndo,
                                          OperationCode CodeOperationToUndo,
                                          Int64 OperationId,
                                          OperationCode CodeOperation,
                                          PrintMode Mode,
                                          SqlTransaction Trx, Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic.WorkMode WorkMode = 0, Int64 VoucherId = 0)
    {
      VoucherUndoOperation _voucher_undo_operation;
      DataTable _vouchers;
      String _voucher_xml;
      ArrayList _voucherList;

      _voucherList = new ArrayList();

      // Loads every voucher stored for the operation being undone. Each one yields one undo
      // voucher, so an operation with no stored vouchers gives an empty list.
      _vouchers = CommonA.VoucherManager.GetVouchersFromId(VoucherSource.FROM_OPERATION, OperationIdToUndo, Trx);

      foreach (DataRow _dr_voucher in _vouchers.Rows)
      {
        // The stored CV_HTML text is passed to VoucherUndoOperation and is not changed in this
        // method.
        _voucher_xml = (String)_dr_voucher["CV_HTML"];

        // The local payment system's one voucher id is the first undo voucher's; the others keep their own.
        _voucher_undo_operation = new VoucherUndoOperation(OperationId, _voucher_xml, CodeOperationToUndo, CodeOperation, Mode, WorkMode, _voucherList.Count == 0 ? VoucherId : 0, Trx);

        _voucher_undo_operation.SetValue("CV_TYPE", _dr_voucher["CV_TYPE"]);

        _voucher_undo_operation.SetValue("CV_SEQUENCE", _dr_voucher["CV_SEQUENCE"]);

        // The undo copy keeps the original type and sequence, but every CV_M01 amount is negated,
        // and a database NULL becomes 0. For example, a stored CV_M01_FINAL of 150 is written as
        // -150, and one of -20 as 20.
        _voucher_undo_operation.SetValue("CV_M01_DEV", (_dr_voucher["CV_M01_DEV"] == DBNull.Value ? (decimal)0 : -(decimal)_dr_voucher["CV_M01_DEV"]));
        _voucher_undo_operation.SetValue("CV_M01_BASE", (_dr_voucher["CV_M01_BASE"] == DBNull.Value ? (decimal)0 : -(decimal)_dr_voucher["CV_M01_BASE"]));
        _voucher_undo_operation.SetValue("CV_M01_TAX1", (_dr_voucher["CV_M01_TAX1"] == DBNull.Value ? (decimal)0 : -(decimal)_dr_voucher["CV_M01_TAX1"]));
        _voucher_undo_operation.SetValue("CV_M01_TAX2", (_dr_voucher["CV_M01_TAX2"] == DBNull.Value ? (decimal)0 : -(decimal)_dr_voucher["CV_M01_TAX2"]));
        _voucher_undo_operation.SetValue("CV_M01_FINAL", (_dr_voucher["CV_M01_FINAL"] == DBNull.Value ? (decimal)0 : -(decimal)_dr_voucher["CV_M01_FINAL"]));
        // The CV_TYPE value is also cast to CashierVoucherType so the undo voucher reports the
        // same voucher type.
        _voucher_undo_operation.VoucherType = (CashierVoucherType)_dr_voucher["CV_TYPE"];

        if (Mode == PrintMode.Print)
        {
          // Undo vouchers are saved under the new undo operation's id, not under the id of the
          // operation being undone.
          _voucher_undo_operation.Save(OperationId, Trx);
        }

        _voucherList.Add(_voucher_undo_operation);
      }

      return _voucherList;

    } // UndoOperation

    public static ArrayList PointToCardReplacement(Int64 OperationId,
                                                   String[] VoucherAccountInfo,
                                                   Points InitialPoints,
                                                   Points SpentPoints,
                                                   PrintMode Mode,
                                                   SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherPointToCardReplacement _voucher_point_to_card;

      _voucherList = new ArrayList();

      // One voucher records the points spent on the card replacement.
      _voucher_point_to_card = new VoucherPointToCardReplacement(OperationId, VoucherAccountInfo, InitialPoints, SpentPoints, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        _voucher_point_to_card.Save(OperationId, SQLTransaction);
      }

      _voucherList.Add(_voucher_point_to_card);

      return _voucherList;
    } // PointToCardReplacement

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from Card Replacement.
    //        
    //  PARAMS:
    //      - INPUT:
    //            - OperationId 
    //            - ParamsReplacement             
    //            - Mode
    //
    //      - OUTPUT:
    //          - Trx
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList CardPlayerReplacement(Int64 OperationId, TYPE_CARD_REPLACEMENT ParamsReplacement, OperationCode OpCode, PrintMode Mode, SqlTransaction Trx, Boolean CardPaid = true)
    {
      ArrayList _voucherList;
      VoucherCardReplacement _voucher_card_replacement;
      VoucherCashIn _voucher_cashin;

      _voucherList = new ArrayList();

      // The replacement voucher receives the CardPaid flag, which defaults to true.
      _voucher_card_replacement = new VoucherCardReplacement(OperationId, Mode, ParamsReplacement, Trx, CardPaid);

      if (Mode == PrintMode.Print)
      {
        _voucher_card_replacement.Save(OperationId, Trx);
      }

      _voucherList.Add(_voucher_card_replacement);

      // A commission voucher is added only when the card goes to company B and the exchange
      // commission is strictly positive. Here a commission of zero adds nothing, unlike the >= 0
      // checks used elsewhere in this file.
      if (CommonA.Misc.IsCardPlayerToCompanyB() && ParamsReplacement.ExchangeResult.Comission > 0)
      {
        VoucherCashIn.InputDetails _input_amount = new VoucherCashIn.InputDetails();

        _input_amount.ExchangeCommission = (Currency)ParamsReplacement.ExchangeResult.Comission;
        _input_amount.InitialBalance = MultiPromos.PromoBalance.Zero;
        _input_amount.FinalBalance = MultiPromos.PromoBalance.Zero;

        CASHIER_MOVEMENT _op;

        // The payment type picks the company B commission movement. Every currency payment maps to
        // the foreign-currency movement, with no foreign-currency check.
        switch (ParamsReplacement.ExchangeResult.InType)
        {
          case CurrencyExchangeType.CARD:
            _op = CASHIER_MOVEMENT.EXCHANGE_COMMISSION_CARD_COMPANY_B;
            break;

          case CurrencyExchangeType.CHECK:
            _op = CASHIER_MOVEMENT.EXCHANGE_COMMISSION_CHECK_COMPANY_B;
            break;

          case CurrencyExchangeType.CURRENCY:
            _op = CASHIER_MOVEMENT.DEV_EXCHANGE_COMMISSION_CURRENCY_COMPANY_B;
            break;

          // Any other payment type, including plain cash, is recorded as a CASH_IN_SPLIT_B
          // movement.
          default:
            _op = CASHIER_MOVEMENT.CASH_IN_SPLIT_B;
            break;
        }

        // The commission voucher's details hold only the commission and zero balances; its amounts
        // come from ExchangeCommission.
        _voucher_cashin = new VoucherCashIn(ParamsReplacement.AccountInfo, ParamsReplacement.account_id, ParamsReplacement.Splits, _input_amount,
                                            _op, OpCode, Mode, Trx, null,
                                            OperationId);

        if (Mode == PrintMode.Print)
        {
          _voucher_cashin.Save(OperationId, Trx);
        }
        _voucherList.Add(_voucher_cashin);
      }

      return _voucherList;
    } // CardReplacement

    public static ArrayList VoucherReception(String[] VoucherAccountInfo,
                                             Int64 AccountId,
                                             CashierVoucherType VoucherType,
                                             Currency[] Amount,
                                             CurrencyExchangeResult ExchangeResult,
                                             String Coupon,
                                             Int32 ValidGamingDays,
                                             Boolean Agreement,
                                             PrintMode Mode,
                                             JunketsBusinessLogic BusinessLogic,
                                             Int64 OperationId,
                                             IDbTransaction IdbTransaction)
    {
      // Forwards to the SqlTransaction overload using the "as" operator, so a transaction of any
      // other IDbTransaction type arrives there as null.
      return VoucherReception(VoucherAccountInfo, AccountId, VoucherType, Amount, ExchangeResult, Coupon, ValidGamingDays,
                              Agreement, Mode, BusinessLogic, OperationId, IdbTransaction as SqlTransaction);
    }

    public static ArrayList VoucherChipsControlStock(Int64 sessionId,
                                                     SortedDictionary<CurrencyExchangeType, SortedDictionary<Int64, Chip>> chips,
                                                     List<CommonA.CurrencyExchange> currencies,
                                                     CashierVoucherType VoucherType,
                                                     PrintMode Mode,
                                                     SqlTransaction SQLTransaction)
    {
      ArrayList _vouchers;
      VoucherChipsControlStock _voucher_chips_control_stock;
      Int64 _operation_id = 0;

      _vouchers = new ArrayList();

      // A CHIPS_STOCK_CONTROL operation is inserted first, in every mode, inside the caller's
      // transaction. Its new id is the one the voucher is saved under.
      Operations.DB_InsertOperation(OperationCode.CHIPS_STOCK_CONTROL, 0, sessionId, 0, 0, 0, 0, 0, 0, string.Empty, out _operation_id, SQLTransaction);

      _voucher_chips_control_stock = new VoucherChipsControlStock(chips,
                                       currencies,
                                       VoucherType,
                                       Mode,
                                       SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        // The operation code is set only before saving; in preview mode the voucher keeps whatever
        // code its constructor gave it.
        _voucher_chips_control_stock.OperationCode = OperationCode.CHIPS_STOCK_CONTROL;

        _voucher_chips_control_stock.Save(_operation_id, SQLTransaction);
      }

      _vouchers.Add(_voucher_chips_control_stock);

      return _vouchers;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Get all voucher to print from VoucherReception
    //        
    //  PARAMS:
    //      - INPUT:
    //          - VoucherAccountInfo
    //          - AccountId
    //          - VoucherType
    //          - Amount
    //          - ExchangeResult
    //          - Coupon
    //          - ValidGamingDays
    //          - Agreement
    //          - Mode
    //      - OUTPUT:
    //          - SQLTransaction
    //
    // RETURNS: 
    //      - ArrayList Collection of Vouchers to print
    // 
    //   NOTES: 
    //
    public static ArrayList VoucherReception(String[] VoucherAccountInfo,
                                             Int64 AccountId,
                                             CashierVoucherType VoucherType,
                                             Currency[] Amount,
                                             CurrencyExchangeResult ExchangeResult,
                                             String Coupon,
                                             Int32 ValidGamingDays,
                                             Boolean Agreement,
                                             PrintMode Mode,
                                             JunketsBusinessLogic BusinessLogic,
                                             Int64 OperationId,
                                             SqlTransaction SQLTransaction)
    {
      ArrayList _voucherList;
      VoucherReception _voucher_reception;
      VoucherReceptionLOPD _voucher_lopd;

      _voucherList = new ArrayList();
      _voucher_lopd = null;

      // The reception voucher is always built and comes first in the list. The agreement and
      // junket vouchers can follow it.
      _voucher_reception = new VoucherReception(OperationId, VoucherAccountInfo, VoucherType, AccountId, Amount, ExchangeResult, Coupon,
                                                ValidGamingDays, Mode, SQLTransaction);

      if (Mode == PrintMode.Print)
      {
        // All three reception vouchers are stamped ACCOUNT_SESSION_IN just before saving, so the
        // code is set only in Print mode.
        _voucher_reception.OperationCode = OperationCode.ACCOUNT_SESSION_IN;
        _voucher_reception.Save(OperationId, SQLTransaction);
      }
      // Tax-haven holders get two pending copies of the reception voucher. The lookup runs in its
      // own DB_TRX, outside SQLTransaction, and happens in every mode.
      if (GetTaxHaven(Resource.LanguageId, AccountId)) { _voucher_reception.NumPendingCopies = 2; };

      _voucherList.Add(_voucher_reception);

      // Print Agreement LOPD only when BralaviaSign is not enabled
      if (Agreement && !CommonA.Misc.BralaviaSignEnabled())
      {
        // The data-protection agreement voucher is added only when the caller asks for it and
        // BralaviaSign is not enabled.
        _voucher_lopd = new VoucherReceptionLOPD(OperationId, VoucherAccountInfo, VoucherType, AccountId, Mode, SQLTransaction);

        if (Mode == PrintMode.Print)
        {
          _voucher_lopd.OperationCode = OperationCode.ACCOUNT_SESSION_IN;
          _voucher_lopd.Save(OperationId, SQLTransaction);
        }

        _voucherList.Add(_voucher_lopd);
      }


      // A junket voucher follows when junket data is supplied and marked for printing. It is built
      // from the junket's title, text and flyer code.
      if (BusinessLogic != null && BusinessLogic.PrintVoucher)
      {

        VoucherJunket _voucherJunket = new VoucherJunket(VoucherAccountInfo, BusinessLogic.TitleVoucher, BusinessLogic.TextVoucher, BusinessLogic.FlyerCode, OperationId, Mode, SQLTransaction);


        if (Mode == PrintMode.Print)
        {
          _voucherJunket.OperationCode = OperationCode.ACCOUNT_SESSION_IN;

          _voucherJunket.Save(OperationId, SQLTransaction);
        }

        _voucherList.Add(_voucherJunket);
      }
      return _voucherList;

    } // VoucherReception


    /// <summary>
    /// Gets the voucher credit line get marker.
    /// </summary>
    /// <param name="VoucherList">The voucher list.</param>
    /// <param name="VoucherAccountInfo">The voucher account information.</param>
    /// <param name="CreditGiven">The credit given.</param>
    /// <param name="CreditLineDetails">The credit line details.</param>
    /// <param name="SplitInformation">The split information.</param>
    /// <param name="OperationId">The operation identifier.</param>
    /// <param name="Mode">The mode.</param>
    /// <param name="SQLTransaction">The SQL transaction.</param>
    public static void GetVoucherCreditLineGetMarker(ArrayList VoucherList, String[] VoucherAccountInfo,
                                                     Currency CreditGiven, CreditLine CreditLineDetails,
                                                     TYPE_SPLITS SplitInformation, Int64 OperationId,
                                                     PrintMode Mode, SqlTransaction SQLTransaction)
    {
      VoucherGetMarker _voucher_get_marker;

      // The marker voucher is appended to the caller's list before it is saved, so it is listed
      // even if the save throws.
      _voucher_get_marker = new VoucherGetMarker(VoucherAccountInfo, CreditGiven, CreditLineDetails, SplitInformation, OperationId, Mode, SQLTransaction);

      VoucherList.Add(_voucher_get_marker);

      if (Mode == PrintMode.Print)
      {
        _voucher_get_marker.Save(OperationId, SQLTransaction);
      }
    } // GetVoucherCreditLineGetMarker

    public static Boolean GetVoucherCashOutReceipt(ArrayList VoucherList, eCashOutReceiptData CashOutReceipt,
                                                   Int64 OperationId, PrintMode Mode, SqlTransaction SQLTransaction,
                                                   out Int64 VoucherId)
    {
      // -1 means no voucher was stored. It stays -1 in preview mode and whenever saving fails.
      VoucherId = -1;
      try
      {
        VoucherCashOutReceipt _voucher_cashout_receipt = new VoucherCashOutReceipt(CashOutReceipt, OperationId, Mode, SQLTransaction);

        VoucherList.Add(_voucher_cashout_receipt);

        if(Mode == PrintMode.Print)
        {
          // The voucher type and the receipt number are written as CV_TYPE and CV_SEQUENCE only in
          // Print mode.
          _voucher_cashout_receipt.SetValue("CV_TYPE", CashierVoucherType.CashOutReceipt);
          _voucher_cashout_receipt.SetValue("CV_SEQUENCE", CashOutReceipt.ReceiptNumber);

          // A false result from Save is returned as false, but the voucher has already been added
          // to VoucherList.
          if (!_voucher_cashout_receipt.Save(OperationId, SQLTransaction))
          {
            return false;
          }

          // The id becomes known only after a successful Save.
          VoucherId = _voucher_cashout_receipt.VoucherId;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }


    public static void GetVoucherTerminalDraw (String[] VoucherAccountInfo,
                                              Int64 OperationId,
                                              RechargeInputParameters InputParams,
                                              RechargeOutputParameters OutputParams,
                                              PrintMode Mode,
                                              Boolean IsWinner,
                                              Boolean LoserVoucher,
                                              TerminalDraw.Buffet Buffet,
                                              SqlTransaction SQLtransaction,
                                              Boolean CheckPsStatus = true)
    {
      String _number_bet;
      String _winning;
      String _user_name;
      String _terminal_name;
      String _holder_name;
      String _card_number;
      DataTable _dt = new DataTable();
      Currency _participation;
      Currency _awarded;
      StringBuilder _sb;

      _user_name = "";
      _terminal_name = "";
      _holder_name = "";
      _card_number = "";


      _sb = new StringBuilder();
      // Looks up the cashier user, account holder, terminal name and external card number for the
      // operation. TOP (1) with the descending play-session order keeps the row from the account's
      // highest play-session id.
      _sb.AppendLine(@"     SELECT   TOP (1)");
      _sb.AppendLine(@"              CM_USER_NAME");
      _sb.AppendLine(@"            , CM_CASHIER_NAME");
      _sb.AppendLine(@"            , AC_HOLDER_NAME");
      _sb.AppendLine(@"            , TE_NAME");
      _sb.AppendLine(@"            , DBO.TRACKDATATOEXTERNAL(AC_TRACK_DATA) AS CARD_NUMBER");
      _sb.AppendLine(@"       FROM   CASHIER_MOVEMENTS CM");
      _sb.AppendLine(@" INNER JOIN   ACCOUNTS ");
      _sb.AppendLine(@"         ON   AC_ACCOUNT_ID = CM_ACCOUNT_ID");
      _sb.AppendLine(@" INNER JOIN   PLAY_SESSIONS");
      _sb.AppendLine(@"         ON   AC_ACCOUNT_ID = PS_ACCOUNT_ID");
      _sb.AppendLine(@" INNER JOIN   TERMINALS");
      _sb.AppendLine(@"         ON   PS_TERMINAL_ID  = TE_TERMINAL_ID");
      _sb.AppendLine(@"      WHERE   CM_OPERATION_ID = @pOperationId");

      // With CheckPsStatus (the default), only play sessions whose PS_STATUS is 0 are matched. If
      // nothing matches, the names stay empty.
      if (CheckPsStatus)
      {
        _sb.AppendLine(@"        AND   PS_STATUS = 0");
      }

      _sb.AppendLine(@"   ORDER BY   PS_PLAY_SESSION_ID DESC");


      // The lookup runs in a new DB_TRX of its own, not in SQLtransaction, so it does not see rows
      // that are still uncommitted in the caller's transaction.
      using (DB_TRX _db_trx = new DB_TRX())
      {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
              _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

              using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
              {
                  _adapter.Fill(_dt);
              }

              // If the query returns no row, the user, terminal, holder and card strings are left
              // empty. The voucher is still built.
              if (_dt.Rows.Count > 0)
              {
                  _user_name = _dt.Rows[0]["CM_USER_NAME"].ToString();
                  _terminal_name = _dt.Rows[0]["TE_NAME"].ToString();
                  _holder_name = _dt.Rows[0]["AC_HOLDER_NAME"].ToString();
                  _card_number = _dt.Rows[0]["CARD_NUMBER"].ToString();
              }
          }
    }

      // The winning combination and the bet numbers are turned into text with FormatNumbers, for
      // example [3, 17] becomes "03 17 ".
      _winning = FormatNumbers(OutputParams.CashDeskDrawResult.m_winning_combination);
      _number_bet = FormatNumbers(OutputParams.CashDeskDrawResult.m_bet_numbers);
      _participation = (Currency)OutputParams.CashDeskDrawResult.m_participation_amount;
      _awarded = OutputParams.CashDeskDrawResult.m_re_awarded;

      // When the buffet applies, its total bet and total win replace the draw's participation and
      // re-awarded amounts.
      if (Buffet.Apply)
      {
        _participation = (Currency)Buffet.TotalBet;
        _awarded = (Currency)Buffet.TotalWin;
      }


      // The voucher receives OutputParams.VoucherList as well as the values computed above. The
      // method returns nothing and reports its result only through that list.
      VoucherTerminalDraw _voucher_terminal_draw = new VoucherTerminalDraw(OutputParams.VoucherList, VoucherAccountInfo, OperationId,
                                                                           _user_name, _terminal_name, _holder_name, _number_bet,
                                                                           _winning, _participation, _awarded,
                                                                           Mode, OutputParams, _card_number, InputParams.AccountId, IsWinner,LoserVoucher, SQLtransaction);

      // The voucher is listed before it is saved, so it stays in the list even if Save throws.
      OutputParams.VoucherList.Add(_voucher_terminal_draw);

      if (Mode == PrintMode.Print)
      {
        _voucher_terminal_draw.Save(OperationId, SQLtransaction);
      }

    } // GetVoucherTerminal


    public static void GetVoucherTerminalDraw(String[] VoucherAccountInfo,
                                              Int64 OperationId,
                                              RechargeInputParameters InputParams,
                                              RechargeOutputParameters OutputParams,
                                              PrintMode Mode,
                                              Boolean IsWinner,
                                              Boolean LoserVoucher,
                                              SqlTransaction SQLtransaction,
                                              Boolean CheckPsStatus = true)
    {
      // A buffet with Apply false makes the main overload use the draw result's participation and
      // award amounts unchanged.
      TerminalDraw.Buffet _buffet = new TerminalDraw.Buffet();
      _buffet.Apply = false;
      _buffet.DrawType = 0;
      GetVoucherTerminalDraw(VoucherAccountInfo, OperationId, InputParams,
                                              OutputParams,
                                              Mode,
                                              IsWinner,
                                              LoserVoucher,
                                              _buffet, SQLtransaction, CheckPsStatus);
    } // GetVoucherTerminal


    /// <summary>
    /// Formats the numbers.
    /// </summary>
    /// <param name="List">The list.</param>
    /// <returns></returns>
    public static String FormatNumbers(List<Int32> List)
    {
      String _result;

      _result = "";
      foreach (Int32 _item in List)
      {
        // Each number is written with at least two digits, followed by a space. For example, 5
        // gives "05 " and 42 gives "42 ".
        _result += _item.ToString("00") + " ";
      }

      _result = _result.TrimEnd(new Char[] { ('-') });

      return _result;

    } // FormatNumbers

    /// <summary>
    /// Gets the voucher credit line payback.
    /// </summary>
    /// <param name="VoucherList">The voucher list.</param>
    /// <param name="VoucherAccountInfo">The voucher account information.</param>
    /// <param name="CreditGiven">The credit given.</param>
    /// <param name="CreditLineDetails">The credit line details.</param>
    /// <param name="SplitInformation">The split information.</param>
    /// <param name="OperationId">The operation identifier.</param>
    /// <param name="Mode">The mode.</param>
    /// <param name="SQLTransaction">The SQL transaction.</param>
    /// <returns></returns>
    public static void GetVoucherCreditLinePayback(ArrayList VoucherList, String[] VoucherAccountInfo,
                                                   Currency CreditGiven, CreditLine CreditLineDetails,
                                                   TYPE_SPLITS SplitInformation, Int64 OperationId,
                                                   PrintMode Mode, SqlTransaction SQLTransaction)
    {
      VoucherPaybackMarker _voucher_payback_marker;

      // Same steps as the get-marker voucher, using VoucherPaybackMarker: the voucher is added to
      // the list first, then saved only in Print mode.
      _voucher_payback_marker = new VoucherPaybackMarker(VoucherAccountInfo, CreditGiven, CreditLineDetails, SplitInformation, OperationId, Mode, SQLTransaction);

      VoucherList.Add(_voucher_payback_marker);

      if (Mode == PrintMode.Print)
      {
        _voucher_payback_marker.Save(OperationId, SQLTransaction);
      }

    } // GetVoucherCreditLinePayback


    //------------------------------------------------------------------------------
    // PURPOSE : Gets if a client is from a tax haven.

    private static Boolean GetTaxHaven(Int32 languageId, Int64 accountId)
    {
        Boolean _taxHaven = false;
        StringBuilder _sb = new StringBuilder();
        // The CTE gathers the account's holder country along with any country held in customer
        // record details of a fixed curd_type. The query then reads the tax-haven flag of the
        // single distinct non-null country, in the given language.
        _sb.AppendLine(" WITH account_country_cte AS (                                    ");
        _sb.AppendLine("   SELECT  ac_holder_country                                      ");
        _sb.AppendLine("     FROM  accounts                                               ");
        _sb.AppendLine("    WHERE  ac_account_id = @pAccountId                            ");
        _sb.AppendLine("  UNION ALL                                                       ");
        _sb.AppendLine("   SELECT curd_data as ac_holder_country                          ");
        _sb.AppendLine("     FROM customer_record_details                                 ");
        _sb.AppendLine("     JOIN customer_records on (cur_record_id = curd_record_id)    ");
        _sb.AppendLine("    WHERE cur_customer_id = @pAccountId and curd_type = 7         ");
        _sb.AppendLine(" )                                                                ");
        _sb.AppendLine("  SELECT distinct co_tax_haven                                    ");
        _sb.AppendLine("    FROM  countries                                               ");
        _sb.AppendLine("   WHERE  co_country_id = (select distinct ac_holder_country      ");
        _sb.AppendLine("                             from account_country_cte             ");
        _sb.AppendLine("                            where ac_holder_country is not null ) ");
        _sb.AppendLine("     AND  co_language_id = @pLanguageId                           ");

        // The query runs in a new DB_TRX, separate from the caller's transaction.
        using (DB_TRX _db_trx = new DB_TRX())
        {
            using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            {
                _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = accountId;
                _sql_cmd.Parameters.Add("@pLanguageId", SqlDbType.Int).Value = languageId;

                try
                {
                    // If no row comes back, or the query or the cast throws, the catch returns
                    // false, so a lookup failure counts as not being a tax haven.
                    _taxHaven = (Boolean)_sql_cmd.ExecuteScalar();
                }
                catch
                {
                    _taxHaven = false;
                }
            }
        }

        return _taxHaven;
    }


  }
}
