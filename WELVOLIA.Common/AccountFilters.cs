/*
 * Searches account records through one stored procedure, either from a list of arguments or from
 * the current state of a filter object, and turns transfer-credit result codes into localized
 * messages. Both search paths build the same kind of EXEC text and open a DB_TRX. They bind the
 * values to a SqlCommand on that transaction's connection and fill a new DataTable through a
 * SqlDataAdapter. Exceptions are logged and not rethrown, so a failed search returns whatever the
 * table holds at that point. AccountFilters keeps its filter values in properties that are reset
 * on construction, and its date setters split a DateTime into separate year, month and day fields.
 */
namespace WELVOLIA.Common
{
  using Bralavia.Logger;
  using Bralavia.Constants.Localization;
  using System;
  using System.Data;
  using System.Text;
  using System.Data.SqlClient;
  using Bralavia.Constants.Legacy;
  using Bralavia.Database;
  using Bralavia.Enums;
  using Bralavia.Localization.Data.Types;

  public static class PlayerDataFields
  {
    public static DataTable GetPlayerData(String Name, String DocumentId, Int32 YearhBirthDate, Int32 MonthBirthDate, Int32 DayBirthDate, Int32 YearhWeddingDate, Int32 MonthWeddingDate, Int32 DayWeddingDate, Boolean OnlyVipAccount, String Phone, String Email, GENDER Gender)
    {
      DataTable _PlayerDataResult = new DataTable();

      StringBuilder _SearchQuery;
      _SearchQuery = new StringBuilder();
      // In T-SQL, values listed after EXEC procedure are matched by position, not by the variable
      // names. The order of these lines must therefore follow the procedure's declared parameter
      // order, and each @name here needs a matching Parameters.Add below.
      _SearchQuery.AppendLine("EXEC dbo.GetAccountsData @Name              ");
      _SearchQuery.AppendLine("                    ,    @DocumentID        ");
      _SearchQuery.AppendLine("                    ,    @YearBirthDate     ");
      _SearchQuery.AppendLine("                    ,    @MonthBirthDate    ");
      _SearchQuery.AppendLine("                    ,    @DayBirthDate      ");
      _SearchQuery.AppendLine("                    ,    @YearWeddingDate   ");
      _SearchQuery.AppendLine("                    ,    @MonthWeddingDate  ");
      _SearchQuery.AppendLine("                    ,    @DayWeddingDate    ");
      _SearchQuery.AppendLine("                    ,    @OnlyVipAccount    ");
      _SearchQuery.AppendLine("                    ,    @Phone             ");
      _SearchQuery.AppendLine("                    ,    @Email             ");
      _SearchQuery.AppendLine("                    ,    @Gender             ");

      try
      {
        using (DB_TRX _TracingTransaction = new DB_TRX())
        {
          // The command is given both the connection and the transaction of DB_TRX. ADO.NET
          // rejects a command on a connection with a pending transaction unless that transaction
          // is set on it.
          using (SqlCommand _SqlCommand = new SqlCommand(_SearchQuery.ToString(), _TracingTransaction.SqlTransaction.Connection, _TracingTransaction.SqlTransaction))
          {
            _SqlCommand.Parameters.Add("@Name", SqlDbType.NVarChar).Value = Name;
            _SqlCommand.Parameters.Add("@DocumentID", SqlDbType.NVarChar).Value = DocumentId;
            _SqlCommand.Parameters.Add("@YearBirthDate", SqlDbType.Int).Value = YearhBirthDate;
            _SqlCommand.Parameters.Add("@MonthBirthDate", SqlDbType.Int).Value = MonthBirthDate;
            _SqlCommand.Parameters.Add("@DayBirthDate", SqlDbType.Int).Value = DayBirthDate;
            _SqlCommand.Parameters.Add("@YearWeddingDate", SqlDbType.Int).Value = YearhWeddingDate;
            _SqlCommand.Parameters.Add("@MonthWeddingDate", SqlDbType.Int).Value = MonthWeddingDate;
            _SqlCommand.Parameters.Add("@DayWeddingDate", SqlDbType.Int).Value = DayWeddingDate;
            _SqlCommand.Parameters.Add("@OnlyVipAccount", SqlDbType.Bit).Value = OnlyVipAccount;
            _SqlCommand.Parameters.Add("@Phone", SqlDbType.NVarChar).Value = Phone;
            _SqlCommand.Parameters.Add("@Email", SqlDbType.NVarChar).Value = Email;
            // Gender is an enum assigned to an Int parameter, so its underlying numeric value is
            // sent.
            _SqlCommand.Parameters.Add("@Gender", SqlDbType.Int).Value = Gender;

            using (SqlDataAdapter _SqlDataAdapter = new SqlDataAdapter(_SqlCommand))
            {
              // Fill(DataTable) creates the columns from the first result set and adds its rows to
              // the table.
              _SqlDataAdapter.Fill(_PlayerDataResult);
            }
          }
        }
      }
      catch (Exception _Ex)
      {
        // Only the message is logged and the exception is swallowed, so a caller sees the table
        // returned below, empty if the failure came before any rows were read.
        Log.Error(_Ex.Message);
      }
      return _PlayerDataResult;
    }
  }

