using System;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  // Misc: the shared helpers of the common library (general params, site modes, opening dates, logging).
  // The members that WELVOLIA.Common.Misc holds hand on to it.
  public static partial class Misc
  {
    // The kind of promotion asked for when promotions are assigned to an account.
    public enum PromotionKind
    {
      Any = 0,
      Recharge = 1,
      ExcludeRecharge = 2,
      AutoPromotionCashierIn = 3,
      AutoPromotionCashierOut = 4,
      AutoPromotionMobiBankIn = 5,
      AutoPromotionPromoBoxIn = 6,
      AutoPromotionWinUpIn = 7
    } // PromotionKind

    // The kind of terminal a recharge comes from.
    public enum RechargeTerminalType
    {
      Unknown = 0,
      Cashier = 1,
      MobileBank = 2,
      Promobox = 3,
      WinUp = 4,
      ELP = 5,
      WSP = 6
    } // RechargeTerminalType

    // Where the tax custody is charged (general param Cashier.TaxCustody.Mode, numbered as TaxCustody.TaxCustodyMode).
    public enum TaxCustodyMode
    {
      None = 0,
      TaxOnSplit1 = 1,
      TaxOnDeposit = 2
    } // TaxCustodyMode

    // How a bank card operation is undone (general param Cashier.PaymentMethod.BankCard.UndoMode).
    public enum BankCardUndoMode
    {
      FROM_TOTAL_AMOUNT = 0,
      FROM_AMOUNT_CONCEPT = 1
    } // BankCardUndoMode

    //------------------------------------------------------------------------------
    // PURPOSE : Reads one general param as text ("" when it is not set).
    //
    public static String ReadGeneralParams(String Group, String Subject)
    {
      return WELVOLIA.Common.Misc.ReadGeneralParams(Group, Subject);
    } // ReadGeneralParams

    //------------------------------------------------------------------------------
    // PURPOSE : Reads one general param as text inside the caller's transaction.
    //
    public static String ReadGeneralParams(String Group, String Subject, SqlTransaction Trx)
    {
      Object _obj;

      using (SqlCommand _cmd = new SqlCommand("SELECT GP_KEY_VALUE FROM GENERAL_PARAMS WHERE GP_GROUP_KEY = @pGroup AND GP_SUBJECT_KEY = @pSubject", Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pGroup", System.Data.SqlDbType.NVarChar).Value = Group;
        _cmd.Parameters.Add("@pSubject", System.Data.SqlDbType.NVarChar).Value = Subject;
        _obj = _cmd.ExecuteScalar();
      }

      return (_obj == null || _obj == DBNull.Value) ? String.Empty : _obj.ToString();
    } // ReadGeneralParams

    //------------------------------------------------------------------------------
    // PURPOSE : Writes a line to the log: errors and warnings always, messages only when the
    //           extended log (general param Log.ExtendedLog.Enabled) is on.
    //
    public static void WriteLog(String Text, Log.Type LogType)
    {
      Log.WriteLog(Text, LogType, GeneralParam.GetBoolean("Log", "ExtendedLog.Enabled", false));
    } // WriteLog

    //------------------------------------------------------------------------------
    // PURPOSE : The opening (start of the working day) that contains a date.
    //
    public static DateTime Opening(DateTime Date)
    {
      return Misc_Database.Opening(Date);
    } // Opening

    //------------------------------------------------------------------------------
    // PURPOSE : Today's opening, by the database clock.
    //
    public static DateTime TodayOpening()
    {
      return Misc_Database.TodayOpening();
    } // TodayOpening

    //------------------------------------------------------------------------------
    // PURPOSE : Monday 00:00 of the current week, by the database clock.
    //
    public static DateTime GetFirstDayCurrentWeek()
    {
      DateTime _today;
      Int32 _days_from_monday;

      _today = WGDB.Now.Date;
      _days_from_monday = ((Int32)_today.DayOfWeek + 6) % 7;

      return _today.AddDays(-_days_from_monday);
    } // GetFirstDayCurrentWeek

    public static SYSTEM_MODE SystemMode()
    {
      return WELVOLIA.Common.Misc.SystemMode();
    } // SystemMode

    public static Boolean IsGamingHallMode()
    {
      return WELVOLIA.Common.Misc.IsGamingHallMode();
    } // IsGamingHallMode

    public static Boolean IsGamingHallModeEnabled()
    {
      return WELVOLIA.Common.Misc.IsGamingHallModeEnabled();
    } // IsGamingHallModeEnabled

    public static Boolean IsInVenueMode()
    {
      return WELVOLIA.Common.Misc.IsInVenueMode();
    } // IsInVenueMode

    public static Boolean IsWassMode()
    {
      return SystemMode() == SYSTEM_MODE.WASS;
    } // IsWassMode

    public static Boolean IsCashlessMode()
    {
      return SystemMode() == SYSTEM_MODE.CASHLESS;
    } // IsCashlessMode

    public static Boolean IsMico2Mode()
    {
      return SystemMode() == SYSTEM_MODE.MICO2;
    } // IsMico2Mode

    public static Boolean IsCenter()
    {
      return Misc_Database.IsCenter();
    } // IsCenter

    //------------------------------------------------------------------------------
    // PURPOSE : The site is the center of a multisite (general param MultiSite.IsCenter).
    //
    public static Boolean IsMultisiteCenter()
    {
      return Misc_Database.IsCenter();
    } // IsMultisiteCenter

    public static Boolean IsVenueEnabled()
    {
      return Misc_Database.IsVenueEnabled();
    } // IsVenueEnabled

    public static Boolean IsReceptionEnabled()
    {
      return Misc_Database.IsReceptionEnabled();
    } // IsReceptionEnabled

    public static Boolean IsCreditLineEnabled()
    {
      return Misc_Database.IsCreditLineEnabled();
    } // IsCreditLineEnabled

    public static Int32 SiteIdentifier()
    {
      return GeneralParam.GetInt32("Site", "Identifier", 0);
    } // SiteIdentifier

    public static String GamingTerminalTypeListToString(Boolean ShowGames)
    {
      return Misc_Database.GamingTerminalTypeListToString(ShowGames);
    } // GamingTerminalTypeListToString

    //------------------------------------------------------------------------------
    // PURPOSE : The GUI user types of the system users, as a list for a SQL "IN (...)".
    //
    public static String SystemUsersListListToString()
    {
      GU_USER_TYPE[] _system_users;
      String[] _values;

      _system_users = new GU_USER_TYPE[] { GU_USER_TYPE.SYS_ACCEPTOR, GU_USER_TYPE.SYS_PROMOBOX, GU_USER_TYPE.SYS_SYSTEM,
                                           GU_USER_TYPE.SYS_TITO, GU_USER_TYPE.SYS_GAMING_TABLE, GU_USER_TYPE.SYS_REDEMPTION,
                                           GU_USER_TYPE.SYS_TITA, GU_USER_TYPE.SYS_COUNTR, GU_USER_TYPE.SYS_GAMING_HALL };
      _values = new String[_system_users.Length];
      for (Int32 _idx = 0; _idx < _system_users.Length; _idx++)
      {
        _values[_idx] = ((Int32)_system_users[_idx]).ToString();
      }

      return String.Join(", ", _values);
    } // SystemUsersListListToString

    //------------------------------------------------------------------------------
    // PURPOSE : The GUI user type that records the promobox operations: the note acceptor's user
    //           when the note acceptor is enabled, else the promobox's own.
    //
    public static GU_USER_TYPE GetUserTypePromobox()
    {
      return IsNoteAcceptorEnabled() ? GU_USER_TYPE.SYS_ACCEPTOR : GU_USER_TYPE.SYS_PROMOBOX;
    } // GetUserTypePromobox
  } // Misc
}
