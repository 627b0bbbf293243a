/*
 * Builds the vouchers for a cash desk draw result: a winner voucher, and a complementary voucher
 * for a losing result that still awarded RE or NR credit. Each switch is read from the general
 * param group "CashDesk.Draw" plus the postfix of the draw's cash desk id. In print mode each
 * voucher is saved under the operation in the caller's transaction before it is added to the list;
 * in any other mode it is only returned. An empty list comes back when the draw is disabled or no
 * result is given.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using Bralavia.Constants.Legacy;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;

// CashDeskDrawBusinessLogic (part): the winner and complementary (loser) vouchers of a cash desk
// draw, which the cashier's VoucherBuilder adds after a recharge's summary vouchers.
namespace WELVOLIA.Common
{
  public partial class CashDeskDrawBusinessLogic
  {
    public static Boolean IsEnabledCashDeskDrawsVouchers(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "VoucherOnCashDeskDraws.Winner", false);
    } // IsEnabledCashDeskDrawsVouchers

    public static Boolean IsEnabledCashDeskDrawsComplementaryVouchers(Int16 CashDeskId = 0)
    {
      return GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(CashDeskId), "VoucherOnCashDeskDraws.Loser", false);
    } // IsEnabledCashDeskDrawsComplementaryVouchers

    public static List<VoucherDrawCashDesk> GenerateVoucherDrawCashDesk(String[] VoucherAccountInfo, Result CashDeskDrawResult,
                                                                        Int64 OperationId, OperationCode OperationCode,
                                                                        PrintMode Mode,
                                                                        SqlTransaction SQLTransaction, TYPE_SPLITS SplitInformation, ENUM_DRAW_CONFIGURATION CasDeskId)
    {
      List<VoucherDrawCashDesk> _vouchers;
      VoucherDrawCashDesk _voucher;

      _vouchers = new List<VoucherDrawCashDesk>();
      _voucher = null;

      // The draw enum is converted to Int16 so every setting of this call is read from the same
      // parameter group.
      if (!IsEnabledCashDeskDraws(Convert.ToInt16(CasDeskId)))
      {
        return _vouchers;
      }

      if (CashDeskDrawResult == null)
      {
        return _vouchers;
      }

      if (IsEnabledCashDeskDrawsVouchers(Convert.ToInt16(CasDeskId)))
      {
        // A winner voucher needs both the bet numbers and the winning combination; if either is
        // null, no winner voucher is made.
        if (CashDeskDrawResult.m_bet_numbers != null && CashDeskDrawResult.m_winning_combination != null)
        {
          _voucher = new VoucherDrawCashDesk(VoucherAccountInfo, CashDeskDrawResult, OperationId,
              false, OperationCode, Mode, CasDeskId, SQLTransaction);

          // The currency symbol is blanked only when the param is on and the current culture
          // actually has a symbol.
          if (GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(Convert.ToInt16(CasDeskId)),
            "Voucher.HideCurrencySymbol", false)
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
          {

            _voucher.ReplaceCurrencySimbol("");
          }

          if (Mode == PrintMode.Print)
          {
            _voucher.Save(OperationId, SQLTransaction);
          }
          _vouchers.Add(_voucher);
        }
      }

      // A redeemable (RE) loser prize in a cash-prize draw gets no complementary voucher.
      if ((CashDeskDrawResult.m_prize_category.m_prize_type == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.RE && !CashDeskDrawResult.m_is_winner)
           && CashDeskDrawBusinessLogic.IsCashPrizeCashDeskDraw(CasDeskId))
      {
        // The winner voucher, if one was built above, is still returned; only the complementary
        // one is skipped.
        return _vouchers;
      }

      // If lucky losers are available lets add a new voucher
      if (!CashDeskDrawResult.m_is_winner
           && (CashDeskDrawResult.m_re_awarded + CashDeskDrawResult.m_nr_awarded) > 0
           && IsEnabledCashDeskDrawsComplementaryVouchers(Convert.ToInt16(CasDeskId)))
      {
        // The true argument marks this as the complementary voucher; the winner voucher passes
        // false.
        _voucher = new VoucherDrawCashDesk(VoucherAccountInfo, CashDeskDrawResult, OperationId,
          true, OperationCode, Mode, CasDeskId, SQLTransaction);

        if (GeneralParam.GetBoolean("CashDesk.Draw" + GetCashDeskPostfij(Convert.ToInt16(CasDeskId)),
          "Voucher.HideCurrencySymbol", false)
            && !String.IsNullOrEmpty(NumberFormatInfo.CurrentInfo.CurrencySymbol))
        {

          _voucher.ReplaceCurrencySimbol("");
        }

        // Outside print mode nothing is saved, and the voucher is only returned to the caller.
        if (Mode == PrintMode.Print)
        {
          _voucher.Save(OperationId, SQLTransaction);
        }
        _vouchers.Add(_voucher);
      }

      return _vouchers;
    } // GenerateVoucherDrawCashDesk
  } // CashDeskDrawBusinessLogic
}
