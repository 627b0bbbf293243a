/*
 * Static helpers for jackpot tax withholding, read mostly from the JackpotTax group of general
 * parameters. They decide whether the feature applies to a handpay and supply form labels,
 * thresholds and identification types. They also track, per account, when a yearly tax form is
 * due: YearlyFormRequired compares the account's stored expiration date with the handpay date, and
 * YearlyFormSetNewExpirationDate moves that date to the next January 1. Both database methods run
 * on the caller's transaction and leave the commit to it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using WELVOLIA.Common.TITO;
using Bralavia.Database.GeneralParamSpace;
using Bralavia.Logger;

namespace WELVOLIA.Common.IRS
{
  public class JackpotTax
  {
    /// <summary>
    /// True if JackpotTax General param is Enabled and the system runs in TITO mode. 
    /// </summary>
    /// <returns></returns>
    public static bool IsEnabled()
    {
    return GeneralParam.GetBoolean("JackpotTax", "Enabled", false) && Utils.IsTitoMode();
    }

    public static bool AlwaysPrintW2GWithholding()
    {
      return GeneralParam.GetBoolean("JackpotTax", "W2G.PrintAlways", false);
    }
    
    public static bool AlwaysPrint1042SWithholding()
    {
      return GeneralParam.GetBoolean("JackpotTax", "1042S.PrintAlways", false);
    }

    /// <summary>
    /// Returns true only when the account row exists and its expiration date is strictly earlier
    /// than the handpay date. A missing account or a NULL expiration date matches no row and yields
    /// false.
    /// </summary>
    public static bool YearlyFormRequired(Int64 AccountID, DateTime HandPayDateTime, SqlTransaction SqlTx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();

      _sb.AppendLine(" SELECT   AC_ACCOUNT_ID                           ");
      _sb.AppendLine("   FROM   ACCOUNTS                                ");
      _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pID                    ");
      _sb.AppendLine("    AND   AC_TAX_FORM_EXPIRATION_DATE < @pHP_Date ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTx.Connection, SqlTx))
      {
        _sql_cmd.Parameters.Add("@pID", System.Data.SqlDbType.BigInt).Value = AccountID;
        _sql_cmd.Parameters.Add("@pHP_Date", System.Data.SqlDbType.DateTime).Value = HandPayDateTime;

        using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
        {
          if (_reader.Read()) return true;
          return false;
        }
      }
    }

    /// <summary>
    /// Sets the expiration date on January 1st of the following year
    /// </summary>
    /// <param name="AccountID">Account ID</param>
    /// <param name="SqlTx">Transaction</param>
    /// <returns>True if the expiration date was updated</returns>
    public static bool YearlyFormSetNewExpirationDate(Int64 AccountID, SqlTransaction SqlTx)
    {
      DateTime _date;
      DateTime _hp_date;
      StringBuilder _sb;

      _sb = new StringBuilder();

      // Uses the database clock rather than the local one, so any current date in year Y gives an
      // expiration of January 1 of Y+1.
      _date = Bralavia.Database.WGDB.Now.Date;
      _hp_date = new DateTime(_date.Year + 1, 1, 1);

      _sb.AppendLine(" UPDATE   ACCOUNTS                             ");
      _sb.AppendLine("    SET   AC_TAX_FORM_EXPIRATION_DATE = @pDate ");
      _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pID                 ");

      using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTx.Connection, SqlTx))
      {
        _sql_cmd.Parameters.Add("@pID", System.Data.SqlDbType.BigInt).Value = AccountID;
        _sql_cmd.Parameters.Add("@pDate", System.Data.SqlDbType.DateTime).Value = _hp_date;

        // Exactly one account row must change; zero rows, as for an unknown account id, is logged
        // and reported as false.
        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          Log.Error("Tax Expiration Date Update failed for AccountId: " + AccountID);
          return false;
        }
        return true;
      }
    }

    public static bool UseJackpotTaxes (Int32 handpayType, Int32 handpayStatus)
    {
      // A confirmed handpay never takes jackpot taxes, even when the feature is enabled; otherwise
      // the result matches the single-argument overload.
      if (handpayStatus == (Int32)WxB.SAS_ACCOUNTING.CONFIRMED)
        return false;

      bool _result = false;

      if (JackpotTax.IsEnabled())
      {
        // The listed handpay types are excluded from taxes; every other type is taxed when the
        // feature is enabled.
        switch (handpayType)
        {
          case 0:
          case 2:
          case 999:
          case 1000:
          case 1010:
            _result = false;
            break;
          default:
            _result = true;
            break;
        }
      }

      return _result;
    }

    public static bool UseJackpotTaxes(Int32 handpayType)
    {
      bool _result = false;

      if (JackpotTax.IsEnabled())
      {
        switch (handpayType)
        {
          case 0:
          case 2:
          case 999:
          case 1000:
          case 1010:
            _result = false;
            break;
          default:
            _result = true;
            break;
        }
      }

      return _result;
    }

    /// <summary>
    /// Built once when the type is first used, so the general-parameter and resource values read
    /// here are not refreshed afterwards. Both form names fall back to resource strings when their
    /// parameters are unset.
    /// </summary>
    private static readonly IDictionary<string, string> m_labels = new Dictionary<string, string> { 
      { "Tax.Type", Resource.String("STR_JACKPOT_TAX_TYPE")}, 
      { "W2G.Name", GeneralParam.GetString("JackpotTax", "W2G.Name", Resource.String("STR_JACKPOT_TAX_FORM_NAME_W2G"))},
      { "1042S.Name", GeneralParam.GetString("JackpotTax", "1042S.Name", Resource.String("STR_JACKPOT_TAX_FORM_NAME_1042S"))},
      { "Tax.Waive", Resource.String("STR_JACKPOT_TAX_WAIVE")}
    };

    public static string GetLabel(string label)
    {
      // Only the four keys above exist; any other label throws KeyNotFoundException.
      return m_labels[label];
    }

    public static Decimal Get1042SThreshold()
    {
      // Both thresholds default to zero when the parameter is not set.
      return GeneralParam.GetDecimal("JackpotTax", "1042S.Threshold", 0);
    }

    public static Decimal GetW2GThreshold()
    {
      return GeneralParam.GetDecimal("JackpotTax", "W2G.Threshold", 0);
    }

    public static string GetParameterJackpotTax(String subject)
    {
      return GeneralParam.GetString("JackpotTax", subject, String.Empty);
    }

    public static bool IsApply(Bralavia.Constants.Legacy.ENUM_TAX_TYPE taxType)
    {
      return ( ( taxType == Bralavia.Constants.Legacy.ENUM_TAX_TYPE.JACKPOT_NOT_SUBJECT_TAX_WITHHOLDING ) || ( taxType == Bralavia.Constants.Legacy.ENUM_TAX_TYPE.JACKPOT_SUBJECT_TAX_WITHHOLDING ) );
    }

    public static string GetJackpotTaxesName()
    {

      return GeneralParam.GetString("JackpotTax", "Name", Resource.String("STR_JACKPOT_TAX_NAME_CAPTION"));
    }

    public static Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE GetIdentificationType1()
    {
      try
      {
        // Any failure reading or converting the parameter falls back to NationalId.
        return (Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE)GeneralParam.GetInt32("JackpotTax", "W2G.Box11.ID1");
      }
      catch
      {
        return Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.NationalId;
      }
    }

    public static List<Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE> GetIdentificationType2()
    {
      String _par;
      String[] _idTypes;
      List<Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE> _types;

      _types = new List<Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE>();

      try
      {
        _par = GeneralParam.GetString("JackpotTax", "W2G.Box12.ID2");
        // The parameter is a comma-separated list of enum names or numbers. Numeric values not
        // defined in the enum are dropped, and CpfOrCnpj is then removed; List.Remove drops only
        // its first occurrence.
        _idTypes = _par.Split(',');
        foreach (String _id in _idTypes)
        {
          if (Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.IsDefined(typeof(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE), (Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE)Enum.Parse(typeof(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE), _id)))
          {
            _types.Add((Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE)Enum.Parse(typeof(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE), _id));
          }
        }
        _types.Remove(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.CpfOrCnpj);
      }
      catch
      {
        // If any entry fails to parse, or the parameter cannot be read, the partial list is
        // discarded and only NationalId is returned.
        _types.Clear();
        _types.Add(Bralavia.Constants.Legacy.ACCOUNT_HOLDER_ID_TYPE.NationalId);
      }
      return _types;
    }


  }
}
