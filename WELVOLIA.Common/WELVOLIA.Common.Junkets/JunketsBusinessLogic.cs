/*
 * Reads a junket flyer by its code, checks that it can go to an account, and then records what the
 * flyer gives. The instance properties carry the state between calls. The caller sets FlyerCode,
 * AccountId and OperationId. GetJunketData fills FlyerId, FlagId, FlagCount and the texts, which
 * AddFlagsToAccount and ProcessCommissionsCustomerAndEnrolled then read, so GetJunketData must run
 * first. The static methods spend flags, cancel the flags an operation gave, and record the
 * commissions of a played session. An account's flyer is whatever flyer its newest
 * JUNKETS_COMMISSIONS_MOVEMENTS row names. Every query runs on the caller's transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;
using Bralavia.Logger;
using JunketErrorCode = Bralavia.Constants.Legacy.JunketsBusinessLogic.ErrorCode;

namespace WELVOLIA.Common.Junkets
{
  // JunketsBusinessLogic: a junket flyer typed at the cashier or reception (JUNKETS_FLYERS), the flags it
  // gives the account (ACCOUNT_FLAGS) and the junket commissions it earns (JunketsCommissionsMovements).
  public class JunketsBusinessLogic
  {
    #region Properties

    /// <summary>
    /// Null means no known account: GetJunketData skips the account checks, AddFlagsToAccount
    /// inserts nothing, and the flyer commissions go with account 0 and by customer only.
    /// </summary>
    public Int64? AccountId { get; set; }
    public String FlyerCode { get; set; }
    public Int64 FlyerId { get; set; }
    public Int64 JunketId { get; set; }
    /// <summary>
    /// Stamped on each inserted ACCOUNT_FLAGS row and on the flyer's commission movements;
    /// UndoInsertedFlags finds flags by this value.
    /// </summary>
    public Int64 OperationId { get; set; }
    /// <summary>
    /// Set by GetJunketData on every exit; it stays DATABASE_ERROR when a query throws or the
    /// account's flyer cannot be read.
    /// </summary>
    public JunketErrorCode ErrorFlyer { get; set; }

    public String TextPopUp { get; set; }
    public Boolean PrintVoucher { get; set; }
    public String TitleVoucher { get; set; }
    public String TextVoucher { get; set; }
    public Boolean PrintTextPromotion { get; set; }
    public String TextPromotion { get; set; }
    public Int64 PromotionID { get; set; }

    // The flag the flyer gives the account, and how many of it
    public Int64 FlagId { get; set; }
    /// <summary>
    /// Both are 0 when the flyer row holds NULL, and AddFlagsToAccount then inserts nothing.
    /// </summary>
    public Int32 FlagCount { get; set; }

    #endregion

    /// <summary>
    /// Ids stay 0 until GetJunketData finds a flyer, so ProcessCommissionsCustomerAndEnrolled saves
    /// nothing before a successful read.
    /// </summary>
    public JunketsBusinessLogic()
    {
      this.AccountId = null;
      this.FlyerCode = String.Empty;
      this.ErrorFlyer = JunketErrorCode.NONE;
      this.TextPopUp = String.Empty;
      this.TitleVoucher = String.Empty;
      this.TextVoucher = String.Empty;
      this.TextPromotion = String.Empty;
    } // JunketsBusinessLogic

    #region Public Methods

    public static Boolean IsJunketsEnabled()
    {
      // A missing general parameter reads as false, so junkets stay off until it is set.
      return GeneralParam.GetBoolean("Junkets", "Enabled", false);
    } // IsJunketsEnabled

    // Reads the flyer of FlyerCode (JUNKETS_FLYERS by JF_CODE: its junket, dates, texts, promotion and flag) and
    // checks it can be given to AccountId. On false, ErrorFlyer says why: no flyer of that code, out of its dates,
    // already taken by the account, or the account holds another flyer (the last one of its junket commissions).
    public Boolean GetJunketData(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;
      DateTime _now;
      Int64 _account_flyer_id;

      // Preset so that any early exit through the catch block reports a database error; each later
      // exit overwrites it.
      this.ErrorFlyer = JunketErrorCode.DATABASE_ERROR;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("SELECT   JF_ID                    ");
        _sb.AppendLine("       , JF_JUNKET_ID             ");
        _sb.AppendLine("       , JF_DATE_FROM             ");
        _sb.AppendLine("       , JF_DATE_TO               ");
        _sb.AppendLine("       , JF_TEXT_POPUP            ");
        _sb.AppendLine("       , JF_PRINT_VOUCHER         ");
        _sb.AppendLine("       , JF_TITLE_VOUCHER         ");
        _sb.AppendLine("       , JF_TEXT_VOUCHER          ");
        _sb.AppendLine("       , JF_PRINT_TEXT_PROMOTION  ");
        _sb.AppendLine("       , JF_TEXT_PROMOTION        ");
        _sb.AppendLine("       , JF_PROMOTION_ID          ");
        _sb.AppendLine("       , JF_FLAG_ID               ");
        _sb.AppendLine("       , JF_FLAG_COUNT            ");
        _sb.AppendLine("  FROM   JUNKETS_FLYERS           ");
        _sb.AppendLine(" WHERE   JF_CODE = @pFlyerCode    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pFlyerCode", SqlDbType.NVarChar).Value = this.FlyerCode;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // Only the first row the reader returns is used, even if several flyers share the
            // code.
            if (!_reader.Read())
            {
              this.ErrorFlyer = JunketErrorCode.FLYER_NOT_EXIST;

              return false;
            }

            this.FlyerId = _reader.GetInt64(0);
            this.JunketId = _reader.GetInt64(1);
            _now = WGDB.Now;

            // The flyer is valid from DATE_FROM inclusive to DATE_TO exclusive, and a NULL bound
            // leaves that side open. For example, with DATE_TO at 10:00, a call at exactly 10:00
            // counts as expired.
            if ((!_reader.IsDBNull(2) && _now < _reader.GetDateTime(2))
                || (!_reader.IsDBNull(3) && _now >= _reader.GetDateTime(3)))
            {
              this.ErrorFlyer = JunketErrorCode.FLYER_EXIST_BUT_EXPIRED;

              return false;
            }

            // NULL columns become empty strings, false or 0, so callers never see a null text.
            this.TextPopUp = _reader.IsDBNull(4) ? String.Empty : _reader.GetString(4);
            this.PrintVoucher = !_reader.IsDBNull(5) && _reader.GetBoolean(5);
            this.TitleVoucher = _reader.IsDBNull(6) ? String.Empty : _reader.GetString(6);
            this.TextVoucher = _reader.IsDBNull(7) ? String.Empty : _reader.GetString(7);
            this.PrintTextPromotion = !_reader.IsDBNull(8) && _reader.GetBoolean(8);
            this.TextPromotion = _reader.IsDBNull(9) ? String.Empty : _reader.GetString(9);
            this.PromotionID = _reader.IsDBNull(10) ? 0 : _reader.GetInt64(10);
            this.FlagId = _reader.IsDBNull(11) ? 0 : _reader.GetInt64(11);
            this.FlagCount = _reader.IsDBNull(12) ? 0 : _reader.GetInt32(12);
          }
        }

        if (this.AccountId.HasValue)
        {
          // A failed read returns false with ErrorFlyer still DATABASE_ERROR.
          if (!GetAccountFlyerId(this.AccountId.Value, out _account_flyer_id, SqlTrx))
          {
            return false;
          }

          // Checked before the general case below, so taking the same flyer again gets its own
          // code rather than CUSTOMER_HAVE_FLYER.
          if (_account_flyer_id == this.FlyerId)
          {
            this.ErrorFlyer = JunketErrorCode.FLYER_EXIST_BUT_USED;

            return false;
          }

          // Any other flyer blocks this one: an account holds at most one flyer through this
          // check.
          if (_account_flyer_id > 0)
          {
            this.ErrorFlyer = JunketErrorCode.FLYER_EXIST_BUT_CUSTOMER_HAVE_FLYER;

            return false;
          }
        }

        this.ErrorFlyer = JunketErrorCode.NONE;

        return true;
      }
      catch (Exception _ex)
      {
        // The exception is swallowed after logging, and the method falls through to false.
        Log.Exception(_ex);
      }

      return false;
    } // GetJunketData

    // Gives the account the flyer's flags, each row marked with the operation that gives them (AF_OPERATION_ID)
    public Boolean AddFlagsToAccount(SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // Having nothing to give counts as success, so callers can call this whatever the flyer
      // holds.
      if (!this.AccountId.HasValue || this.FlagId <= 0 || this.FlagCount <= 0)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("INSERT INTO   ACCOUNT_FLAGS         ");
        _sb.AppendLine("            ( AF_ACCOUNT_ID         ");
        _sb.AppendLine("            , AF_FLAG_ID            ");
        _sb.AppendLine("            , AF_STATUS             ");
        _sb.AppendLine("            , AF_VALID_FROM         ");
        _sb.AppendLine("            , AF_VALID_TO           ");
        _sb.AppendLine("            , AF_OPERATION_ID )     ");
        _sb.AppendLine("     VALUES ( @pAccountId           ");
        _sb.AppendLine("            , @pFlagId              ");
        _sb.AppendLine("            , @pStatus              ");
        _sb.AppendLine("            , GETDATE()             ");
        _sb.AppendLine("            , NULL                  ");
        _sb.AppendLine("            , @pOperationId )       ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = this.AccountId.Value;
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).Value = this.FlagId;
          // Rows start ACTIVE, valid from the database server's GETDATE() with no end (VALID_TO
          // NULL). These are exactly the conditions SpendFlags matches.
          _cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = (Int32)ACCOUNT_FLAG_STATUS.ACTIVE;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = this.OperationId;

          // One row per flag unit
          for (Int32 _idx = 0; _idx < this.FlagCount; _idx++)
          {
            // The same command and parameters run FlagCount times; a FlagCount of 3 gives three
            // identical rows. Rows inserted before a failing run stay inside the caller's
            // transaction.
            if (_cmd.ExecuteNonQuery() != 1)
            {
              return false;
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // AddFlagsToAccount

    // The commissions a flyer earns once, when it is given: by customer, and by enrolment for a known account
    public Boolean ProcessCommissionsCustomerAndEnrolled(SqlTransaction SqlTrx)
    {
      JunketsCommissionsMovements _movements;

      // FlyerId is still 0 when GetJunketData found no flyer or was not called; nothing is saved
      // and the call succeeds.
      if (this.FlyerId <= 0)
      {
        return true;
      }

      _movements = new JunketsCommissionsMovements();
      _movements.AccountId = this.AccountId.HasValue ? this.AccountId.Value : 0;
      _movements.FlyerId = this.FlyerId;
      _movements.OperationId = this.OperationId;
      _movements.Status = Status.Pending;
      // The by-customer commission is always added; the enrolment one only when an account is
      // known.
      _movements.Commissions.Add(new Commission(CommissionType.ByCostumer));

      if (this.AccountId.HasValue)
      {
        _movements.Commissions.Add(new Commission(CommissionType.ByEnrolled));
      }

      return _movements.Save(SqlTrx);
    } // ProcessCommissionsCustomerAndEnrolled

    // Spends NumFlags active flags FlagId of the account; false when it has fewer
    public static Boolean SpendFlags(Int64 AccountId, Int64 FlagId, Int32 NumFlags, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // A zero or negative count spends nothing and succeeds.
      if (NumFlags <= 0)
      {
        return true;
      }

      try
      {
        _sb = new StringBuilder();
        // TOP (n) marks at most n matching rows, with no order, so which of the equal flags get
        // spent is up to the server. Only ACTIVE rows inside their validity window qualify.
        _sb.AppendLine("UPDATE   TOP (@pNumFlags) ACCOUNT_FLAGS                   ");
        _sb.AppendLine("   SET   AF_STATUS     = @pStatusSpent                    ");
        _sb.AppendLine(" WHERE   AF_ACCOUNT_ID = @pAccountId                      ");
        _sb.AppendLine("   AND   AF_FLAG_ID    = @pFlagId                         ");
        _sb.AppendLine("   AND   AF_STATUS     = @pStatusActive                   ");
        _sb.AppendLine("   AND ( AF_VALID_FROM <= GETDATE() )                     ");
        _sb.AppendLine("   AND ( AF_VALID_TO IS NULL OR AF_VALID_TO > GETDATE() ) ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pNumFlags", SqlDbType.Int).Value = NumFlags;
          _cmd.Parameters.Add("@pStatusSpent", SqlDbType.Int).Value = (Int32)ACCOUNT_FLAG_STATUS.SPENT;
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pFlagId", SqlDbType.BigInt).Value = FlagId;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_FLAG_STATUS.ACTIVE;

          // Asking for 3 flags when 2 qualify updates 2 and returns false; those 2 are already
          // SPENT inside the transaction.
          return (_cmd.ExecuteNonQuery() == NumFlags);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // SpendFlags

    // Cancels the still active flags that the operation gave (AF_OPERATION_ID); an operation that gave none
    // has nothing to cancel
    public static Boolean UndoInsertedFlags(Int64 OperationId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine("UPDATE   ACCOUNT_FLAGS                      ");
        _sb.AppendLine("   SET   AF_STATUS       = @pStatusCancelled ");
        _sb.AppendLine(" WHERE   AF_OPERATION_ID = @pOperationId     ");
        _sb.AppendLine("   AND   AF_STATUS       = @pStatusActive    ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pStatusCancelled", SqlDbType.Int).Value = (Int32)ACCOUNT_FLAG_STATUS.CANCELLED;
          _cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _cmd.Parameters.Add("@pStatusActive", SqlDbType.Int).Value = (Int32)ACCOUNT_FLAG_STATUS.ACTIVE;

          // The affected-row count is ignored: cancelling zero rows still succeeds. Flags already
          // spent keep their SPENT status.
          _cmd.ExecuteNonQuery();
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UndoInsertedFlags

    // The commissions a played session earns for the junket of its account's flyer: by coin in, by
    // theoretical net win and by the redemption points the session won (rows of Buckets)
    public static Boolean ProcessSessionCommissions(DataRow Session, DataTable Buckets, SqlTransaction SqlTrx)
    {
      JunketsCommissionsMovements _movements;
      Int64 _account_id;
      Int64 _session_id;
      Int64 _flyer_id;
      Decimal _points;

      // The only method here that checks the Enabled parameter. When it is off, sessions record no
      // commission and still succeed.
      if (!IsJunketsEnabled())
      {
        return true;
      }

      try
      {
        // The Int64 casts throw on DBNull or another column type; the catch block logs it and the
        // method returns false.
        _account_id = (Int64)Session["ACCOUNT_ID"];
        _session_id = (Int64)Session["PPS_SESSION_ID"];

        if (!GetAccountFlyerId(_account_id, out _flyer_id, SqlTrx))
        {
          return false;
        }

        // An account without a flyer earns no junket commission
        if (_flyer_id <= 0)
        {
          // This covers both no movement row for the account and a movement row whose flyer column
          // is NULL.
          return true;
        }

        _points = 0;

        // Without a bucket table the session earns 0 points but still gets its coin in and net win
        // commissions.
        if (Buckets != null)
        {
          foreach (DataRow _bucket in Buckets.Rows)
          {
            // Only redemption-point bucket rows of this account and this session add to the
            // points; the table may hold other sessions.
            if ((Int64)_bucket["ACCOUNT_ID"] == _account_id
                && (Int64)_bucket["PPS_SESSION_ID"] == _session_id
                && (Int64)_bucket["BUCKET_ID"] == (Int64)BucketId.RedemptionPoints)
            {
              _points += (Decimal)_bucket["WONVALUE"];
            }
          }
        }

        _movements = new JunketsCommissionsMovements();
        _movements.AccountId = _account_id;
        _movements.FlyerId = _flyer_id;
        _movements.TerminalId = Convert.ToInt32(Session["PPS_TERMINAL_ID"]);
        _movements.Amount = (Decimal)Session["PPS_COIN_IN"];
        // Truncation drops the fraction toward zero: bucket values 12.9 and 3.4 sum to 16.3 and
        // give 16. A sum beyond the Int32 range throws OverflowException, which is caught and
        // gives false.
        _movements.Points = (Int32)Math.Truncate(_points);
        _movements.Status = Status.Pending;
        _movements.Commissions.Add(new Commission(CommissionType.ByCoinIn));
        _movements.Commissions.Add(new Commission(CommissionType.ByTheoricalNetwin));
        _movements.Commissions.Add(new Commission(CommissionType.ByPoints));

        return _movements.Save(SqlTrx);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // ProcessSessionCommissions

    #endregion

    #region Private Methods

    // The flyer the account took last (0 when none)
    private static Boolean GetAccountFlyerId(Int64 AccountId, out Int64 FlyerId, SqlTransaction SqlTrx)
    {
      StringBuilder _sb;

      // Assigned before the try block so the out value is 0 on every failing path as well.
      FlyerId = 0;

      try
      {
        _sb = new StringBuilder();
        // Takes the newest movement of any kind, session commissions included; ties on
        // JCM_CREATION leave the choice to the server.
        _sb.AppendLine("SELECT   TOP 1 JCM_FLYER_ID              ");
        _sb.AppendLine("  FROM   JUNKETS_COMMISSIONS_MOVEMENTS   ");
        _sb.AppendLine(" WHERE   JCM_ACCOUNT_ID = @pAccountId    ");
        _sb.AppendLine(" ORDER   BY JCM_CREATION DESC            ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;

          Object _obj = _cmd.ExecuteScalar();

          // ExecuteScalar gives null when no row exists and DBNull for a NULL column; both leave
          // FlyerId at 0, meaning no flyer.
          if (_obj != null && _obj != DBNull.Value)
          {
            FlyerId = (Int64)_obj;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetAccountFlyerId

    #endregion
  } // JunketsBusinessLogic
}
