/*
 * Turns each voucher information object into a call to the matching static method of
 * WELVOLIA.Common.VoucherBuilder, passing the caller's SqlTransaction through unchanged. Results
 * come back through the return value, an out or ref parameter, or, for the terminal draw, the
 * VoucherList placed in the output parameters. The private converters rebuild the cashier's draw
 * result and split settings field by field. On null input they return a fresh instance, with empty
 * lists for the draw result, so the library call gets an object in place of null. The methods
 * shown keep no state of their own between calls.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using Bralavia.Vouchers.Application.Structs;
using Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.VoucherBusinessLogics
{
  // Builds vouchers from the voucher information the factories fill, through the cashier's
  // WELVOLIA.Common.VoucherBuilder.
  public static partial class VoucherBuilder
  {
    // Cash out receipt of a play session; VoucherId is the saved voucher's id (-1 in preview or on failure).
    public static Boolean GetVoucherCashOutReceipt(ArrayList VoucherList,
                                                   VoucherCashOutReceiptDto VoucherInformation,
                                                   SqlTransaction SQLTransaction,
                                                   ref Int64 VoucherId)
    {
      // Receives the library's out value, which is then copied into the caller's ref VoucherId.
      Int64 _voucher_id;
      Boolean _result;

      // VoucherInformation must not be null. Only its CashOutReceipt, OperationId and Mode reach
      // the library.
      _result = WELVOLIA.Common.VoucherBuilder.GetVoucherCashOutReceipt(VoucherList, VoucherInformation.CashOutReceipt, VoucherInformation.OperationId,
                                                                         VoucherInformation.Mode, SQLTransaction, out _voucher_id);
      // Assigned whatever _result is, so callers must check the returned Boolean before trusting
      // VoucherId.
      VoucherId = _voucher_id;

      return _result;
    } // GetVoucherCashOutReceipt

    // Vouchers of the promotions lost by a redeem or a cancellation.
    public static Boolean PromoLost(VoucherBuilderPromoLostDto VoucherInformation, SqlTransaction SQLTransaction, out ArrayList VoucherList)
    {
      // Only the split settings are converted here, through ToTypeSplits. The library fills
      // VoucherList directly, and the returned Boolean is passed back untouched.
      return WELVOLIA.Common.VoucherBuilder.PromoLost(VoucherInformation.VoucherAccountInfo,
                                                      VoucherInformation.AccountId,
                                                      ToTypeSplits(VoucherInformation.TypeSplits),
                                                      VoucherInformation.SingleTicket,
                                                      VoucherInformation.Promotions,
                                                      VoucherInformation.IsReward,
                                                      VoucherInformation.OperationId,
                                                      VoucherInformation.Mode,
                                                      VoucherInformation.OperationCode,
                                                      VoucherInformation.PromotionalTitoTicket,
                                                      SQLTransaction,
                                                      out VoucherList);
    } // PromoLost

    // Terminal draw voucher (winner or loser) of a recharge: the cashier's recharge input and output are rebuilt from the
    // voucher copies the factory mapped; the voucher goes to the same VoucherList the caller holds.
    public static void GetVoucherTerminalDraw(VoucherBuilderGetVoucherTerminalDrawDto VoucherInformation, SqlTransaction SQLTransaction)
    {
      WELVOLIA.Common.RechargeInputParameters _input_params;
      WELVOLIA.Common.RechargeOutputParameters _output_params;
      WELVOLIA.Common.TerminalDraw.Buffet _buffet;

      // Without InputParams, the account id stays whatever a new RechargeInputParameters holds.
      _input_params = new WELVOLIA.Common.RechargeInputParameters();
      _output_params = new WELVOLIA.Common.RechargeOutputParameters(VoucherInformation.OperationId);

      // AccountId is the only input field the library receives from the DTO here.
      if (VoucherInformation.InputParams != null)
      {
        _input_params.AccountId = VoucherInformation.InputParams.AccountId;
      }

      if (VoucherInformation.OutputParams != null)
      {
        // The DTO's list reference is assigned, not copied. When it is null, _output_params keeps
        // whatever list its constructor set, and that list is never handed back to the caller.
        if (VoucherInformation.OutputParams.VoucherList != null)
        {
          _output_params.VoucherList = VoucherInformation.OutputParams.VoucherList;
        }
        // Both branches go through ToResult, so CashDeskDrawResult is never null. Without a draw
        // result it carries empty number lists and default values.
        _output_params.CashDeskDrawResult = ToResult(VoucherInformation.OutputParams.CashDeskDrawResult);
      }
      else
      {
        _output_params.CashDeskDrawResult = ToResult(null);
      }

      _buffet = VoucherInformation.Buffet;
      if (_buffet == null)
      {
        _buffet = new WELVOLIA.Common.TerminalDraw.Buffet();
        _buffet.Apply = false;
        _buffet.DrawType = WELVOLIA.Common.TerminalDraw.DrawType.Undefined;
      }

      // Nothing is returned or checked here. The outcome reaches the caller only through the
      // VoucherList shared above.
      WELVOLIA.Common.VoucherBuilder.GetVoucherTerminalDraw(VoucherInformation.AccountInfo,
                                                            VoucherInformation.OperationId,
                                                            _input_params,
                                                            _output_params,
                                                            VoucherInformation.Mode,
                                                            VoucherInformation.IsWinner,
                                                            VoucherInformation.LoserVoucher,
                                                            _buffet,
                                                            SQLTransaction,
                                                            VoucherInformation.CheckPsStatus);
    } // GetVoucherTerminalDraw

    // The cashier's draw result from the voucher library's copy (what ResultMapper copies).
    private static WELVOLIA.Common.Result ToResult(CashdeskDrawResult DrawResult)
    {
      WELVOLIA.Common.Result _result;

      // The lists are created before the null check, so even a null DrawResult yields empty lists.
      _result = new WELVOLIA.Common.Result();
      _result.m_winning_combination = new System.Collections.Generic.List<Int32>();
      _result.m_bet_numbers = new System.Collections.Generic.List<Int32>();
      if (DrawResult == null)
      {
        return _result;
      }

      _result.m_date_draw = DrawResult.DateDraw;
      _result.m_draw_id = DrawResult.DrawId;
      _result.m_is_winner = DrawResult.IsWinner;
      // Lists are taken by reference, so the result shares them with the DTO. For example,
      // WinningCombination null and BetNumbers [3, 7] give an empty winning combination and that
      // same [3, 7] list as bet numbers.
      if (DrawResult.WinningCombination != null)
      {
        _result.m_winning_combination = DrawResult.WinningCombination;
      }
      if (DrawResult.BetNumbers != null)
      {
        _result.m_bet_numbers = DrawResult.BetNumbers;
      }
      // Amounts and tax values are copied as they are, with no recomputation or rounding.
      _result.m_participation_amount = DrawResult.ParticipationAmount;
      _result.m_re_awarded = DrawResult.ReAwarded;
      _result.m_re_gross = DrawResult.ReGross;
      _result.m_nr_awarded = DrawResult.NrAwarded;
      _result.m_unr_tax1 = DrawResult.UnrTax1;
      _result.m_unr_tax2 = DrawResult.UnrTax2;
      _result.m_unr_tax3 = DrawResult.UnrTax3;
      _result.m_ure_tax1 = DrawResult.UreTax1;
      _result.m_ure_tax2 = DrawResult.UreTax2;
      _result.m_ure_tax3 = DrawResult.UreTax3;
      _result.IsCashPrize = DrawResult.IsCashPrize;

      return _result;
    } // ToResult

    // The cashier's split settings from the voucher library's split shape (what TypeSplitsMapper copies).
    private static TYPE_SPLITS ToTypeSplits(CommonDefinitions.TypeSplits Splits)
    {
      TYPE_SPLITS _splits;

      // A null Splits returns this new TYPE_SPLITS with every field at its initial value.
      _splits = new TYPE_SPLITS();
      if (Splits == null)
      {
        return _splits;
      }

      _splits.enabled_b = Splits.EnabledB;
      _splits.prize_coupon = Splits.PrizeCoupon;
      _splits.prize_coupon_text = Splits.PrizeCouponText;
      _splits.hide_promo = Splits.HidePromo;
      _splits.text_promo = Splits.TextPromo;
      _splits.promo_and_coupon = Splits.PromoAndCoupon;
      _splits.text_promo_and_coupon = Splits.TextPromoAndCoupon;
      // Each of the three elements goes through ToTypeSplitElement, so a null element becomes an
      // empty element rather than null.
      _splits.company_a = ToTypeSplitElement(Splits.CompanyA);
      _splits.company_b = ToTypeSplitElement(Splits.CompanyB);
      _splits.split_concept = ToTypeSplitElement(Splits.SplitConcept);

      return _splits;
    } // ToTypeSplits

    /// <summary>
    /// Builds the cashier's split element by copying 13 fields from the voucher library's element.
    /// A null Element returns a new TYPE_SPLIT_ELEMENT with every field at its initial value.
    /// </summary>
    private static TYPE_SPLIT_ELEMENT ToTypeSplitElement(CommonDefinitions.TypeSplitElement Element)
    {
      TYPE_SPLIT_ELEMENT _element;

      _element = new TYPE_SPLIT_ELEMENT();
      if (Element == null)
      {
        return _element;
      }

      _element.name = Element.Name;
      _element.tax_name = Element.TaxName;
      _element.tax_pct = Element.TaxPct;
      _element.header = Element.Header;
      _element.footer = Element.Footer;
      _element.footer_cashin = Element.FooterCashIn;
      _element.footer_dev = Element.FooterDev;
      _element.footer_cancel = Element.FooterCancel;
      _element.hide_total = Element.HideTotal;
      _element.hide_currency_symbol = Element.HideCurrencySymbol;
      _element.total_in_letters = Element.TotalInLetters;
      _element.cash_in_voucher_title = Element.CashInVoucherTitle;
      _element.cash_out_voucher_title = Element.CashOutVoucherTitle;

      return _element;
    } // ToTypeSplitElement
  } // VoucherBuilder
}
