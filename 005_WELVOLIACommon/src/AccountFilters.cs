/*
 * Holds a set of account search criteria and runs them against the database through the stored
 * procedure dbo.GetAccountsData, returning the matching rows as a DataTable. AccountFilters keeps
 * the criteria as properties and starts from the values ResetAllFilters sets. Dates can be set
 * whole or part by part, and GetPlayerData binds every criterion as a typed SQL parameter.
 * PlayerDataFields offers the same lookup as a static call that takes the criteria as arguments,
 * sending a single @Name where AccountFilters sends @FirstName and @LastName. Both paths log a
 * failure and still return a DataTable instead of throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Instances keep their criteria between queries, so a caller that reuses one for a new search
  /// must call ResetAllFilters or overwrite every criterion it cares about.
  /// </summary>
  public class AccountFilters
  {
    #region Members

    /// <summary>
    /// Backing store for the birth-date parts; zero is what ResetAllFilters leaves here and what
    /// GetPlayerData sends when no birth date was given.
    /// </summary>
    private Int32 m_BirthDateYear;
    private Int32 m_BirthDateMonth;
    private Int32 m_BirthDateDay;

    private Int32 m_WeddingDateYear;
    private Int32 m_WeddingDateMonth;
    private Int32 m_WeddingDateDay;

    #endregion

    #region Properties

    /// <summary>
    /// Account first name
    /// </summary>
    public String FirstName { get; set; }
    /// <summary>
    /// Account last name
    /// </summary>
    public String LastName { get; set; }
    /// <summary>
    /// Document ID
    /// </summary>
    public String DocumentID { get; set; }
    /// <summary>
    /// Phone number
    /// </summary>
    public String PhoneNumber { get; set; }

    /// <summary>
    /// Email
    /// </summary>
    public String Email { get; set; }

    /// <summary>
    /// Year Birthdate
    /// </summary>
    public Int32 BirthDateYear
    {
      get { return m_BirthDateYear; }
      set { m_BirthDateYear = value; }
    }
    /// <summary>
    /// Month Birthdate
    /// </summary>
    public Int32 BirthDateMonth
    {
      get { return m_BirthDateMonth; }
      set { m_BirthDateMonth = value; }
    }
    /// <summary>
    /// Day Birthdate
    /// </summary>
    public Int32 BirthDateDay
    {
      get { return m_BirthDateDay; }
      set { m_BirthDateDay = value; }
    }

    /// <summary>
    /// Birthdate
    /// </summary>
    public DateTime BirthDate
    {
      // Write-only: splits the DateTime into the three birth-date parts and drops the time of day,
      // so a value with Year 1985, Month 3 and Day 7 sets exactly 1985, 3 and 7. There is no
      // getter, so callers read the three part properties instead.
      set
      {
        m_BirthDateYear = value.Year;
        m_BirthDateMonth = value.Month;
        m_BirthDateDay = value.Day;
      }
    }

    /// <summary>
    /// Wedding date
    /// </summary>
    public DateTime WeddingDate
    {
      // Write-only: besides the private fields, it copies the parts into WeddingDateYear,
      // WeddingDateMonth and WeddingDateDay, which are the values GetPlayerData sends; the time of
      // day is dropped.
      set
      {
        m_WeddingDateYear = value.Year;
        m_WeddingDateMonth = value.Month;
        m_WeddingDateDay = value.Day;
        WeddingDateYear = value.Year;
        WeddingDateMonth = value.Month;
        WeddingDateDay = value.Day;
      }
    }

    /// <summary>
    /// Wedding year
    /// </summary>
    public Int32 WeddingDateYear
    {
      get;
      set;
    }

    /// <summary>
    /// Wedding month
    /// </summary>
    public Int32 WeddingDateMonth
    {
      get;
      set;
    }

    /// <summary>
    /// Wedding day
    /// </summary>
    public Int32 WeddingDateDay
    {
      get;
      set;
    }

    /// <summary>
    /// If only vip account
    /// </summary>
    public Boolean OnlyVipAccount
    {
      get;
      set;
    }

    /// <summary>
    /// Gender
    /// </summary>
    public GENDER Gender
    {
      get;
      set;
    }

    #endregion

    #region Constructor
    /// <summary>
    /// Default constructor
    /// </summary>
    public AccountFilters()
    {
      // Running ResetAllFilters here gives the string filters empty strings rather than null, so a
      // fresh instance binds empty NVarChar values, not nulls.
      ResetAllFilters();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// to reset all filters at once
    /// </summary>
    public void ResetAllFilters()
    {
      // Assigns through the properties, so the birth-date backing fields are zeroed too; Gender
      // becomes GENDER.UNKNOWN and the VIP flag false.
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
    } // ResetAllFilters

    /// <summary>
    /// Gets the player data from account filters
    /// </summary>
    /// <returns></returns>
    public DataTable GetPlayerData()
    {
      DataTable _dt_accounts;
      StringBuilder _sb;

      // The table is created before the try so the caller always gets an object back. It is empty
      // if the query fails before Fill, or holds whatever Fill had loaded before an exception.
      _dt_accounts = new DataTable();
      _sb = new StringBuilder();

      // Positional EXEC: arguments are matched to the procedure's parameters by order, so these
      // thirteen names must stay in the order the procedure declares them. The values are bound
      // below as SQL parameters, not concatenated into the text.
      _sb.AppendLine("EXEC dbo.GetAccountsData @FirstName         ");
      _sb.AppendLine("                    ,    @LastName          ");
      _sb.AppendLine("                    ,    @DocumentID        ");
      _sb.AppendLine("                    ,    @YearBirthDate     ");
      _sb.AppendLine("                    ,    @MonthBirthDate    ");
      _sb.AppendLine("                    ,    @DayBirthDate      ");
      _sb.AppendLine("                    ,    @YearWeddingDate   ");
      _sb.AppendLine("                    ,    @MonthWeddingDate  ");
      _sb.AppendLine("                    ,    @DayWeddingDate    ");
      _sb.AppendLine("                    ,    @OnlyVipAccount    ");
      _sb.AppendLine("                    ,    @Phone             ");
      _sb.AppendLine("                    ,    @Email             ");
      _sb.AppendLine("                    ,    @Gender             ");

      try
      {
        // The command runs on the connection and transaction exposed by DB_TRX, which the using
        // block disposes as soon as the fill ends.
        using (DB_TRX _dtx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _dtx.SqlTransaction.Connection, _dtx.SqlTransaction))
          {
            _cmd.Parameters.Add("@FirstName", SqlDbType.NVarChar).Value = FirstName;
            _cmd.Parameters.Add("@LastName", SqlDbType.NVarChar).Value = LastName;
            _cmd.Parameters.Add("@DocumentID", SqlDbType.NVarChar).Value = DocumentID;
            _cmd.Parameters.Add("@YearBirthDate", SqlDbType.Int).Value = BirthDateYear;
            _cmd.Parameters.Add("@MonthBirthDate", SqlDbType.Int).Value = BirthDateMonth;
            _cmd.Parameters.Add("@DayBirthDate", SqlDbType.Int).Value = BirthDateDay;
            _cmd.Parameters.Add("@YearWeddingDate", SqlDbType.Int).Value = WeddingDateYear;
            _cmd.Parameters.Add("@MonthWeddingDate", SqlDbType.Int).Value = WeddingDateMonth;
            _cmd.Parameters.Add("@DayWeddingDate", SqlDbType.Int).Value = WeddingDateDay;
            _cmd.Parameters.Add("@OnlyVipAccount", SqlDbType.Bit).Value = OnlyVipAccount;
            _cmd.Parameters.Add("@Phone", SqlDbType.NVarChar).Value = PhoneNumber;
            _cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = this.Email;
            _cmd.Parameters.Add("@Gender", SqlDbType.Int).Value = this.Gender;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              // Fill builds the table's columns from the procedure's result set and appends its
              // rows to _dt_accounts.
              _sql_da.Fill(_dt_accounts);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // Only the exception message is logged and nothing is rethrown, so an empty table comes
        // back both for a failed query and for one with no matches.
        Log.Error(_ex.Message);
      }

      return _dt_accounts;
    } // GetPlayerData
    #endregion
  }

  /// <summary>
  /// PlayerDataFields class
  /// </summary>
  public static class PlayerDataFields
  {
    /// <summary>
    /// Gets the player data
    /// </summary>
    /// <param name="Name">Name</param>
    /// <param name="DocumentId">DocumentId</param>
    /// <param name="YearhBirthDate">year of birthdate</param>
    /// <param name="MonthBirthDate">month of birthdate</param>
    /// <param name="DayBirthDate">day of birthdate</param>
    /// <param name="YearhWeddingDate">year of weddingdate</param>
    /// <param name="MonthWeddingDate">month of weddingdate</param>
    /// <param name="DayWeddingDate">day of weddingdate</param>
    /// <param name="OnlyVipAccount">is only vip?</param>
    /// <param name="Phone">phone</param>
    /// <returns></returns>
    public static DataTable GetPlayerData(String Name, String DocumentId, Int32 YearhBirthDate, Int32 MonthBirthDate, Int32 DayBirthDate, Int32 YearhWeddingDate, Int32 MonthWeddingDate, Int32 DayWeddingDate, Boolean OnlyVipAccount, string Phone, String Email, GENDER Gender)
    {
      // Same lookup as AccountFilters.GetPlayerData, but the criteria come in as arguments and
      // twelve values are sent, with one @Name in place of the first and last name pair.
      DataTable _dt_accounts;
      StringBuilder _sb;

      _dt_accounts = new DataTable();
      _sb = new StringBuilder();

      // As above, the EXEC is positional, so the order of these twelve names must match the
      // procedure's parameter order.
      _sb.AppendLine("EXEC dbo.GetAccountsData @Name              ");
      _sb.AppendLine("                    ,    @DocumentID        ");
      _sb.AppendLine("                    ,    @YearBirthDate     ");
      _sb.AppendLine("                    ,    @MonthBirthDate    ");
      _sb.AppendLine("                    ,    @DayBirthDate      ");
      _sb.AppendLine("                    ,    @YearWeddingDate   ");
      _sb.AppendLine("                    ,    @MonthWeddingDate  ");
      _sb.AppendLine("                    ,    @DayWeddingDate    ");
      _sb.AppendLine("                    ,    @OnlyVipAccount    ");
      _sb.AppendLine("                    ,    @Phone             ");
      _sb.AppendLine("                    ,    @Email             ");
      _sb.AppendLine("                    ,    @Gender             ");

      try
      {
        using (DB_TRX _dtx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _dtx.SqlTransaction.Connection, _dtx.SqlTransaction))
          {
            _cmd.Parameters.Add("@Name", SqlDbType.NVarChar).Value = Name;

            _cmd.Parameters.Add("@DocumentID", SqlDbType.NVarChar).Value = DocumentId;
            _cmd.Parameters.Add("@YearBirthDate", SqlDbType.Int).Value = YearhBirthDate;
            _cmd.Parameters.Add("@MonthBirthDate", SqlDbType.Int).Value = MonthBirthDate;
            _cmd.Parameters.Add("@DayBirthDate", SqlDbType.Int).Value = DayBirthDate;
            _cmd.Parameters.Add("@YearWeddingDate", SqlDbType.Int).Value = YearhWeddingDate;
            _cmd.Parameters.Add("@MonthWeddingDate", SqlDbType.Int).Value = MonthWeddingDate;
            _cmd.Parameters.Add("@DayWeddingDate", SqlDbType.Int).Value = DayWeddingDate;
            _cmd.Parameters.Add("@OnlyVipAccount", SqlDbType.Bit).Value = OnlyVipAccount;
            _cmd.Parameters.Add("@Phone", SqlDbType.NVarChar).Value = Phone;
            _cmd.Parameters.Add("@Email", SqlDbType.NVarChar).Value = Email;
            _cmd.Parameters.Add("@Gender", SqlDbType.Int).Value = Gender;

            using (SqlDataAdapter _sql_da = new SqlDataAdapter(_cmd))
            {
              _sql_da.Fill(_dt_accounts);
            }
          }
        }
      }
      catch (Exception _ex)
      {
        // As in the instance method, failures are logged by message only and the table built so
        // far is still returned.
        Log.Error(_ex.Message);
      }

      return _dt_accounts;
    } // GetPlayerData
  }
}