  public class AccountFilters
  {
    /// <summary>
    /// Calling ResetAllFilters here gives every filter a defined starting value before any property
    /// is set.
    /// </summary>
    public AccountFilters()
    {
      ResetAllFilters();
    }
    #region "Public Properties"

    public String FirstName { get; set; }

    public String LastName { get; set; }

    public String DocumentID { get; set; }

    public String PhoneNumber { get; set; }

    public String Email { get; set; }

    private Int32 m_BirthDateYear;
    public Int32 BirthDateYear
    {
      get { return m_BirthDateYear; }
      set { m_BirthDateYear = value; }
    }

    private Int32 m_BirthDateMonth;
    public Int32 BirthDateMonth
    {
      get { return m_BirthDateMonth; }
      set { m_BirthDateMonth = value; }
    }

    private Int32 m_BirthDateDay;
    public Int32 BirthDateDay
    {
      get { return m_BirthDateDay; }
      set { m_BirthDateDay = value; }
    }

    /// <summary>
    /// Write-only; it only updates the three birth date fields. For example, 1985-03-07 sets year
    /// 1985, month 3 and day 7. The fields can still be set one by one, so a partial date such as
    /// year 0, month 3, day 7 is possible.
    /// </summary>
    public DateTime BirthDate
    {
      set
      {
        m_BirthDateYear = value.Year;
        m_BirthDateMonth = value.Month;
        m_BirthDateDay = value.Day;
      }
    }

    private Int32 m_WeddingDateYear;
    private Int32 m_WeddingDateMonth;
    private Int32 m_WeddingDateDay;

    /// <summary>
    /// Same split as BirthDate, for the wedding date fields. It has no getter, so reading goes
    /// through the three Int32 properties below.
    /// </summary>
    public DateTime WeddingDate
    {
      set
      {
        m_WeddingDateYear = value.Year;
        m_WeddingDateMonth = value.Month;
        m_WeddingDateDay = value.Day;
      }
    }

    public Int32 WeddingDateYear
    {
      get { return m_WeddingDateYear; }
      set { m_WeddingDateYear = value; }
    }

    public Int32 WeddingDateMonth
    {
      get { return m_WeddingDateMonth; }
      set { m_WeddingDateMonth = value; }
    }

    public Int32 WeddingDateDay
    {
      get { return m_WeddingDateDay; }
      set { m_WeddingDateDay = value; }
    }

    public Boolean OnlyVipAccount { get; set; }

    public GENDER Gender  { get; set; }

    #endregion


    /// <summary>
    /// Strings are set to empty rather than null. A parameter whose Value is null is left out of
    /// the command rather than sent as DBNull, so empty strings keep every string parameter
    /// supplied. Numeric fields go to 0, the VIP flag to false and Gender to GENDER.UNKNOWN.
    /// </summary>
    public void ResetAllFilters()
    {
      this.FirstName = "";
      this.LastName = "";
      this.DocumentID = "";
      this.PhoneNumber = "";
      this.Email = "";
      this.BirthDateYear = 0;
      this.BirthDateMonth = 0;
      this.BirthDateDay = 0;
      this.WeddingDateYear = 0;
      this.WeddingDateMonth = 0;
      this.WeddingDateDay = 0;
      this.OnlyVipAccount = false;
      this.Gender = GENDER.UNKNOWN;
    }

