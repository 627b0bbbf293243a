// The cashier session this process works in (session, user, terminal, currency), set when the session is opened
// or taken and read by every cashier operation.
using System;
using System.Data.SqlClient;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  public static class CommonCashierInformation
  {
    private static readonly Object m_lock = new Object();

    private static Int64 m_session_id;
    private static Int32 m_user_id;
    private static String m_user_name = String.Empty;
    private static GU_USER_TYPE m_user_type = GU_USER_TYPE.USER;
    private static Int32 m_authorized_by_user_id;
    private static String m_authorized_by_user_name = String.Empty;
    private static Int32 m_terminal_id;
    private static String m_terminal_name = String.Empty;
    private static DateTime m_gaming_day;
    private static Int32 m_venue_id;
    private static Int64 m_user_session_id;
    private static Int64 m_mobile_bank_id;
    private static String m_mobile_bank_user_name = String.Empty;
    private static String m_current_iso_code;
    private static Boolean m_is_session_from_api;

    #region Properties

    public static Int64 SessionId { get { lock (m_lock) { return m_session_id; } } }
    public static Int32 UserId { get { lock (m_lock) { return m_user_id; } } }
    public static String UserName { get { lock (m_lock) { return m_user_name; } } }
    public static Int32 AuthorizedByUserId { get { lock (m_lock) { return m_authorized_by_user_id; } } }
    public static String AuthorizedByUserName { get { lock (m_lock) { return m_authorized_by_user_name; } } }
    public static Int32 TerminalId { get { lock (m_lock) { return m_terminal_id; } } }
    public static String TerminalName { get { lock (m_lock) { return m_terminal_name; } } }
    public static Int64 UserSessionId { get { lock (m_lock) { return m_user_session_id; } } }
    public static Int64 MobileBankId { get { lock (m_lock) { return m_mobile_bank_id; } } }
    public static String MobileBankUserName { get { lock (m_lock) { return m_mobile_bank_user_name; } } }
    public static String CurrentIsoCode { get { lock (m_lock) { return m_current_iso_code; } } }
    // A session that has no currency of its own (CS_CURRENT_ISO_CODE empty: no floor dual currency) works in the national one.
    public static Boolean? CurrentIsoCodeIsNacional { get { return IsNacional(CurrentIsoCode); } }
    public static Boolean IsSessionFromApi { get { lock (m_lock) { return m_is_session_from_api; } } }

    #endregion

    #region Public Methods

    // The session the cashier works in, with its user and terminal; the user is its own authorizer.
    public static void SetCashierInformation(Int64 SessionId, Int32 UserId, String UserName, Int32 TerminalId, String TerminalName)
    {
      SetCashierInformation(SessionId, UserId, UserName, TerminalId, TerminalName, null, 0);
    } // SetCashierInformation

    // The same, for the system users (the user id is the user type's).
    public static void SetCashierInformation(Int64 SessionId, GU_USER_TYPE UserType, String UserName, Int32 TerminalId, String TerminalName)
    {
      SetCashierInformation(SessionId, (Int32)UserType, UserName, TerminalId, TerminalName, null, 0);

      lock (m_lock)
      {
        m_user_type = UserType;
      }
    } // SetCashierInformation

    public static void SetCashierInformation(Int64 SessionId, Int32 UserId, String UserName, Int32 TerminalId, String TerminalName, DateTime? GamingDay)
    {
      SetCashierInformation(SessionId, UserId, UserName, TerminalId, TerminalName, GamingDay, 0);
    } // SetCashierInformation

    public static void SetCashierInformation(Int64 SessionId, Int32 UserId, String UserName, Int32 TerminalId, String TerminalName, DateTime? GamingDay, Int32 VenueId)
    {
      lock (m_lock)
      {
        m_session_id = SessionId;
        m_user_id = UserId;
        m_user_name = UserName ?? String.Empty;
        m_user_type = GU_USER_TYPE.USER;
        m_authorized_by_user_id = UserId;
        m_authorized_by_user_name = m_user_name;
        m_terminal_id = TerminalId;
        m_terminal_name = TerminalName ?? String.Empty;
        m_gaming_day = GamingDay ?? DateTime.MinValue;
        m_venue_id = VenueId;
        m_current_iso_code = null;
        m_is_session_from_api = false;
      }
    } // SetCashierInformation

    // A GUI user works on an open cashier session: the session is read, and the GUI user becomes its user.
    public static Boolean SetCashierInformation_GUIUser(Int64 SessionId, Int32 UserId, String UserName, SqlTransaction Trx, out CashierSessionInfo CashierSessionInfo)
    {
      if (!Cashier.GetCashierSessionById(SessionId, out CashierSessionInfo, Trx))
      {
        return false;
      }

      SetCashierInformation(SessionId, UserId, UserName, CashierSessionInfo.TerminalId, CashierSessionInfo.TerminalName, CashierSessionInfo.GamingDay, CashierSessionInfo.VenueId);

      lock (m_lock)
      {
        m_current_iso_code = String.IsNullOrEmpty(CashierSessionInfo.CurrentIsoCode) ? null : CashierSessionInfo.CurrentIsoCode;
      }

      CashierSessionInfo.UserId = UserId;
      CashierSessionInfo.UserName = UserName;
      CashierSessionInfo.AuthorizedByUserId = UserId;
      CashierSessionInfo.AuthorizedByUserName = UserName;

      return true;
    } // SetCashierInformation_GUIUser

    // The user session (GUI login) the cashier works under.
    public static void SetUserSession(Int64 UserSessionId)
    {
      lock (m_lock)
      {
        m_user_session_id = UserSessionId;
      }
    } // SetUserSession

    // The current session as a CashierSessionInfo (a new object on every call).
    public static CashierSessionInfo CashierSessionInfo()
    {
      CashierSessionInfo _info;

      lock (m_lock)
      {
        _info = new CashierSessionInfo();
        _info.CashierSessionId = m_session_id;
        _info.UserId = m_user_id;
        _info.UserName = m_user_name;
        _info.UserType = m_user_type;
        _info.AuthorizedByUserId = m_authorized_by_user_id;
        _info.AuthorizedByUserName = m_authorized_by_user_name;
        _info.TerminalId = m_terminal_id;
        _info.TerminalName = m_terminal_name;
        _info.GamingDay = m_gaming_day;
        _info.VenueId = m_venue_id;
        _info.IsMobileBank = m_mobile_bank_id > 0;
        _info.CurrentIsoCode = m_current_iso_code;
        _info.CurrentIsoCodeIsNacional = IsNacional(m_current_iso_code);
        _info.IsSessionFromApi = m_is_session_from_api;
      }

      return _info;
    } // CashierSessionInfo

    // The session, user and terminal only.
    public static CashierSessionInfo GetBasicCashierSessionInfo()
    {
      CashierSessionInfo _info;

      lock (m_lock)
      {
        _info = new CashierSessionInfo();
        _info.CashierSessionId = m_session_id;
        _info.UserId = m_user_id;
        _info.UserName = m_user_name;
        _info.TerminalId = m_terminal_id;
        _info.TerminalName = m_terminal_name;
      }

      return _info;
    } // GetBasicCashierSessionInfo

    #endregion

    private static Boolean IsNacional(String IsoCode)
    {
      return String.IsNullOrEmpty(IsoCode) || IsoCode == CurrencyExchange.GetNationalCurrency();
    } // IsNacional
  } // CommonCashierInformation
}
