/*
 * Gives code in WELVOLIA.Common short static calls to helpers kept in WELVOLIA.CommonA.Misc:
 * general params, logging, the opening time of a date, site and feature switches, voucher and cage
 * modes, tax percentages, pending terminal-draw recharges and FTP locations. Most methods pass
 * their arguments straight through and return the result unchanged, so defaults, errors and
 * database access are those of the target. A few work locally: IsEnabledSeriePS reads a general
 * param itself, and StraightLineEquation and RuleOfThree are plain decimal arithmetic that guards
 * against a zero divisor. The class holds no state, so calls can come in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Constants.Legacy.Cages;
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common
{
  // Misc: the helpers that code under WELVOLIA.Common reaches as "Misc."; they hand on to
  // WELVOLIA.CommonA.Misc, which holds them.
  public static partial class Misc
  {
    /// <summary>
    /// Trx is handed on, so the read runs inside the caller's transaction and its connection.
    /// </summary>
    public static String ReadGeneralParams(String Group, String Subject, SqlTransaction Trx)
    {
      return WELVOLIA.CommonA.Misc.ReadGeneralParams(Group, Subject, Trx);
    } // ReadGeneralParams

    public static void WriteLog(String Text, Log.Type LogType)
    {
      WELVOLIA.CommonA.Misc.WriteLog(Text, LogType);
    } // WriteLog

    public static DateTime Opening(DateTime Date)
    {
      return WELVOLIA.CommonA.Misc.Opening(Date);
    } // Opening

    public static DateTime TodayOpening()
    {
      return WELVOLIA.CommonA.Misc.TodayOpening();
    } // TodayOpening

    public static Boolean IsMultisiteCenter()
    {
      return WELVOLIA.CommonA.Misc.IsMultisiteCenter();
    } // IsMultisiteCenter

    public static Int32 SiteIdentifier()
    {
      return WELVOLIA.CommonA.Misc.SiteIdentifier();
    } // SiteIdentifier

    public static Boolean IsPromoGamesEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsPromoGamesEnabled();
    } // IsPromoGamesEnabled

    public static Boolean IsTerminalDrawEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsTerminalDrawEnabled();
    } // IsTerminalDrawEnabled

    public static Boolean IsMexicoRouteEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled();
    } // IsMexicoRouteEnabled

    public static Boolean IsBankCardCloseCashEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsBankCardCloseCashEnabled();
    } // IsBankCardCloseCashEnabled

    public static ENUM_RECEPTION_MODE GetReceptionMode()
    {
      return WELVOLIA.CommonA.Misc.GetReceptionMode();
    } // GetReceptionMode

    public static Boolean IsBarredListWithoutReception()
    {
      return WELVOLIA.CommonA.Misc.IsBarredListWithoutReception();
    } // IsBarredListWithoutReception

    public static Int32 GetVoucherMode()
    {
      return WELVOLIA.CommonA.Misc.GetVoucherMode();
    } // GetVoucherMode

    public static Boolean IsVoucherModeTV()
    {
      return WELVOLIA.CommonA.Misc.IsVoucherModeTV();
    } // IsVoucherModeTV

    public static Boolean IsVoucherModeMelnolorNewSeries()
    {
      return WELVOLIA.CommonA.Misc.IsVoucherModeMelnolorNewSeries();
    } // IsVoucherModeMelnolorNewSeries

    // The PS voucher series is in use when it has a label (general param Cashier.Voucher.Mode.02 Series.PS).
    public static Boolean IsEnabledSeriePS()
    {
      // An unset param falls back to the String.Empty default, which the emptiness test treats
      // like a missing label, so the series then counts as off.
      return !String.IsNullOrEmpty(GeneralParam.GetString("Cashier.Voucher.Mode.02", "Series.PS", String.Empty));
    } // IsEnabledSeriePS

    public static ShowDenominationsMode CageDenominationsShowMode()
    {
      return WELVOLIA.CommonA.Misc.CageDenominationsShowMode();
    } // CageDenominationsShowMode

    public static Decimal TaxCustodyPct()
    {
      return WELVOLIA.CommonA.Misc.TaxCustodyPct();
    } // TaxCustodyPct

    public static Decimal GamingTablesTaxCustodyPct()
    {
      return WELVOLIA.CommonA.Misc.GamingTablesTaxCustodyPct();
    } // GamingTablesTaxCustodyPct

    public static Boolean IsTITOCanceledCreditsGrossAmountEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsTITOCanceledCreditsGrossAmountEnabled();
    } // IsTITOCanceledCreditsGrossAmountEnabled

    public static Boolean IsNoteAcceptorEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsNoteAcceptorEnabled();
    } // IsNoteAcceptorEnabled

    public static GU_USER_TYPE GetUserTypePromobox()
    {
      return WELVOLIA.CommonA.Misc.GetUserTypePromobox();
    } // GetUserTypePromobox

    public static Boolean IsExternalLoyaltyProgramEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsExternalLoyaltyProgramEnabled();
    } // IsExternalLoyaltyProgramEnabled

    public static Boolean IsDocumentExtendedSupportEnabled()
    {
      return WELVOLIA.CommonA.Misc.IsDocumentExtendedSupportEnabled();
    } // IsDocumentExtendedSupportEnabled

    public static Boolean IsCardPlayerToCompanyB()
    {
      return WELVOLIA.CommonA.Misc.IsCardPlayerToCompanyB();
    } // IsCardPlayerToCompanyB

    public static String GetCardPlayerConceptName()
    {
      return WELVOLIA.CommonA.Misc.GetCardPlayerConceptName();
    } // GetCardPlayerConceptName

    public static Boolean Common_CheckPendingTerminalDrawsRecharges(Int64 AccountId)
    {
      return WELVOLIA.CommonA.Misc.Common_CheckPendingTerminalDrawsRecharges(AccountId);
    } // Common_CheckPendingTerminalDrawsRecharges

    /// <summary>
    /// Same check as the overload above, but Trx is passed on so the query runs inside the caller's
    /// transaction.
    /// </summary>
    public static Boolean Common_CheckPendingTerminalDrawsRecharges(Int64 AccountId, SqlTransaction Trx)
    {
      return WELVOLIA.CommonA.Misc.Common_CheckPendingTerminalDrawsRecharges(AccountId, Trx);
    } // Common_CheckPendingTerminalDrawsRecharges

    public static Currency Common_GetPendingAmountTerminalDrawsRecharges(Int64 AccountId)
    {
      return WELVOLIA.CommonA.Misc.Common_GetPendingAmountTerminalDrawsRecharges(AccountId);
    } // Common_GetPendingAmountTerminalDrawsRecharges

    /// <summary>
    /// Same as the overload above, but Trx is passed on so the amount is read inside the caller's
    /// transaction.
    /// </summary>
    public static Currency Common_GetPendingAmountTerminalDrawsRecharges(Int64 AccountId, SqlTransaction Trx)
    {
      return WELVOLIA.CommonA.Misc.Common_GetPendingAmountTerminalDrawsRecharges(AccountId, Trx);
    } // Common_GetPendingAmountTerminalDrawsRecharges

    public static List<String> NewGetFtpLocations(Int32 SiteId, Int32 TerminalType, Int32 RepositoryGroup, SqlTransaction Trx)
    {
      return WELVOLIA.CommonA.Misc.NewGetFtpLocations(SiteId, TerminalType, RepositoryGroup, Trx);
    } // NewGetFtpLocations

    // Milliseconds since a tick count taken with Environment.TickCount (wrap-around safe).
    public static Int64 GetElapsedTicks(Int32 FirstTick)
    {
      return Bralavia.Utilities.Tools.GetElapsedTicks(FirstTick);
    } // GetElapsedTicks

    //------------------------------------------------------------------------------
    // PURPOSE : The value at X of the straight line through (X1, Y1) and (X2, Y2); Y1 when X1 = X2.
    //
    public static Decimal StraightLineEquation(Decimal X1, Decimal X2, Decimal Y1, Decimal Y2, Decimal X)
    {
      // Equal X values give a vertical line and a zero divisor below, so Y1 is returned instead of
      // dividing by zero.
      if (X2 == X1)
      {
        return Y1;
      }

      // Example: X1 = 0, X2 = 10, Y1 = 100, Y2 = 200, X = 5 gives 100 + 100 * 5 / 10 = 150; an X
      // outside X1..X2 is extrapolated along the same line and is not clamped.
      return Y1 + (Y2 - Y1) * (X - X1) / (X2 - X1);
    } // StraightLineEquation

    //------------------------------------------------------------------------------
    // PURPOSE : Rule of three: if A is worth C, B is worth B * C / A (0 when A is 0).
    //
    public static Decimal RuleOfThree(Decimal A, Decimal B, Decimal C)
    {
      // A zero base would divide by zero, so 0 is returned whatever B and C are.
      if (A == 0)
      {
        return 0;
      }

      // Multiplying before dividing keeps the decimal precision; example: A = 4, B = 6, C = 10
      // gives 6 * 10 / 4 = 15.
      return B * C / A;
    } // RuleOfThree
  } // Misc
}