    /// <summary>
    /// Reads the property values at the moment of the call, so filters changed between two calls
    /// give different searches on the same object. The query building, transaction and error
    /// handling are the same as in PlayerDataFields.GetPlayerData.
    /// </summary>
    public DataTable GetPlayerData()
    {
      DataTable _PlayerDataResult = new DataTable();

      StringBuilder _SearchQuery;
      _SearchQuery = new StringBuilder();


      // Positional EXEC again: FirstName and LastName take the first two places, and the rest
      // follow the same order as the static search.
      _SearchQuery.AppendLine("EXEC dbo.GetAccountsData @FirstName         ");
      _SearchQuery.AppendLine("                    ,    @LastName          ");
      _SearchQuery.AppendLine("                    ,    @DocumentID        ");
      _SearchQuery.AppendLine("                    ,    @YearBirthDate     ");
      _SearchQuery.AppendLine("                    ,    @MonthBirthDate    ");
      _SearchQuery.AppendLine("                    ,    @DayBirthDate      ");
      _SearchQuery.AppendLine("                    ,    @YearWeddingDate   ");
      _SearchQuery.AppendLine("                    ,    @MonthWeddingDate  ");
      _SearchQuery.AppendLine("                    ,    @DayWeddingDate    ");
      _SearchQuery.AppendLine("                    ,    @OnlyVipAccount    ");
      _SearchQuery.AppendLine("                    ,    @Phone             ");
      _SearchQuery.AppendLine("                    ,    @Email             ");
      _SearchQuery.AppendLine("                    ,    @Gender             ");


      try
      {

        using (DB_TRX _TracingTransaction = new DB_TRX())
        {

          using (SqlCommand _SqlCommand = new SqlCommand(_SearchQuery.ToString(), _TracingTransaction.SqlTransaction.Connection, _TracingTransaction.SqlTransaction))
          {
            _SqlCommand.Parameters.Add("@FirstName", SqlDbType.NVarChar).Value = this.FirstName;
            _SqlCommand.Parameters.Add("@LastName", SqlDbType.NVarChar).Value = this.LastName;
            _SqlCommand.Parameters.Add("@DocumentID", SqlDbType.NVarChar).Value = this.DocumentID;
            _SqlCommand.Parameters.Add("@YearBirthDate", SqlDbType.Int).Value = this.BirthDateYear;
            _SqlCommand.Parameters.Add("@MonthBirthDate", SqlDbType.Int).Value = this.BirthDateMonth;
            _SqlCommand.Parameters.Add("@DayBirthDate", SqlDbType.Int).Value = this.BirthDateDay;
            _SqlCommand.Parameters.Add("@YearWeddingDate", SqlDbType.Int).Value = this.WeddingDateYear;
            _SqlCommand.Parameters.Add("@MonthWeddingDate", SqlDbType.Int).Value = this.WeddingDateMonth;
            _SqlCommand.Parameters.Add("@DayWeddingDate", SqlDbType.Int).Value = this.WeddingDateDay;
            _SqlCommand.Parameters.Add("@OnlyVipAccount", SqlDbType.Bit).Value = this.OnlyVipAccount;
            // The property is named PhoneNumber but is bound to @Phone, so renaming either side
            // means checking this mapping.
            _SqlCommand.Parameters.Add("@Phone", SqlDbType.NVarChar).Value = this.PhoneNumber;
            _SqlCommand.Parameters.Add("@Email", SqlDbType.NVarChar).Value = this.Email;
            _SqlCommand.Parameters.Add("@Gender", SqlDbType.Int).Value = this.Gender;

            using (SqlDataAdapter _SqlDataAdapter = new SqlDataAdapter(_SqlCommand))
            {
              _SqlDataAdapter.Fill(_PlayerDataResult);
            }
          }
        }
      }
      catch (Exception _Ex)
       {
        // As in the static search, a failure is only logged and the method still returns the
        // table.
        Log.Error(_Ex.Message);
      }
      return _PlayerDataResult;
    }

  }


  public partial class Accounts
  {
    #region "Public Methods"


    /// <summary>
    /// OK maps to an empty string, so an empty result means no message to show. Each named failure
    /// code has its own resource key, and any other code, including values added to the enum later,
    /// falls to the generic transfer error in default.
    /// </summary>
    public static String TranslateTransferCreditResultToMessage(TRANSFER_CREDIT_RESULT result)
    {
      String _rc_message;

      switch (result)
      {
        case TRANSFER_CREDIT_RESULT.OK:
          _rc_message = "";
          break;

        case TRANSFER_CREDIT_RESULT.TARGET_ACCOUNT_HAVE_NO_CREDIT:
          _rc_message = Resource.String("STR_INPUT_TARGET_CARD_ERROR_NO_CREDIT");
          break;

        case TRANSFER_CREDIT_RESULT.SOURCE_ACCOUNT_HAVE_PROMO:
          _rc_message = Resource.String("STR_TRANSFER_CREDIT_SOURCE_ACCOUNT_HAVE_PROMO");
          break;

        case TRANSFER_CREDIT_RESULT.SOURCE_ACCOUNT_IN_GAME:
          _rc_message = Resource.String("STR_INPUT_TARGET_CARD_ERROR_SOURCE_ACCOUNT_PLAYING");
          break;

        case TRANSFER_CREDIT_RESULT.TARGET_ACCOUNT_IN_GAME:
          _rc_message = Resource.String("STR_INPUT_TARGET_CARD_ERROR_TARGET_ACCOUNT_PLAYING");
          break;

        case TRANSFER_CREDIT_RESULT.TARGET_ACCOUNT_IS_SOURCE_ACCOUNT:
          _rc_message = Resource.String("STR_INPUT_TARGET_CARD_ERROR_TARGET_ACCOUNT_IS_SOURCE_ACCOUNT");
          break;

        default:
          _rc_message = Resource.String("STR_INPUT_TARGET_CARD_TRANSFER_ERROR");
          break;
      }

      // @"\r\n" is a verbatim string holding the four characters backslash, r, backslash, n. Each
      // such escaped text in the resource string becomes a real carriage return and line feed. For
      // example, "Error\r\nRetry" typed as plain text comes out on two lines.
      return _rc_message.Replace(@"\r\n", "\r\n");
    } // TranslateTransferCreditResultToMessage
    #endregion
    #region "Internal Members"
    private static Boolean m_fake_recharge = false;

    public static readonly int IDENTIFICATION_ID_INDEX = 6000;
    #endregion
  }
}
