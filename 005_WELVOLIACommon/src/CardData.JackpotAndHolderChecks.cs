/*
 * Looks up site jackpot winners, checks account holder data and closes play sessions by hand, all
 * against the handpay, account, card and customer record tables. Each method either opens its own
 * DB_TRX or runs on a SqlTransaction the caller passes in; the paired overloads wrap the
 * transaction form and commit only when the inner call reports success. CheckWinner reads the
 * newest pending site jackpot handpay. UpdateJackpotNotifiedStatus then finds that same row again
 * by the terminal, date, amount and account values CheckWinner filled in. Most checks log
 * exceptions and return a fixed fallback result instead of throwing.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Web.Security;
using WELVOLIA.Common.CreditLines;
using WELVOLIA.Common.Utilities;
using Bralavia.Core.Crypto.Interfaces;
using WELVOLIA.Common.TITA;
using System.Linq;
using WELVOLIA.Common.SQLV2;

namespace WELVOLIA.Common
{
  public partial class CardData : ICloneable
  {
    /// <summary>
    /// Returns the newest site jackpot handpay within the configured time window into a struct,
    /// with true when a row is found. Exceptions raised before the reader runs propagate to the
    /// caller, since the outer try has only a finally; errors while reading are logged and give
    /// false.
    /// </summary>
    public static bool CheckWinner(long AccountId, out TYPE_SITE_JACKPOT_WINNER SiteJackpotWinnerInfo) {

      // It MUST be loaded in every call.
      SiteJackpotWinnerInfo = new TYPE_SITE_JACKPOT_WINNER();
      DB_TRX _db_trx;
      String _sql_str;
      String _sql_account;
      SqlCommand _sql_cmd;
      SqlDataReader _reader;

      int _time_period;

      _db_trx = new DB_TRX();

      try
      {
        SqlTransaction _sql_trx = _db_trx.SqlTransaction;
        // Window length in minutes, with a default of 60; 5 and 999999 are passed to GeneralParam
        // as the bounds.
        _time_period = GeneralParam.GetInt32("Cashier.HandPays", "TimePeriod", 60, 5, 999999);

        _sql_cmd = new SqlCommand("", _sql_trx.Connection, _sql_trx);
        _sql_account = "";
        // With AccountId 0 no account filter is added, so the newest site jackpot of any account
        // is returned.
        if (AccountId != 0)
        {
          _sql_account = "    AND   HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID        = @pAccountId ";
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
        }

        // The scalar subqueries fetch the terminal provider, terminal name and holder name, and
        // ISNULL makes absent values '' or 0, so the typed getters below never meet a database
        // null for those columns.
        _sql_str = " SELECT   TOP 1 HP_AMOUNT "
                 + "         , HP_DATETIME "
                 + "         , ISNULL ((SELECT TE_PROVIDER_ID FROM TERMINALS WHERE TE_TERMINAL_ID = HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID), '') AS TE_PROVIDER_ID "
                 + "         , ISNULL (HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID, 0) "
                 + "         , ISNULL ((SELECT TE_NAME FROM TERMINALS WHERE TE_TERMINAL_ID = HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID), '') AS TE_NAME "
                 + "         , ISNULL (HP_SITE_JACKPOT_INDEX, 0) "
                 + "         , ISNULL (HP_SITE_JACKPOT_NAME, '') "
                 + "         , ISNULL (HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID, 0) "
                 + "         , ISNULL ((SELECT AC_HOLDER_NAME FROM ACCOUNTS WHERE AC_ACCOUNT_ID = HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID), '') AS AC_HOLDER_NAME "
                 + "         , HP_MOVEMENT_ID "
                 + "    FROM   HANDPAYS "
                 + "   WHERE ";

        // In automatic payment mode a jackpot still counts while it is unpaid or not yet notified,
        // so an automatically paid award can still be shown once; in any other mode only unpaid
        // awards (no movement id) are returned.
        if (Handpays.SiteJackpotPaymentMode == HANDPAY_PAYMENT_MODE.AUTOMATIC)
        {
          _sql_str += " ( HP_MOVEMENT_ID IS NULL OR HP_SITE_JACKPOT_NOTIFIED = 0 ) ";
        }
        else
        {
          _sql_str += " HP_MOVEMENT_ID IS NULL ";
        }

        // DATEADD with the negated parameter keeps rows from the last @pTimePeriod minutes; with
        // 60, a handpay recorded 61 minutes ago is skipped.
        _sql_str += "    AND   HP_DATETIME    >= DATEADD (MINUTE, -@pTimePeriod, GETDATE())"
                 + "     AND   HP_TYPE        = @pTypeSiteJackpot "
                 + _sql_account
                 + " ORDER BY HP_DATETIME DESC ";

        _sql_cmd.CommandText = _sql_str;
        _sql_cmd.Connection = _sql_trx.Connection;
        _sql_cmd.Transaction = _sql_trx;
        _sql_cmd.Parameters.Add("@pTimePeriod", SqlDbType.Int).Value = _time_period;
        // The ordinal reads below rely on the column order of the SELECT; adding or moving a
        // column there means changing these indexes too.
        _sql_cmd.Parameters.Add("@pTypeSiteJackpot", SqlDbType.Int).Value = HANDPAY_TYPE.SITE_JACKPOT;

        _reader = null;
        try
        {
          _reader = _sql_cmd.ExecuteReader();

          // Only the first row is read, which with TOP 1 and ORDER BY HP_DATETIME DESC is the most
          // recent match.
          if (_reader.Read())
          {
            SiteJackpotWinnerInfo.amount = _reader.GetDecimal(0);
            SiteJackpotWinnerInfo.awarded_date = _reader.GetDateTime(1);
            SiteJackpotWinnerInfo.awarded_on_provider_name = _reader.GetString(2);
            SiteJackpotWinnerInfo.awarded_on_terminal_id = _reader.GetInt32(3);
            SiteJackpotWinnerInfo.awarded_on_terminal_name = _reader.GetString(4);
            SiteJackpotWinnerInfo.jackpot_index = _reader.GetInt32(5);
            SiteJackpotWinnerInfo.jackpot_name = _reader.GetString(6);
            SiteJackpotWinnerInfo.awarded_to_account_id = _reader.GetInt64(7);
            SiteJackpotWinnerInfo.awarded_to_account_name = _reader.GetString(8);
            // The movement id is the only column read without ISNULL; a non-null movement id marks
            // the jackpot as paid.
            SiteJackpotWinnerInfo.paid = !_reader.IsDBNull(9);

            return true;
          }
        }
        catch (Exception _ex)
        {
          Log.Exception(_ex);
        }
        finally
        {
          // The reader is closed in finally so the connection is free before the outer finally
          // disposes the transaction.
          if (_reader != null)
          {
            _reader.Close();
            _reader.Dispose();
            _reader = null;
          }
        }
      }
      finally
      {

        // The method only reads, and the transaction is disposed without a Commit.
        if (_db_trx != null)
        {
          _db_trx.Dispose();
        }
      }

      return false;
    }

    /// <summary>
    /// Opens its own transaction around the three-argument overload and commits only when that
    /// overload reports exactly one updated row; any other result returns false without Commit.
    /// </summary>
    public static bool UpdateJackpotNotifiedStatus(TYPE_SITE_JACKPOT_WINNER JackpotWinnerInfo, SITE_JACKPOT_NOTIFICATION_STATUS NotifyStatus)
    {
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (UpdateJackpotNotifiedStatus(JackpotWinnerInfo, NotifyStatus, _db_trx.SqlTransaction))
          {
            _db_trx.Commit();

            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Sets the notification flag on the handpay row that matches the winner struct, normally one
    /// returned by CheckWinner, running on the caller's transaction. Returns true only when exactly
    /// one row changed. Zero rows, several rows or an exception all give false, so the caller can
    /// skip its commit.
    /// </summary>
    public static bool UpdateJackpotNotifiedStatus(TYPE_SITE_JACKPOT_WINNER JackpotWinnerInfo, SITE_JACKPOT_NOTIFICATION_STATUS NotifyStatus, SqlTransaction Trx)
    {
      StringBuilder _sb_sql;
      int _num_rows_updated;

      try
      {
        _sb_sql = new StringBuilder();

        _sb_sql.AppendLine(" UPDATE   HANDPAYS                                              ");
        _sb_sql.AppendLine("    SET   HP_SITE_JACKPOT_NOTIFIED  = @pNotified                ");

        // No key column is used: the row is found by terminal, date, amount, type and account, so
        // these struct fields must still hold the values read from the database.
        _sb_sql.AppendLine("  WHERE   HP_SITE_JACKPOT_AWARDED_ON_TERMINAL_ID = @pTerminalId ");
        _sb_sql.AppendLine("    AND   HP_DATETIME               = @pDateTime                ");
        _sb_sql.AppendLine("    AND   HP_AMOUNT                 = @pAmount                  ");
        _sb_sql.AppendLine("    AND   HP_TYPE                   = @pSiteJackpotType         ");
        _sb_sql.AppendLine("    AND   HP_SITE_JACKPOT_AWARDED_TO_ACCOUNT_ID = @pAccountId   ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb_sql.ToString(), Trx.Connection, Trx))
        {
          // The enum is cast to Int32 and sent as a bit, so the status values must be 0 or 1 for
          // the column to take them.
          _sql_cmd.Parameters.Add("@pNotified", SqlDbType.Bit).Value = (Int32)NotifyStatus;
          _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.Int).Value = JackpotWinnerInfo.awarded_on_terminal_id;
          _sql_cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = JackpotWinnerInfo.awarded_date;
          // The amount goes through its SqlMoney form so it compares with the money column at the
          // same precision it was read with.
          _sql_cmd.Parameters.Add("@pAmount", SqlDbType.Money).Value = JackpotWinnerInfo.amount.SqlMoney;
          _sql_cmd.Parameters.Add("@pSiteJackpotType", SqlDbType.BigInt).Value = HANDPAY_TYPE.SITE_JACKPOT;
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = JackpotWinnerInfo.awarded_to_account_id;

          _num_rows_updated = _sql_cmd.ExecuteNonQuery();

          // The exact-one check guards against touching several identical handpays, or none if the
          // row changed since it was read.
          return (_num_rows_updated == 1);
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // UpdateJackpotNotifiedStatus

    /// <summary>
    /// Ends a play session by hand through MultiPromos.Trx_OnEndCardSession inside a new
    /// transaction. It commits, and then flags bucket data as available, only when that call
    /// succeeds; a failure logs the returned message and returns false. Exceptions are logged and
    /// also give false.
    /// </summary>
    public static bool DB_PlaySessionCloseManually(Int64 AccountId, Int64 CurrentPlaySessionId
                                                 , decimal CurrentPlaySessionFinalBalance
                                                 , Int32 CurrentTerminalId
                                                 , String CurrentTerminalName
                                                 , TerminalTypes CurrentTerminalType
                                                 , String CashierOrGUIName, Boolean SelectedByUser
                                                 , Currency NewBalance, String CloseSessionComment)
    {
      MultiPromos.EndSessionInput _input;
      MultiPromos.EndSessionOutput _output;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _input = new MultiPromos.EndSessionInput();
          _input.MovementType = MovementType.ManualEndSession;
          _input.CashierName = CashierOrGUIName;
          _input.AccountId = AccountId;
          _input.PlaySessionId = CurrentPlaySessionId;
          // The flag tells the end-session logic whether the balance below came from a user choice
          // after a balance mismatch.
          _input.FinalBalanceSelectedByUserAfterMismatch = SelectedByUser;
          _input.CloseSessionComment = CloseSessionComment;

          // When the user picked a balance, NewBalance is used as the machine balance; otherwise
          // the session's stored final balance is used and NewBalance is ignored.
          if (SelectedByUser)
          {
            _input.BalanceFromGM = NewBalance;
          }
          else
          {
            _input.BalanceFromGM = CurrentPlaySessionFinalBalance;
          }

          // Marks the input as carrying meters, so the end-session logic takes the balance given
          // here as the machine-reported one.
          _input.HasMeters = true;

          if (!MultiPromos.Trx_OnEndCardSession(CurrentTerminalId,
                                                CurrentTerminalType,
                                                CurrentTerminalName,
                                                _input,
                                                out _output,
                                                _db_trx.SqlTransaction))
          {
            Log.Error(_output.Message);

            return false;
          }

          // Commit comes before the bucket notification, so the flag is only raised once the
          // closed session is stored.
          _db_trx.Commit();
          BucketsUpdate.SetDataAvailable();

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Builds the caption shown before a holder document number. For ID0, or when no identification
    /// name exists, the generic document caption is put in front; e.g. an empty name gives just the
    /// trimmed caption followed by ": ". Other types give their own name plus ": ".
    /// </summary>
    public static String GetLabelDocument(ACCOUNT_HOLDER_ID_TYPE HolderIdType)
    {
      string _label = IdentificationTypes.GetIdentificationName(HolderIdType);
      if (HolderIdType == ACCOUNT_HOLDER_ID_TYPE.ID0 || string.IsNullOrEmpty(_label))
      {
        _label = Resource.String("STR_FRM_PLAYER_EDIT_TYPE_DOCUMENT") + " " + _label;
      }
      // Trim removes the trailing space left when _label was empty before the prefix was added.
      return _label.Trim() + ": ";
    }

    /// <summary>
    /// Check if all Antimoneylaundry required data has been filled in.
    /// </summary>
    /// <param name="CardInfo">Customer data</param>
    public static Boolean AreAntiMoneyLaunderingFieldsCompleted(CardData CardInfo)
    {
      ENUM_CARDDATA_FIELD _incompleted_field;

      // Account-level fields are checked first and the first empty field found is logged by its
      // enum name.
      if (new RequiredData(PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_ACCOUNT).IsAnyEmpty(CardInfo, out _incompleted_field))
      {
        Log.Error(String.Format("AreAntiMoneyLaunderingFieldsCompleted. Incompleted field:[{0}].",
                                _incompleted_field.ToString()));

        return false;
      }

      // Beneficiary fields are checked only when the holder has a beneficiary; otherwise a blank
      // beneficiary section does not block completion.
      if (CardInfo.PlayerTracking.HolderHasBeneficiary)
      {
        if (new RequiredData(PLAYER_DATA_TO_CHECK.ANTIMONEYLAUNDERING_BENEFICIARY).IsAnyEmpty(CardInfo, out _incompleted_field))
        {
          Log.Error(String.Format("AreAntiMoneyLaunderingFieldsCompleted. Incompleted field:[{0}].",
                                  _incompleted_field.ToString()));

          return false;
        }
      }
      return true;
    } // AreAntiMoneyLaunderingFieldsCompleted

    /// <summary>
    /// Links a card's track data to an id of the given card type through the LinkCard stored
    /// procedure on the caller's transaction. The caller owns commit and rollback; errors are
    /// logged and give false, and any other outcome of the procedure gives true.
    /// </summary>
    public static Boolean DB_LinkCard(String CardNumber, WCP_CardTypes CardType, Int32 UserId, SqlTransaction SqlTrx)
    {
      try
      {
        using (SqlCommand _cmd = new SqlCommand("LinkCard", SqlTrx.Connection, SqlTrx))
        {
          _cmd.CommandType = CommandType.StoredProcedure;

          // The track data is sent as NVarChar(50), so longer card numbers are cut to that size by
          // the parameter.
          _cmd.Parameters.Add("@pExternalTrackData", SqlDbType.NVarChar, 50).Value = CardNumber;
          _cmd.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = CardType;
          _cmd.Parameters.Add("@pLinkedId", SqlDbType.Int).Value = UserId;

          _cmd.ExecuteNonQuery();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }

      return true;
    } // DB_LinkCard

    /// <summary>
    /// Reads the player card track data linked to an account and returns true only when
    /// Misc.IsCardC2Go accepts it. If a card is found but is not of that kind, TrackData still
    /// holds the trimmed value while the result is false.
    /// </summary>
    public static Boolean GetTrackDataC2Go(Int64 AccountId, out String TrackData, SqlTransaction _sqlTran)
    {
      TrackData = String.Empty;

      try
      {
        StringBuilder _sb;
        object _obj;
        _sb = new StringBuilder();

        _sb.AppendLine("  SELECT   CA_TRACKDATA                   ");
        _sb.AppendLine("    FROM   CARDS                          ");
        _sb.AppendLine("   WHERE   CA_LINKED_ID   = @pAccountId   ");
        _sb.AppendLine("     AND   CA_LINKED_TYPE = @pLinkedType  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _sqlTran.Connection, _sqlTran))
        {
          _cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
          _cmd.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = WCP_CardTypes.CARD_TYPE_PLAYER;

          // ExecuteScalar gives the first column of the first row only, so with several linked
          // player cards just one is examined.
          _obj = _cmd.ExecuteScalar();
          // No row, a database null and an empty string all count as no card, and TrackData stays
          // String.Empty.
          if (_obj == null || _obj == DBNull.Value || _obj.ToString() == String.Empty)
          {
            return false;
          }

          TrackData = _obj.ToString().Trim();
        }

        if (Misc.IsCardC2Go(TrackData))
        {
          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // GetTrackDataC2Go

    /// <summary>
    /// Overload for names without a middle name; it forwards an empty middle name.
    /// </summary>
    public static String FormatFullName(FULL_NAME_TYPE FullNameType, String Name, String LastName1, String LastName2)
    {
      return FormatFullName(FullNameType, Name, String.Empty, LastName1, LastName2);
    } // FormatFullName

    public static String FormatFullName(FULL_NAME_TYPE FullNameType, String Name, String MiddleName, String LastName1, String LastName2)
    {
      // The general parameter dictionary is passed so the shared formatter can read its settings
      // from it.
      return SharedFunctions.FormatFullName(FullNameType, Name, MiddleName, LastName1, LastName2, GeneralParam.GetDictionary());
    } // FormatFullName

    /// <summary>
    /// Compares the age from Misc.CalculateAge with the Cashier.LegalAge setting, which defaults to
    /// 0. The minimum is returned through LegalAge so callers can show it; e.g. with LegalAge 18 an
    /// age of 17 gives false.
    /// </summary>
    public static Boolean IsValidBirthdate(DateTime BirthDate, out Int32 LegalAge)
    {
      Int32 _age;

      LegalAge = GeneralParam.GetInt32("Cashier", "LegalAge", 0);
      _age = Misc.CalculateAge(BirthDate);

      return _age >= LegalAge;
    } // IsValidBirthdate

    /// <summary>
    /// Returns true when the holder is at least 13 whole years old on the wedding date.
    /// </summary>
    public static Boolean IsValidWeddingdate(DateTime BirthDate, DateTime WeddingDate)
    {
      // In case of leap year
      if (BirthDate.Day == 29 && BirthDate.Month == 2)
      {
        // Moving a 29 February birthday to the 28th keeps the DateTime built below valid when the
        // wedding year has no 29 February; without it that constructor throws.
        BirthDate = BirthDate.AddDays(-1);
      }

      // Calculate age in years
      int _age_years = WeddingDate.Year - BirthDate.Year;

      // Anniversary date of birthdate in year of wedding date 
      DateTime _birthdate_anniversary_year = new DateTime(WeddingDate.Year, BirthDate.Month, BirthDate.Day);

      // If the birthday date anniversary is later than the wedding date
      if (_birthdate_anniversary_year > WeddingDate)
      {
        // The birthday has not yet come round in the wedding year, so one year is taken off.
        // Example: born on 10 May and married thirteen calendar years later on 9 May gives 13 - 1
        // = 12, which fails the check.
        _age_years--;
      }

      return _age_years >= 13;
    }

    /// <summary>
    /// validate unique Document
    /// </summary>
    /// <returns>
    /// true: Document already exists
    /// false: doesn't exists
    /// </returns>
    public static Boolean CheckIdAlreadyExists(String DocumentId, Int64 AccountId, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      Int32 _num_exists;

      // A null or empty document never counts as a duplicate, and no query runs.
      if (String.IsNullOrEmpty(DocumentId))
      {
        return false;
      }

      try
      {
        // The document is encrypted on the server with the account id, holder type and number
        // before comparing with AC_HOLDER_ID, and the caller's own account is left out so editing
        // an account does not match itself.
        string _sql = @" SELECT   COUNT(*)    
                            FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))   WHERE   AC_HOLDER_ID = dbo.EncryptDocumentNumber(@pAccountId, @pHolderIdType, @pDocumentId)               AND   AC_HOLDER_ID_TYPE = @pHolderIdType        AND   AC_ACCOUNT_ID <> @pAccountId          ";
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.NVarChar, 50).Value = DocumentId;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = IdType;

            _num_exists = (Int32)_sql_cmd.ExecuteScalar();
          }
        }

        // Any exception is logged and yields false, which callers read the same as "not found".
        return (_num_exists > 0);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckIdAlreadyExists


    /// <summary>
    /// validate unique SSN
    /// </summary>
    /// <returns>
    /// true: SSN already exists
    /// false: doesn't exists
    /// </returns>
    public static Boolean CheckSSNAlreadyExists(String SSN, Nullable<Int64> AccountId)
    {

      // Build Query dynamically depending on param AccountId - New account or Account Edit
      StringBuilder _sb;
      Int32 _num_exists;

      _sb = new StringBuilder();

      // A null or empty SSN returns false before any database access.
      if (String.IsNullOrEmpty(SSN))
      {
        return false;
      }

      try
      {
        _sb.AppendLine("  SELECT   COUNT(*)                                  ");
        _sb.AppendLine("    FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))     ");
        _sb.AppendLine("    WHERE   AC_HOLDER_SSN = @pSSN                    ");

        // A null AccountId (new account) searches all accounts; a value leaves that account out of
        // the count so editing an account does not match itself.
        if (AccountId.HasValue)
        {
          _sb.AppendLine("    AND   AC_ACCOUNT_ID <> @pAccountId               ");
        }
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pSSN", SqlDbType.NVarChar, 50).Value = SSN;

            // The parameter is added only when the matching condition was added to the SQL above.
            if (AccountId.HasValue)
            {
              _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId.Value;
            }
            _num_exists = (Int32)_sql_cmd.ExecuteScalar();
          }
        }

        return (_num_exists > 0);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // CheckSSNAlreadyExists

    /// <summary>
    /// Gets the list of ids of the account that matches with the C# parameters in Database.
    /// </summary>
    public static Boolean GetAccountIDsFromPersonalData(String Name, String LastName, Nullable<DateTime> BirthDate, out DataTable Dt)
    {
      // Dt is always a new table, so callers get an empty table, not null, on every false return.
      Dt = new DataTable();
      StringBuilder _sb;
      List<String> _where_conditions;

      _sb = new StringBuilder();
      _where_conditions = new List<string>();

      // Name is matched against ac_holder_name3 and LastName against ac_holder_name1; each
      // criterion is added only when supplied.
      if (!String.IsNullOrEmpty(Name))
        _where_conditions.Add("   ac_holder_name3 = @pName");

      if (!String.IsNullOrEmpty(LastName))
        _where_conditions.Add("   ac_holder_name1 = @pLastName");

      if (BirthDate.HasValue)
        _where_conditions.Add("   ac_holder_birth_date = @birthDate");

      // At least two of the three criteria are required; e.g. only a name returns false without
      // querying, while a name plus a birth date searches on both.
      if (_where_conditions.Count < 2)
        return false;

      try
      {
        _sb.AppendLine("  SELECT   ac_account_id                          ");
        _sb.AppendLine("    FROM   accounts WITH(INDEX(IX_AC_HOLDER_ID))  ");

        if (_where_conditions.Count > 0)
        {
          // Conditions are joined with AND, so an account must match every criterion given.
          _sb.AppendLine("  WHERE " + String.Join(Environment.NewLine + " AND ", _where_conditions.ToArray()));
        }

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            if (!String.IsNullOrEmpty(Name))
              _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;

            if (!String.IsNullOrEmpty(LastName))
              _sql_cmd.Parameters.Add("@pLastName", SqlDbType.NVarChar).Value = LastName;

            // The birth date is sent as SqlDbType.Date so only the date part is compared.
            if (BirthDate.HasValue)
              _sql_cmd.Parameters.Add("@birthDate", SqlDbType.Date).Value = BirthDate;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(Dt);
            }
          }
        }
        // True only when at least one account id was found; a database error is logged and gives
        // false with an empty or partly filled table.
        if (Dt.Rows.Count > 0)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }



    /// <summary>
    /// Gets the list of ids of the account that matches with the parameter Document in Database.
    /// </summary>
    public static Boolean GetAccountIDsFromDocument(int IdType, String DocumentId, out DataTable Dt)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();
      // Dt is created before the empty check, so callers receive an empty table even on the early
      // return.
      Dt = new DataTable();

      if (String.IsNullOrEmpty(DocumentId))
      {
        return false;
      }

      try
      {
        // Collects account ids from two sources, customer record details and account holder ids,
        // for the given type and document; UNION ALL keeps both lists and the outer DISTINCT
        // removes ids found in both.
        _sb.AppendLine("SELECT DISTINCT ac_account_id                                                                               ");
        _sb.AppendLine("           FROM  (                                                                                          ");
        _sb.AppendLine("                  SELECT   cur_customer_id AS ac_account_id                                                 ");
        _sb.AppendLine("                    FROM   customer_record_details                                                          ");
        _sb.AppendLine("                    JOIN   customer_records                                                                 ");
        _sb.AppendLine("                      ON  (cur_record_id = curd_record_id)                                                  ");
        _sb.AppendLine("                   WHERE   curd_data = dbo.DecryptDocumentNumber(DEFAULT, @pHolderIdType, @pDocumentId)     ");
        // The detail type stored in customer records is derived from the holder id type with the
        // offset written in the query.
        _sb.AppendLine("                     AND   curd_type = 6000 + @pHolderIdType                                                ");
        _sb.AppendLine("               UNION ALL                                                                                    ");
        _sb.AppendLine("                  SELECT   ac_account_id                                                                    ");
        _sb.AppendLine("                    FROM   accounts WITH(INDEX(IX_AC_HOLDER_ID))                                            ");
        _sb.AppendLine("                   WHERE   ac_holder_id_type = @pHolderIdType                                               ");
        _sb.AppendLine("                     AND   ac_holder_id = dbo.DecryptDocumentNumber(DEFAULT, @pHolderIdType, @pDocumentId)  ");
        _sb.AppendLine("                 ) AS t                                                                                     ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.NVarChar, 50).Value = DocumentId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = IdType;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(Dt);
            }
          }
        }
        if (Dt.Rows.Count > 0)
        {
          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetAccountIDsFromDocument

    /// <summary>
    /// Gets the list of ids of the account that matches with the parameter Document in Database, and returns the list of account ids
    /// </summary>
    public static Int64[] GetDuplicateDocumentAccountsIds(String DocumentId, Int64 AccountId, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      // Returns the ids of other accounts holding the same document number and type. A null or
      // empty document, and any database error, yield an empty array rather than null.
      List<Int64> _account_ids = new List<Int64>();

      if (String.IsNullOrEmpty(DocumentId))
      {
        return _account_ids.ToArray();
      }

      try
      {
        // Unlike CheckIdAlreadyExists, the server-side encryption here receives DEFAULT instead of
        // the account id, while the caller's own account is still left out of the result.
        String _sql = @" SELECT   AC_ACCOUNT_ID    
                            FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))   WHERE   AC_HOLDER_ID = dbo.EncryptDocumentNumber(DEFAULT, @pHolderIdType, @pDocumentId)               AND   AC_HOLDER_ID_TYPE = @pHolderIdType        AND   AC_ACCOUNT_ID <> @pAccountId          ";
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.NVarChar, 50).Value = DocumentId;
            _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = AccountId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = IdType;

            // Ids are read in whatever order the server returns them; no ORDER BY is given.
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _account_ids.Add(_sql_reader.GetInt64(0));
              }
            }
          }
        }

        return _account_ids.ToArray();
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _account_ids.ToArray();
    }

    /// <summary>
    /// Gets the list of accounds Ids with emails that are not validated
    /// </summary>
    public static List<Int64> GetAccountIDsWithNotValidatedEmails()
    {
      // Collects every account whose email validation status differs from the value in the query.
      List<Int64> _account_ids = new List<Int64>();

      string _sql = @" SELECT AC_ACCOUNT_ID                        
                        FROM   ACCOUNTS WITH(INDEX(IX_AC_HOLDER_ID))
                        WHERE  AC_HOLDER_EMAIL_VALIDATION_STATUS <> 23 ";
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql, _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
            {
              while (_sql_reader.Read())
              {
                _account_ids.Add(Convert.ToInt64(_sql_reader["AC_ACCOUNT_ID"]));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // This method rethrows after logging, so unlike the other lookups here the caller sees
        // database errors as exceptions.
        throw;
      }
      return _account_ids;
    }

    /// <summary>
    ///  duplicate accounts
    /// </summary>
    public static Boolean CheckDuplicateAccounts(CardData CardData,
                                                 out String Message,
                                                 out Boolean Allow,
                                                 Boolean _bSave = false)
    {
      // Opens a transaction only for the duration of the check and disposes it after; nothing is
      // committed, since the check only reads.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return CheckDuplicateAccounts(CardData, out Message, out Allow, _db_trx.SqlTransaction, _bSave);
      }
    } // CheckDuplicateAccounts

    /// <summary>
    ///  duplicate accounts
    /// </summary>
    public static Boolean CheckDuplicateAccounts(CardData CardData,
                                                 out String Message,
                                                 out Boolean Allow,
                                                 SqlTransaction SqlTrx,
                                                 Boolean _bSave = false)
    {
      // Counts other accounts that share every holder field configured as unique and builds a
      // readable list of those values for the message. Returns true with Allow true and an empty
      // message when there is no duplicate or no field is configured. With duplicates it returns
      // false, and Allow depends on Account.AllowDuplicate. A database error returns true with
      // Allow true and an error message.
      StringBuilder _sb;
      StringBuilder _sb_info;
      Int32 _num_dup;
      Object _obj;

      _sb = new StringBuilder();
      _sb_info = new StringBuilder();
      _num_dup = 0;

      try
      {
        // Check there are another AccountId different from the one we are checking

        using (SqlCommand _sql_cmd = new SqlCommand(String.Empty, SqlTrx.Connection, SqlTrx))
        {
          _sb.AppendLine(" SELECT   COUNT (AC_ACCOUNT_ID) ");
          _sb.AppendLine("   FROM   ACCOUNTS ");
          // Excluding the account being checked stops an edited account from being reported as a
          // duplicate of itself.
          _sb.AppendLine(" WHERE AC_ACCOUNT_ID <> @pAccountId ");

          // This parameter is always present, so the count check further down needs more than one
          // parameter to know that at least one unique field was added.
          _sql_cmd.Parameters.Add("@pAccountId", SqlDbType.BigInt).Value = CardData.AccountId;

          // Each configured unique field adds an AND condition, its parameter and one line of the
          // message; fields not configured are left out of both.
          if (IsUniqueField("Name3"))
          {
            _sb.AppendLine(" AND AC_HOLDER_NAME3 = @pHolderName3 ");
            _sql_cmd.Parameters.Add("@pHolderName3", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName3;
            _sb_info.AppendLine("-" + Resource.String("STR_FRM_ACCOUNT_USER_EDIT_NAME") + ": " + CardData.PlayerTracking.HolderName3);
          }

          if (IsUniqueField("Name4"))
          {
            _sb.AppendLine(" AND AC_HOLDER_NAME4 = @pHolderName4 ");
            _sql_cmd.Parameters.Add("@pHolderName4", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName4;
            _sb_info.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_NAME4") + ": " + CardData.PlayerTracking.HolderName4);
          }

          if (IsUniqueField("Name1"))
          {
            _sb.AppendLine(" AND AC_HOLDER_NAME1 = @pHolderName1 ");
            _sql_cmd.Parameters.Add("@pHolderName1", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName1;
            _sb_info.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME1") + ": "
                                    + CardData.PlayerTracking.HolderName1);
          }

          if (IsUniqueField("Name2"))
          {
            _sb.AppendLine(" AND AC_HOLDER_NAME2 = @pHolderName2 ");
            _sql_cmd.Parameters.Add("@pHolderName2", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderName2;
            _sb_info.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_LAST_NAME2") + ": "
                                    + CardData.PlayerTracking.HolderName2);
          }

          if (IsUniqueField("BirthDate"))
          {
            _sb.AppendLine(" AND AC_HOLDER_BIRTH_DATE = @pHolderBirthDate ");

            // A missing birth date, kept as DateTime.MinValue, is sent as a database null, while
            // the message still shows MinValue's short date text.
            if (CardData.PlayerTracking.HolderBirthDate == DateTime.MinValue)
            {
              _sql_cmd.Parameters.Add("@pHolderBirthDate", SqlDbType.DateTime).Value = DBNull.Value;
            }
            else
            {
              _sql_cmd.Parameters.Add("@pHolderBirthDate", SqlDbType.DateTime).Value = CardData.PlayerTracking.HolderBirthDate;
            }

            _sb_info.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_BIRTH_DATE") + ": "
                                    + CardData.PlayerTracking.HolderBirthDate.ToShortDateString());
          }

          if (IsUniqueField("Gender"))
          {
            _sb.AppendLine(" AND AC_HOLDER_GENDER = @pHolderGender ");
            _sql_cmd.Parameters.Add("@pHolderGender", SqlDbType.Int).Value = CardData.PlayerTracking.HolderGender;

            _sb_info.Append("-" + Resource.String("STR_UC_PLAYER_TRACK_GENDER") + ": ");
            // Only gender value 1 is shown as male; any other value is shown with the female label
            // in the message.
            if (CardData.PlayerTracking.HolderGender == 1)
            {
              _sb_info.AppendLine(Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE"));
            }
            else
            {
              _sb_info.AppendLine(Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE"));
            }
          }

          if (IsUniqueField("Document"))
          {
            // The document matches only when both the encrypted number and the id type match, so
            // the same number under another type is not a duplicate.
            _sb.AppendLine(" AND (AC_HOLDER_ID = dbo.EncryptDocumentNumber(DEFAULT, @pHolderIdType, @pHolderId) AND AC_HOLDER_ID_TYPE = @pHolderIdType) ");
            _sql_cmd.Parameters.Add("@pHolderId", SqlDbType.NVarChar, 50).Value = CardData.PlayerTracking.HolderId;
            _sql_cmd.Parameters.Add("@pHolderIdType", SqlDbType.Int).Value = CardData.PlayerTracking.HolderIdType;
            _sb_info.AppendLine("-" + Resource.String("STR_FRM_PLAYER_EDIT_DOCUMENT") + ": " + CardData.PlayerTracking.HolderId);
          }

          if (IsUniqueField("Phone1"))
          {
            _sb.AppendLine(" AND AC_HOLDER_PHONE_NUMBER_01 = @pHolderPhone1 ");
            _sql_cmd.Parameters.Add("@pHolderPhone1", SqlDbType.NVarChar, 20).Value = CardData.PlayerTracking.HolderPhone01;
            _sb_info.AppendLine("-" + Resource.String("STR_UC_PLAYER_TRACK_PHONE_01") + ": "
                                    + CardData.PlayerTracking.HolderPhone01);
          }

          // With only @pAccountId present no unique field is configured, so the query is skipped
          // and _num_dup stays 0; e.g. only Document configured gives three parameters and the
          // query runs.
          if (_sql_cmd.Parameters.Count > 1)
          {
            _sql_cmd.CommandText = _sb.ToString();
            _obj = _sql_cmd.ExecuteScalar();

            // A null or DBNull result is treated as no duplicates.
            if (_obj == null || _obj == DBNull.Value)
            {
              _num_dup = 0;
            }
            else
            {
              _num_dup = (Int32)_obj;
            }
          }
        }

        if (_num_dup == 0)
        {
          Message = "";
          Allow = true;

          return true;
        }

        // DUPLICATED DATA
        if (GeneralParam.GetBoolean("Account", "AllowDuplicate"))
        {
          Message = Resource.String("STR_DUPLICATE_ACCOUNTS_CONFIRMATION", _sb_info.ToString());
          // The resource text holds literal backslash-r-backslash-n sequences, which are turned
          // into real line breaks so the field list shows one field per line.
          Message = Message.Replace("\\r\\n", "\r\n");
          Allow = true;
        }
        else
        {
          Message = Resource.String("STR_DUPLICATE_ACCOUNTS_WARNING", _sb_info.ToString());
          Message = Message.Replace("\\r\\n", "\r\n");
          Allow = false;
        }

        return false;
      }
      catch (Exception ex)
      {
        // On a database error the check does not block the user: Allow stays true and the method
        // returns true, with a read-error message for display.
        Message = Resource.String("STR_APP_GEN_ERROR_DATABASE_ERROR_READING");
        Allow = true;

        Log.Exception(ex);
      }

      return true;
    } // CheckDuplicateAccounts
  } // CardData
} // WELVOLIA.Common
