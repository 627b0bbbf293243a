/*
 * Carries one cashier session's identity, terminal, user and mode data as public fields, plus two
 * computed properties that read configuration and the database. CashierMode resolves the bank mode
 * and caches it once it is known. Status queries the session's current status on every read. Copy
 * gives callers an independent snapshot, which AccountMovementsTable relies on before changing
 * TerminalName.
 */
using System;
using System.Text;
using Bralavia.CommonExtended;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class CashierSessionInfo
  {
    #region Members

    public Int64 CashierSessionId;
    public Int32 TerminalId;
    public Int32 UserId;
    public string TerminalName;
    public string UserName;
    public Int32 AuthorizedByUserId;
    public string AuthorizedByUserName;
    public Boolean IsMobileBank;
    public DateTime GamingDay;// DCS:12/06/15 Added to get the unique gamingday for all Bralavia system.
    public Int32 RelatedDeviceDraw; // ACC 25MAY16 To check if Draw was related with a DRAW DEVICE from money device.
    public Int32 PermissionsMode;
    public Int32 VenueId;
    public Int32 BanckId; // ETP - Visits Reception BankId
    public GU_USER_TYPE UserType;
    private BankMode m_cashier_mode;
    public CASHIER_SESSION_STATUS m_status;
    public string CurrentIsoCode;
    public Boolean? CurrentIsoCodeIsNacional;
    public Boolean IsSessionFromApi;
    #endregion // Members

    #region Public

    /// <summary>
    /// Resolved only while still UNKNOWN. With venues enabled in WIN system mode, a user who is not
    /// a collector becomes VISITORS_RECEPTION; otherwise ReadBankMode decides. A non-UNKNOWN result
    /// is cached so later reads skip the lookups, while an UNKNOWN result is recomputed on the next
    /// read.
    /// </summary>
    public BankMode CashierMode
    {
      get
      {
        if (m_cashier_mode == BankMode.UNKNOWN)
        {
          Bralavia.Permissions.Application.Controllers.ProfileFormController profileForm = new Bralavia.Permissions.Application.Controllers.ProfileFormController(Log.GetLogger());

          bool _isEnableVenue = GeneralParam.GetInt32("Site", "Venue.Enabled") == 1;

          bool _isLKTSystemMode = GeneralParam.GetInt32("Site", "SystemMode") == (int)WELVOLIA.Common.SYSTEM_MODE.WIN;
          // Defaults to collector, so VISITORS_RECEPTION is chosen only when the lookup runs and
          // reports otherwise.
          bool _isUserCollector = true;

          if (_isEnableVenue && _isLKTSystemMode)
          {
            using (DB_TRX _db_trx = new DB_TRX(LocalPaymentSystem.GetConnectionIdentifier()))
            {
              _isUserCollector = profileForm.ProfileFormBusinessLogic.IsUsersCollector(UserId, _db_trx.SqlTransaction);
            }

            if (!_isUserCollector)
            {
              m_cashier_mode = WELVOLIA.Common.BankMode.VISITORS_RECEPTION;
            }
          }

          if (m_cashier_mode != WELVOLIA.Common.BankMode.BANK && m_cashier_mode != WELVOLIA.Common.BankMode.VISITORS_RECEPTION)
          {
            m_cashier_mode = WELVOLIA.Common.CashierMode.ReadBankMode();
          }
        }

        return m_cashier_mode;
      }
    }

    /// <summary>
    /// Starts from OPEN on every read and replaces it with CS_STATUS when the database is
    /// reachable: either LPS is not installed, or it is installed with its thread connected.
    /// Otherwise, or when no row matches CashierSessionId, the result is OPEN. The last result is
    /// also left in the public m_status field.
    /// </summary>
    public CASHIER_SESSION_STATUS Status
    {
      get
      {
        object _obj = null;

        m_status = CASHIER_SESSION_STATUS.OPEN;

        if ((!LocalPaymentSystem.Installed) ||
            (LocalPaymentSystem.Installed && LocalPaymentSystem.LpsThreadConnected))
        {
          // Some gaming halls can be disconnected from center. To prevent miss updated
          //   status, connecting with LPS they read status from Corporate Database.
          StringBuilder _sb;

          _sb = new StringBuilder();
          using (DB_TRX _db_trx = new DB_TRX())
          {
            _sb.AppendLine("SELECT CS_STATUS                                ");
            _sb.AppendLine("FROM CASHIER_SESSIONS                           ");
            _sb.AppendLine("WHERE CS_SESSION_ID = @pSessionId               ");

            using (System.Data.SqlClient.SqlCommand _cmd = new System.Data.SqlClient.SqlCommand(_sb.ToString(), _db_trx.SqlConnection, _db_trx.SqlTransaction))
            {
              _cmd.Parameters.Add("@pSessionId", System.Data.SqlDbType.BigInt).Value = CashierSessionId;

              _obj = _cmd.ExecuteScalar();

              if (_obj != null && _obj != DBNull.Value)
              {
                m_status = (CASHIER_SESSION_STATUS)_obj;
              }
              return m_status;
            }
          }
        }

        return m_status;
      }
    }
    #endregion // Public
        
    #region Public Methods

    /// <summary>
    /// Returns a Cashier session info's copy.
    /// </summary>
    public CashierSessionInfo Copy()
    {
      // MemberwiseClone copies every field, and all fields are value types or strings, so changing
      // a field on the copy never touches the original.
      return (CashierSessionInfo)(this.MemberwiseClone());
    }

    #endregion // Public Methods

  } // CashierSessionInfo
} // WELVOLIA.Common.CashierSessionInfo
