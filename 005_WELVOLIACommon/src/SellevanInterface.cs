/*
 * Models one game gateway session, along with the import report types used next to it.
 * SELLEVAN_Session is built from partner credentials, a user id, an underscore-joined session id
 * or a PariPlay token, and most of these constructors check credentials against GameGateway or
 * PariPlay general params. The parameterized non-PariPlay constructors also load currency and
 * reserved-credit mode from the params. Failures are mostly stored in ErrorCode and ErrorMessage
 * instead of thrown, so callers must check ErrorCode after construction. For PariPlay, the token
 * constructor loads the MAPP_GAMES_EXTERNAL_SESSIONS row, then PariPlay_TokenManager either starts
 * a game instance or requires one, and PariPlay_EndGameInstance closes it and expires the token
 * inside the caller's SqlTransaction. ImportEventArgs, ErrorDetail and Warning carry import
 * progress counts and per-row messages, and ImportEventArgs formats a summary from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using MultiPromos;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Callers read ErrorCode to learn whether the session can be used, because most checks record
  /// their failure on the object and let construction finish.
  /// </summary>
  public class SELLEVAN_Session : ICloneable
  {
    private string m_session_id;
    private long m_game_id;
    private long m_game_instance_id;
    private string m_game_name;
    private int m_game_terminal_id;
    private bool m_show_new_game_message;
    private long m_play_session_id;
    private long m_account_id;
    private string m_nickname;
    private int m_terminal_id;
    private int m_partner_id;
    private string m_password;
    private AccountBalance m_balance;
    private int m_credit_time_out;
    private string m_currency_iso_code;
    private string m_bets;
    private int m_total_bets;
    private decimal m_total_amount;
    private decimal m_total_jackpot;
    private long m_wcp_id;
    private string m_wcp_parameter;
    /// <summary>
    /// Reference field, so a clone made by Clone shares the same table with the original.
    /// </summary>
    private DataTable m_wcp_terminals;
    private bool m_show_sellevan_message;
    /// <summary>
    /// Holds the enum's default until something sets it; the session constructors set OK at the top
    /// of their try and overwrite it on a failed check, and the later param reads still run after a
    /// credential failure.
    /// </summary>
    private GameGateway.RESPONSE_ERROR_CODE m_error_code;
    private string m_error_message;
    private GAME_GATEWAY_RESERVED_MODE m_reserved_credit;
    private DateTime? m_finished;
    private GameGateway.TRANSACTION_TYPE m_transaction_type;
    private string m_transaction_id;
    private long m_movement_id;
    /// <summary>
    /// Set by the PariPlay constructor and used as the key by the instance insert and by the token
    /// expiry update.
    /// </summary>
    private string m_token;
    private decimal m_response_balance;

    /// <summary>
    /// Session Id.
    /// </summary>
    ///    
    public string SessionId
    {
      get { return m_session_id; }
      set { m_session_id = value; }
    }

    /// <summary>
    /// Id of game.
    /// </summary>
    public long GameId
    {
      get { return m_game_id;  }
      set { m_game_id = value; }
    }

    /// <summary>
    /// Id of Game Instance.
    /// </summary>
    public long GameInstanceId
    {
      get { return m_game_instance_id; }
      set { m_game_instance_id = value; }
    }

    /// <summary>
    /// Name of Game.
    /// </summary>
    public string GameName
    {
      get { return m_game_name; }
      set { m_game_name = value; }
    }

    /// <summary>
    /// Id of Game Terminal.
    /// </summary>
    public int GameTerminalId
    {
      get { return m_game_terminal_id; }
      set { m_game_terminal_id = value; }
    }

    /// <summary>
    /// Indica si estamos en la pantalla de bienvenida.
    /// </summary>
    public bool ShowNewGameMessage
    {
      get { return m_show_new_game_message; }
      set { m_show_new_game_message = value; }
    }

    /// <summary>
    /// Play Session Id.
    /// </summary>
    public long PlaySessionId
    {
      get { return m_play_session_id; }
      set { m_play_session_id = value; }
    }

    public long AccountId
    {
      get { return m_account_id; }
      set { m_account_id = value; }
    }

    public string NickName
    {
      get { return m_nickname; }
      set { m_nickname = value; }
    }

    public int TerminalId
    {
      get { return m_terminal_id; }
      set { m_terminal_id = value; }
    }
    
    public int PartnerId
    {
      get { return m_partner_id; }
      set { m_partner_id = value; }
    }

    public string Password
    {
      get { return m_password; }
      set { m_password = value; }
    }

    /// <summary>
    /// Bralavia Balance.
    /// </summary>
    public AccountBalance Balance
    {
      get { return m_balance; }
      set { m_balance = value; }
    }

    public int CreditTimeOut
    {
      get { return m_credit_time_out;}
      set { m_credit_time_out = value; }
    }

    public string CurrencyIsoCode
    {
      get { return m_currency_iso_code; }
      set { m_currency_iso_code = value; }
    }


    public string Bets
    {
      get { return m_bets; }
      set { m_bets = value; }
    }

    public int TotalBets
    {
      get { return m_total_bets; }
      set { m_total_bets = value; }
    }

    public decimal TotalAmount
    {
      get { return m_total_amount; }
      set { m_total_amount = value; }
    }

    public decimal TotalJackpot
    {
      get { return m_total_jackpot; }
      set { m_total_jackpot = value; }
    }

    public long WCPId
    {
      get { return m_wcp_id; }
      set { m_wcp_id = value; }
    }

    public string WcpParameter
    {
      get { return m_wcp_parameter; }
      set { m_wcp_parameter = value; }
    }

    public DataTable WcpTerminals
    {
      get { return m_wcp_terminals; }
      set { m_wcp_terminals = value; }
    }

    /// <summary>
    /// Visualización del mensaje SELLEVAN.
    /// </summary>
    public bool ShowSELLEVANMessage
    {
      get { return m_show_sellevan_message; }
      set { m_show_sellevan_message = value; }
    }

    public GameGateway.RESPONSE_ERROR_CODE ErrorCode
    {
      get { return m_error_code;  }
      set { m_error_code = value; }
    }

    public string ErrorMessage
    {
      get { return m_error_message; }
      set { m_error_message = value; }
    }

    public GAME_GATEWAY_RESERVED_MODE ReservedCreditEnabled
    {
      get { return m_reserved_credit; }
      set { m_reserved_credit = value; }
    }

    public DateTime? Finished
    {
      get { return m_finished; }
      set { m_finished = value; }
    }

    public GameGateway.TRANSACTION_TYPE TransactionType
    {
      get { return m_transaction_type; }
      set { m_transaction_type = value; }
    }

    public string TransactionId
    {
      get { return m_transaction_id; }
      set { m_transaction_id = value; }
    }

    public long MovementId
    {
      get { return m_movement_id; }
      set { m_movement_id = value; }
    }

    public string Token
    {
      get { return m_token; }
      set { m_token = value; }
    }

    public Decimal ResponseBalance
    {
      get { return m_response_balance; }
      set { m_response_balance = value; }
    }
    
    /// <summary>
    /// Provider type, used to identify provider in bralavia.
    /// </summary>
    public GameGateway.PROVIDER_TYPE ProviderType
    {
      get { return m_provider_type; }
      set { m_provider_type = value; }
    }

    /// <summary>
    /// Fallback provider reference returned by GetProviderGPId when no partner id matches or the
    /// lookup fails, so the Provider.000.* params are read in that case.
    /// </summary>
    private string PROVIDER_ZERO = "000";
    /// <summary>
    /// Offset added to each sequence value to form a PariPlay game instance id: a sequence value of
    /// 42 becomes instance 100042.
    /// </summary>
    private long PARIPLAY_GAME_INSTANCE_INDEX = 100000;
    /// <summary>
    /// Default provider for every constructor except the PariPlay one; only
    /// PariPlay_BralaviaAuthentication changes it.
    /// </summary>
    private GameGateway.PROVIDER_TYPE m_provider_type = GameGateway.PROVIDER_TYPE.PimPamGO;
    /// <summary>
    /// Constructor class. VALIDACION DE SOLO CONSULTA DE SALDO PARA PROVEEDORES WIN-UP
    /// </summary>
    /// <param name="SessionPartnerId"></param>
    /// <param name="SessionPassword"></param>
    public SELLEVAN_Session(string SessionPartnerId,
                         string SessionPassword)
    {
      string _provider_provider_id = PROVIDER_ZERO;
      // Maps the partner id to its three-character provider reference: a partner id stored under
      // Provider.001.PartnerId gives "001", and the checks below read Provider.001.*; an unknown
      // id gives PROVIDER_ZERO.
      _provider_provider_id = GetProviderGPId(SessionPartnerId);
      int _reserved_mode = 0;

        //Comprobacion de las credenciales para consultar  el credit
        if ((GeneralParam.GetString("GameGateway", String.Format("Provider.{0}.PartnerId", _provider_provider_id), "") != SessionPartnerId) ||
           (GeneralParam.GetString("GameGateway", String.Format("Provider.{0}.Password", _provider_provider_id), "") != SessionPassword) ||
           (!GeneralParam.GetBoolean("GameGateway", String.Format("Provider.{0}.Enabled", _provider_provider_id), false)))
        {
          // Reached when the partner id differs, the password differs, or the provider's Enabled
          // param is false or missing; the timeout, currency and reserved mode below are still
          // loaded.
          m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_WRONG_AUTH;
          m_error_message = "PartnerId : " + SessionPartnerId.ToString();
        }
        else
        {
          // Int32.Parse runs only after the text matched the stored param, and this constructor
          // has no try, so a matching but non-numeric partner id throws to the caller.
          m_partner_id = Int32.Parse(SessionPartnerId);
          m_password = SessionPassword;
        }

        // Credit timeout is read per provider; the currency is a single RegionalOptions value with
        // "MXN" passed as the fallback.
        m_credit_time_out = GeneralParam.GetInt32("GameGateway", String.Format("Provider.{0}.CreditTimeOut", _provider_provider_id), 20, 10, 300);
        m_currency_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "MXN");

        m_show_new_game_message = GeneralParam.GetBoolean("GameGateway", String.Format("Provider.{0}.ShowNewGameMessage", _provider_provider_id), true);

        _reserved_mode = GeneralParam.GetInt32("GameGateway", "Reserved.Enabled", 0);
        // The configured value is cast straight into the enum, with no AccountModeReserved check,
        // because this constructor has no account to check.
        m_reserved_credit = (GAME_GATEWAY_RESERVED_MODE)_reserved_mode; 
      
    }

    /// <summary>
    /// Get user current session 
    /// </summary>
    /// <param name="UserId"></param>
    public SELLEVAN_Session(long UserId)   // VALIDACION DE CREDITO NO USADO
    {
      int _reserved_mode = 0;

      try
      {
        // Only the account, currency and reserved mode are filled here; no credentials or provider
        // params are read, so PartnerId and Password keep their defaults.
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.OK;
        m_account_id = UserId;

        m_currency_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "MXN");

        // Init Reserved Properties.
        _reserved_mode = GeneralParam.GetInt32("GameGateway", "Reserved.Enabled", 0);
        // Bucket mode needs both the global param and a reserved account: WITH_BUCKETS for an
        // account that is not reserved falls through to WITHOUT_BUCKETS, MIXED applies to any
        // account, and any other value also gives WITHOUT_BUCKETS.
        if (_reserved_mode == (int) GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITH_BUCKETS
             && GameGateway.AccountModeReserved(m_account_id))
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITH_BUCKETS;
        }
        else if (_reserved_mode == (int) GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_MIXED)
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_MIXED;
        }
        else
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITHOUT_BUCKETS;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // An exception from the param reads or from AccountModeReserved is logged and reported as
        // ERR_NO_SESSIONID, with the user id in the message.
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_NO_SESSIONID;
        m_error_message = "User Id : " + UserId.ToString();
      }
    }

    /// <summary>
    /// Constructor de Session
    /// </summary>
    /// <param name="SessionId"></param>
    /// <param name="SessionPartnerId"></param>
    /// <param name="SessionPassword"></param>
    public SELLEVAN_Session(string SessionId,
                       Int32  SessionPartnerId,
                       string SessionPassword)
    {
      string _provider_PROVIDER_ZERO = PROVIDER_ZERO;
      Int32 _reserved_mode = 0;

      try
      {
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.OK;
        m_session_id = SessionId;
        // The session id joins play session, account, terminal and provider reference with
        // underscores: "15_2001_7_001" gives play session 15, account 2001, terminal 7 and
        // provider "001". Fewer than four parts or a non-numeric part throws, and the catch
        // reports ERR_NO_SESSIONID; any parts after the fourth are ignored.
        m_play_session_id = long.Parse(SessionId.Split('_')[0]);
        m_account_id = long.Parse(SessionId.Split('_')[1]);
        m_terminal_id = int.Parse(SessionId.Split('_')[2]);
        _provider_PROVIDER_ZERO = SessionId.Split('_')[3];

        // Called only after parsing, because CheckPlaySession receives this object and reads the
        // fields just set; on failure the constructor returns before credentials or params are
        // loaded.
        if (!GameGateway.CheckPlaySession(this))
        {
          m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_NO_SESSIONID;
          m_error_message = "Session Id : " + SessionId;
          return;
        }

        //Comprobacion de las credenciales. 
        if ((GeneralParam.GetInt32("GameGateway", String.Format("Provider.{0}.PartnerId", _provider_PROVIDER_ZERO), 0) != SessionPartnerId) ||
            (GeneralParam.GetString("GameGateway", String.Format("Provider.{0}.Password", _provider_PROVIDER_ZERO), "") != SessionPassword) ||
            (!GeneralParam.GetBoolean("GameGateway", String.Format("Provider.{0}.Enabled", _provider_PROVIDER_ZERO), false)))
        {
          // In this form the partner id is compared as an int, with 0 as the stored fallback,
          // while the string-based constructors compare it as text.
          m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_WRONG_AUTH;
          m_error_message = "PartnerId : " + SessionPartnerId.ToString();
        }
        else
        {
          m_partner_id = SessionPartnerId;
          m_password = SessionPassword;
        }

        m_credit_time_out = GeneralParam.GetInt32("GameGateway", String.Format("Provider.{0}.CreditTimeOut", _provider_PROVIDER_ZERO), 20, 10, 300);
        m_currency_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "MXN");

        m_show_new_game_message = GeneralParam.GetBoolean("GameGateway", String.Format("Provider.{0}.ShowNewGameMessage", _provider_PROVIDER_ZERO), true);

        // Init Reserved Properties
        _reserved_mode = GeneralParam.GetInt32("GameGateway", "Reserved.Enabled", 0);
        // Same mode choice as in the user id constructor, applied to the account parsed from the
        // session id.
        if (_reserved_mode == (int) GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITH_BUCKETS
             && GameGateway.AccountModeReserved(m_account_id))
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITH_BUCKETS;
        }
        else if (_reserved_mode == (int) GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_MIXED)
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_MIXED;
        }
        else
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITHOUT_BUCKETS;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_NO_SESSIONID;
        m_error_message = "Session Id : " + SessionId;
      }
    }

    /// <summary>
    /// Constructor 
    /// </summary>
    /// <param name="UserId"></param>
    /// <param name="SessionPartnerId"></param>
    /// <param name="SessionPassword"></param>
    public SELLEVAN_Session(long UserId,
                       string SessionPartnerId,
                       string SessionPassword)// HOST CONFIGURANDO PROVEEDORES.
    {
      string _provider_PROVIDER_ZERO = PROVIDER_ZERO;
      Int32 _reserved_mode = 0;

      try
      {
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.OK;
        m_account_id = UserId;
        // The provider reference comes from the partner id, because this form has a user id but no
        // session id to take it from.
        _provider_PROVIDER_ZERO = GetProviderGPId(SessionPartnerId);

        //Comprobacion de las credenciales.
        if ((GeneralParam.GetString("GameGateway", String.Format("Provider.{0}.PartnerId", _provider_PROVIDER_ZERO), "") != SessionPartnerId) ||
            (GeneralParam.GetString("GameGateway", String.Format("Provider.{0}.Password", _provider_PROVIDER_ZERO), "") != SessionPassword) ||
            (!GeneralParam.GetBoolean("GameGateway", String.Format("Provider.{0}.Enabled", _provider_PROVIDER_ZERO), false)))
        {
          // A failed check still lets the timeout, currency and reserved mode load, so a session
          // can have those settings filled while ErrorCode says ERR_WRONG_AUTH.
          m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_WRONG_AUTH;
          m_error_message = "PartnerId : " + SessionPartnerId.ToString();
        }
        else
        {
          // Unlike the two-string constructor, a parse failure here is caught below and reported
          // as ERR_NO_SESSIONID.
          m_partner_id = Int32.Parse(SessionPartnerId);
          m_password = SessionPassword;
        }

        m_credit_time_out = GeneralParam.GetInt32("GameGateway", String.Format("Provider.{0}.CreditTimeOut", _provider_PROVIDER_ZERO), 20, 10, 300);
        m_currency_iso_code = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode", "MXN");

        m_show_new_game_message = GeneralParam.GetBoolean("GameGateway", String.Format("Provider.{0}.ShowNewGameMessage", _provider_PROVIDER_ZERO), true);

        // Init Reserved Properties
        _reserved_mode = GeneralParam.GetInt32("GameGateway", "Reserved.Enabled", 0);
        if (_reserved_mode == (int) GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITH_BUCKETS
             && GameGateway.AccountModeReserved(m_account_id))
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITH_BUCKETS;
        }
        else if (_reserved_mode == (int) GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_MIXED)
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_MIXED;
        }
        else
        {
          m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITHOUT_BUCKETS;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_NO_SESSIONID;
        m_error_message = "User Id : " + UserId.ToString();
      }
    }

    /// <summary>
    /// Constructor 
    /// </summary>
    public SELLEVAN_Session()
    {
    }

    /// <summary>
    ///  Check if the player has an open session for Win-Up
    /// </summary>
    /// <param name="SessionId"></param>
    /// <param name="TerminalId"></param>
    /// <returns></returns>
    public bool IsSessionWinUp (String SessionId, int TerminalId)
    {
      TerminalTypes _terminal_type;
      _terminal_type = TerminalTypes.UNKNOWN;

      try
      {
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          // The terminal type is read through a DB_TRX of its own; a false from the lookup or any
          // exception means no Win-Up session.
          if (!Terminal.Trx_GetTerminalType(TerminalId, _sql_trx.SqlTransaction, out _terminal_type))
          {
            return false;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return false;
      }

      // True needs both a session id of exactly "0" and a WIN_UP terminal; "0" on another terminal
      // type, or any other id, returns false. The database lookup above runs even when SessionId
      // is not "0".
      if (SessionId == "0" &&
          _terminal_type == TerminalTypes.WIN_UP)
      {
        return true;
      }

      return false;
    }

    public object Clone()
    {
      // MemberwiseClone is a shallow copy: value fields and string references are copied, while
      // reference objects such as the WcpTerminals DataTable are shared, so changing its rows
      // shows in both copies.
      return MemberwiseClone();
    }

    /// <summary>
    /// Returns the provider ReferenceID according to SessionPartnerId.
    /// </summary>
    /// <param name="SessionPartnerId"></param>
    /// <returns></returns>
    private string GetProviderGPId(string SessionPartnerId)
    {
      try
      {
        StringBuilder _sb = new StringBuilder();
        // SUBSTRING from position 10 skips the nine characters of "Provider." and takes three, so
        // the subject key "Provider.001.PartnerId" yields "001".
        _sb.AppendLine(" SELECT   SUBSTRING(GP_SUBJECT_KEY,10,3)             ");
        _sb.AppendLine("   FROM   GENERAL_PARAMS                             ");
        _sb.AppendLine("  WHERE   GP_GROUP_KEY   =    'GameGateway'          ");
        _sb.AppendLine("    AND   GP_SUBJECT_KEY LIKE 'Provider.%.PartnerId' ");
        // Matches on the stored param value, so the partner id is compared as text; if several
        // providers store the same partner id, ExecuteScalar returns only the first column of the
        // first row.
        _sb.AppendLine("    AND   GP_KEY_VALUE   =    @pPartnerId            ");

        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            // The parameter size is taken from the value, so the whole partner id is sent for
            // the comparison.
            _sql_cmd.Parameters.Add("@pPartnerId", SqlDbType.NVarChar).Value = SessionPartnerId;
            object _result = _sql_cmd.ExecuteScalar();
            // A missing row and a NULL value both fall back to PROVIDER_ZERO, as does any
            // exception below, so the caller gets either PROVIDER_ZERO or the column text and
            // never null.
            if (_result == null || _result == DBNull.Value)
            {
              return PROVIDER_ZERO;
            }

            return (string)_result;
          }
        }
      }

      catch (Exception ex)
      {
        Log.Exception(ex);
      }
      return PROVIDER_ZERO;
    } //GetProviderGPId

    #region PariPlay Implementation

    /// <summary>
    /// Constructor for PariPlay session.
    /// Used for EVA and UT transactions.
    /// </summary>
    /// <param name="Token"></param>
    public SELLEVAN_Session(string Token, string Username, string Password, out Boolean IsExpired)
    {
      // All fields come from the authentication call; IsExpired comes out true when login fails
      // before the session row is read.
      PariPlay_BralaviaAuthentication(Token, Username, Password, out IsExpired);
    }  // SELLEVAN_Session

    /// <summary>
    /// Token session manager for Pariplay
    /// </summary>
    /// <param name="Token"></param>
    /// <returns></returns>
    public Boolean PariPlay_TokenManager(string Token, SqlTransaction SqlTrx)
    {
      // Form for calls that are not authentication, so it only checks that the session already has
      // a game instance.
      return PariPlay_TokenManager(Token, false, SqlTrx);      
    }  // PariPlay_TokenManager

    /// <summary>
    /// Token session manager for Pariplay
    /// </summary>
    /// <param name="Token"></param>
    /// <param name="IsAuthentication"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean PariPlay_TokenManager(string Token, bool IsAuthentication, SqlTransaction SqlTrx)
    {
      if (IsAuthentication)
      {
        // Authentication starts a new game instance; other calls depend on the instance id that
        // PariPlay_GetSessionData loaded from the token row, where NULL became 0.
        return PariPlay_StartInstance(SqlTrx);
      }

      if (this.GameInstanceId == 0)
      {
        // Fails with ERR_OP_AUTHENTICATION when the token row had no instance, so any call that is
        // not authentication needs an earlier authentication for this token to have created one.
        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_AUTHENTICATION;
        this.m_error_message = String.Format("Error PariPlay_StartInstance: Token '{0}' has already active instance.", Token);
        
        return false;
      }
      
      return true;
    }  // PariPlay_TokenManager

    /// <summary>
    /// End game instance for PariPlayu
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public Boolean PariPlay_EndGameInstance(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_sb = new StringBuilder();

        _sql_sb.AppendLine("  UPDATE    GAMEGATEWAY_GAME_INSTANCES                  ");
        _sql_sb.AppendLine("     SET    GGI_FINISHED = GETDATE()                    ");
        _sql_sb.AppendLine("    WHERE   GGI_GAME_INSTANCE_ID   = @pGameInstanceId   ");
        _sql_sb.AppendLine("      AND   GGI_GAME_ID            = @pGameId           ");
        _sql_sb.AppendLine("      AND   GGI_PARTNER_ID         = @pPartnerId        ");

        // Uses the caller's transaction, so the finish time and the token expiry below commit or
        // roll back together under the caller's control.
        using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _sql_command.Parameters.Add("@pGameInstanceId", SqlDbType.BigInt).Value = this.GameInstanceId;
          _sql_command.Parameters.Add("@pGameId", SqlDbType.BigInt).Value = this.GameId;
          _sql_command.Parameters.Add("@pPartnerId", SqlDbType.Int).Value = this.PartnerId;

          // Instance id, game id and partner id must match exactly one row; zero rows returns
          // false, and the token is not expired.
          if (_sql_command.ExecuteNonQuery() != 1)
          {
            this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
            this.m_error_message = String.Format("EndPariPlayGameInstance: Error on close game instance {0}.", this.GameInstanceId);

            return false;
          }
        }

        // The token expiry is the second step and its result becomes this method's result; if it
        // fails, the instance update already run stays pending in the caller's transaction.
        return PariPlay_MarkTokenToExpired(SqlTrx);
        
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
        this.m_error_message = String.Format("EndPariPlayGameInstance: Error on close game instance {0}.", this.GameInstanceId);
      }
          
      return false;
    } // PariPlay_EndGameInstance

    /// <summary>
    /// Pariplay bralavia authentication 
    /// </summary>
    /// <param name="Token"></param>
    /// <param name="Username"></param>
    /// <param name="Password"></param>
    /// <param name="IsExpired"></param>
    private void PariPlay_BralaviaAuthentication(string Token, string Username, string Password, out Boolean IsExpired)
    {
      // Starts true so a failed login or an early exception reports the token as expired; once
      // PariPlay_GetSessionData runs, it resets the flag to false and takes it from EGS_FINISHED
      // when the row is found.
      IsExpired = true;
      
      m_error_code = GameGateway.RESPONSE_ERROR_CODE.OK;

      try
      {
        //Comprobacion de las credenciales.
        if (!PariPlay_Login(Token, Username, Password))
        {
          return;
        }
 
        // These values are set before the token lookup, so a session whose token proves invalid
        // still carries PariPlay as provider, this partner id and WITHOUT_BUCKETS mode.
        m_total_bets = 1;
        m_partner_id = 2;
        m_provider_type = GameGateway.PROVIDER_TYPE.PariPlay;

        m_reserved_credit = GAME_GATEWAY_RESERVED_MODE.GAME_GATEWAY_RESERVED_MODE_WITHOUT_BUCKETS;
        

        m_token = Token;
        m_password = Password;

        // Any false from PariPlay_GetSessionData, whether the row is missing or the query threw,
        // is reported as ERR_TOKEN_INVALID and replaces the code that method set.
        if (!PariPlay_GetSessionData(Token, out IsExpired))
        {
          this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_TOKEN_INVALID;
          this.m_error_message = String.Format("Token '{0}' is not valid", Token);
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // The message carries the partner id held at the moment of failure, which is still 0 if
        // the exception came before the assignment above.
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_NO_SESSIONID;
        m_error_message = "PartnerId : " + m_partner_id;
      }
    }  // PariPlay_BralaviaAuthentication

    /// <summary>
    /// Check the PariPlay credentials against the general params
    /// </summary>
    /// <param name="Token"></param>
    /// <param name="Username"></param>
    /// <param name="Password"></param>
    /// <returns></returns>
    private Boolean PariPlay_Login(string Token, string Username, string Password)
    {
      // The user name, the password and the Enabled flag must all match the PariPlay params; a
      // missing Enabled param counts as disabled.
      if ((GeneralParam.GetString("PariPlay", "UserName", "") != Username) ||
          (GeneralParam.GetString("PariPlay", "Password", "") != Password) ||
          (!GeneralParam.GetBoolean("PariPlay", "Enabled", false)))
      {
        m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_WRONG_AUTH;
        m_error_message = "UserName : " + Username.ToString();

        return false;
      }

      return true;
    } // PariPlay_Login

    /// <summary>
    /// Create a new Pariplay game instance with current token
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean PariPlay_StartInstance(SqlTransaction SqlTrx)
    {
      // A session that already has an instance id cannot start another one; the id comes from the
      // token row read at construction.
      if (this.GameInstanceId != 0)
      {
        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_PLAYER_HAVE_OPENED_ROUNDS;
        this.m_error_message = String.Format("Error PariPlay_StartInstance: Token '{0}' has already active instance.", this.Token);

        return false;
      }

      // Getting current game id.
      if (!PariPlay_SetGameId(SqlTrx))
      {
        return false;
      }

      return PariPlay_InsertNewGameInstance(SqlTrx);
    } // PariPlay_StartInstance

    /// <summary>
    /// Set new game instance Id
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean PariPlay_SetGameId(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.AppendLine(" SELECT   GE_GAME_EXTERNAL_ID     ");
        _sql_sb.AppendLine("   FROM   MAPP_GAMES_EXTERNAL     ");
        _sql_sb.AppendLine("  WHERE   GE_CODE = @pGameCode    ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // m_game_name holds the EGS_GAME_CODE read from the token row, which is matched here
          // against the external game code.
          _sql_command.Parameters.Add("@pGameCode", SqlDbType.VarChar).Value = this.m_game_name;

          using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
          {
            if (!_sql_reader.Read())
            {
              this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_INVALID_GAME;
              this.m_error_message = String.Format("Error PariPlay_SetGameId. The game not exist: {0}", this.m_game_instance_id);

              return false;
            }

            // Only the first matching row is used, and the id is read as a 64-bit value.
            this.GameId = _sql_reader.GetInt64(0);
            return true;
          }
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        
        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
        this.m_error_message = "Error PariPlay_InsertNewGameInstance: Error on execute query";
      }

      return false;
    } // PariPlay_SetGameId

    /// <summary>
    /// Insert new ParyPlay game instance with current token
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean PariPlay_InsertNewGameInstance(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        _sql_sb.AppendLine("  INSERT INTO GAMEGATEWAY_GAME_INSTANCES              "); 
        _sql_sb.AppendLine("              ( GGI_GAME_INSTANCE_ID                  ");
        _sql_sb.AppendLine("              , GGI_PARTNER_ID                        ");
        _sql_sb.AppendLine("              , GGI_GAME_ID                           ");
        _sql_sb.AppendLine("              , GGI_FIRST_PRIZE                       ");
        _sql_sb.AppendLine("              , GGI_ENTRY_COST                        ");
        _sql_sb.AppendLine("              , GGI_JACKPOT                           ");
        _sql_sb.AppendLine("              , GGI_STARTS                            ");
        _sql_sb.AppendLine("              , GGI_CREATED          )                ");
        _sql_sb.AppendLine("      VALUES  ( @pGameInstanceId                      ");
        _sql_sb.AppendLine("              , @pPartnerId                           ");
        _sql_sb.AppendLine("              , @pGameId                              ");
        _sql_sb.AppendLine("              , 0                                     ");
        _sql_sb.AppendLine("              , 0                                     ");
        _sql_sb.AppendLine("              , 0                                     ");
        _sql_sb.AppendLine("              , @pDate                                ");
        _sql_sb.AppendLine("              , @pDate               )                ");
        _sql_sb.AppendLine("                                                      ");
        _sql_sb.AppendLine("  UPDATE   MAPP_GAMES_EXTERNAL_SESSIONS               ");
        _sql_sb.AppendLine("     SET   EGS_GAME_ID          = @pGameId            ");
        _sql_sb.AppendLine("         , EGS_GAME_INSTANCE_ID = @pGameInstanceId    ");
        _sql_sb.AppendLine("    WHERE  EGS_TOKEN            = @pToken             ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // The sequence value is taken in the same transaction before the parameters are bound,
          // so @pGameInstanceId carries the new id and not the 0 that let the start proceed.
          if (!PariPlay_SetNewSequenceId(SqlTrx))
          {
            return false;
          }

          _sql_command.Parameters.Add("@pGameId", SqlDbType.BigInt).Value = m_game_id;
          _sql_command.Parameters.Add("@pPartnerId", SqlDbType.Int).Value = m_partner_id;
          _sql_command.Parameters.Add("@pGameInstanceId", SqlDbType.NVarChar).Value = m_game_instance_id;
          _sql_command.Parameters.Add("@pToken", SqlDbType.VarChar).Value = Token;
          // Both GGI_STARTS and GGI_CREATED receive this same value.
          _sql_command.Parameters.Add("@pDate", SqlDbType.DateTime).Value = WGDB.Now;

          // One insert and one update.
          if (_sql_command.ExecuteNonQuery() != 2)
          {
            this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_PLAYER_HAVE_OPENED_ROUNDS;
            this.m_error_message = String.Format("Error PariPlay_InsertNewGameInstance. Exist active instance for this game: {0}", this.m_game_instance_id);

            return false;
          }
          
          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        
        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
        this.m_error_message = "Error PariPlay_InsertNewGameInstance: Error on execute query";
      }

      return false;
    } // PariPlay_InsertNewGameInstance

    /// <summary>
    /// Set ParyPlaysSequence to current m_game_instance_id
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private bool PariPlay_SetNewSequenceId(SqlTransaction SqlTrx)
    {
      try
      {
        // GetValue writes straight into m_game_instance_id through the out parameter, and the
        // offset is then added, so 42 becomes 100042.
        if (Sequences.GetValue(SqlTrx, SequenceId.ParyPlay, out m_game_instance_id))
        {
          this.m_game_instance_id += PARIPLAY_GAME_INSTANCE_INDEX;
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        
        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
        this.m_error_message = "Error PariPlay_SetNewSequenceId: Error gettin new game instance id."; 
      }

      return false;
    }

    /// <summary>
    /// Get session data from MAPP_GAMES_EXTERNAL_SESSIONS
    /// </summary>
    /// <param name="Token"></param>
    /// <param name="Expired"></param>
    /// <returns></returns>
    private Boolean PariPlay_GetSessionData(string Token, out Boolean Expired)
    {
      // Starts false so a missing row or an exception reports the token as not expired.
      Expired = false;
      
      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        
        _sql_sb.AppendLine(" SELECT   EGS_ACCOUNT_ID                ");
        _sql_sb.AppendLine("        , EGS_GAME_CODE                 ");
        _sql_sb.AppendLine("        , EGS_GAME_ID                   ");
        _sql_sb.AppendLine("        , EGS_GAME_INSTANCE_ID          ");
        _sql_sb.AppendLine("        , EGS_FINISHED                  ");
        _sql_sb.AppendLine("   FROM   MAPP_GAMES_EXTERNAL_SESSIONS  ");
        _sql_sb.AppendLine("  WHERE   EGS_TOKEN   = @pToken         ");

        // Opens its own DB_TRX, so this read does not depend on a caller's transaction; it runs
        // during construction, before any caller transaction is passed in.
        using (DB_TRX _sql_trx = new DB_TRX())
        {
          using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), _sql_trx.SqlTransaction.Connection, _sql_trx.SqlTransaction))
          {
            _sql_command.Parameters.Add("@pToken", SqlDbType.VarChar, 40).Value = Token;

            using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
            {
              // A token with no session row is reported as ERR_TOKEN_INVALID, and
              // PariPlay_BralaviaAuthentication then sets the same code with its own message.
              if (!_sql_reader.Read())
              {
                this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_TOKEN_INVALID;
                this.m_error_message = String.Format("PariPlay_GetSessionData: Token '{0}' is not valid.", Token);
                return false;
              }

              this.m_account_id = _sql_reader.GetInt64(0);
              this.m_game_name = _sql_reader.GetString(1);
              // NULL game and instance ids become 0, which PariPlay_TokenManager and
              // PariPlay_StartInstance read as no instance yet; the account id and the game code
              // are read without a NULL check.
              this.m_game_id = _sql_reader[2] == DBNull.Value ? 0 : _sql_reader.GetInt64(2);
              this.m_game_instance_id = _sql_reader[3] == DBNull.Value ? 0 : _sql_reader.GetInt64(3);
              // EGS_FINISHED is read as a bit, the same column PariPlay_MarkTokenToExpired sets to
              // true.
              Expired = _sql_reader.GetBoolean(4);
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
        this.m_error_message =  String.Format("Error PariPlayTokenIsValid. Token: {0}", Token);
      }

      return false;
    } // PariPlay_GetSessionData

    /// <summary>
    /// Set token expired
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    private Boolean PariPlay_MarkTokenToExpired(SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sql_sb = new StringBuilder();
        
        _sql_sb.AppendLine("UPDATE   MAPP_GAMES_EXTERNAL_SESSIONS ");
        _sql_sb.AppendLine("   SET   EGS_FINISHED = @pExpired     ");
        _sql_sb.AppendLine("  WHERE  EGS_TOKEN    = @pToken       ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          // Sets the flag that PariPlay_GetSessionData returns as IsExpired, so a later
          // construction with this token sees it as expired.
          _sql_command.Parameters.Add("@pExpired", SqlDbType.Bit).Value = true;
          _sql_command.Parameters.Add("@pToken", SqlDbType.VarChar, 40).Value = Token;

          // Exactly one session row must carry the token; zero rows gives ERR_TOKEN_INVALID.
          if (_sql_command.ExecuteNonQuery() != 1)
          {
            this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_TOKEN_INVALID;
            this.m_error_message = String.Format("MarkTokenToExpired: Token '{0}' is not valid.", Token);
            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        this.m_error_code = GameGateway.RESPONSE_ERROR_CODE.ERR_OP_GENERAL;
        this.m_error_message = String.Format("Error MarkTokenToExpired. Token: {0}", Token);
      }
      return false;
    } // PariPlay_MarkTokenToExpired
    
    #endregion
    
  } // SELLEVAN_Session

  /// <summary>
  /// Progress and result report for an import run; the importer fills the counters and lists, and
  /// ToString formats a summary from them.
  /// </summary>
  public class ImportEventArgs : EventArgs
  {
    public int                  ProcessedErrors { get; set; }  // Not correctly inserts.
    public int                  RowCount { get; set; }         // File Lines.
    public int                  PendingRows { get; set; }      // PendingRows to process.
    public String               Message { get; set; }
    /// <summary>
    /// Not created by the constructor, unlike ErrorsDetails and WarningList, so it stays null until
    /// assigned.
    /// </summary>
    public List<SqlException>   ErrorsList { get; set; }
    public int                  ProcessedOk { get; set; }      // Lines correctly inserts.
    public TimeSpan             Elapsed { get; set; }
    public List<ErrorDetail>    ErrorsDetails { get; set; }
    public List<Warning>        WarningList { get; set; }
    public Boolean              Downloading { get; set; }

    public ImportEventArgs()
    {
      ErrorsDetails = new List<ErrorDetail>();
      WarningList = new List<Warning>();
    }

    public override String ToString()
    {
      string _duration;

      // Hundredths come from integer division of Milliseconds by 10, so an Elapsed of 1 h 2 min
      // 3.456 s formats as "01:02:03.45"; Hours excludes whole days, so 25 hours shows as 01.
      _duration = string.Format("{0:00}:{1:00}:{2:00}.{3:00}"
                               , Elapsed.Hours
                               , Elapsed.Minutes
                               , Elapsed.Seconds
                               , Elapsed.Milliseconds/10);

      // The resource string must take five placeholders in this order: duration, total rows,
      // pending rows, rows imported and rows with errors.
      return string.Format(Resource.String("STR_IMPORT_BLACKLIST_RESUME"),
                            _duration,                         // Elapsed
                            RowCount,                          // Total rows.
                            PendingRows,                       // Pending rows to import.
                            ProcessedOk,                       // Imported Ok.
                            ProcessedErrors);                  // Error Rows.
    }
  }

  /// <summary>
  /// One failed row: its row number in the imported data and a description of the error.
  /// </summary>
  public class ErrorDetail
  {
    public int    RowNumber { get; set; }
    public string DescriptionError { get; set; }

    public ErrorDetail()
    {
    }
  }

  /// <summary>
  /// A non-fatal note tied to a row number.
  /// </summary>
  public class Warning
  {
    public int    RowNumber { get; set; }
    public string Message { get; set; }

    public Warning()
    {
    }
  }

}  // WELVOLIA.Common
