/*
 * Reads jackpot tax settings from general parameters and decides whether a handpay is subject to
 * withholding. It also handles the yearly tax form: it checks and renews an account's form
 * expiration date in ACCOUNTS, and it writes a stored PDF to a local file and opens it. Each
 * database method opens its own DB_TRX instead of taking a caller's transaction, and only
 * YearlyFormSetNewExpirationDate commits. UseJackpotTaxes builds on IsEnabled, so every handpay
 * type yields false unless the JackpotTax switch is on and TITO mode is active.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Office.Interop.Excel;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.Net.Mail;
using Office = Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using System.Collections;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.IO;
using iTextSharp.text.pdf;

namespace WELVOLIA.Common.Jackpot
{
  public class JackpotTaxes
  {

    /// <summary>
    /// The numbers are set explicitly, so reordering the members leaves their values unchanged.
    /// </summary>
    public enum JACKPOT_TAX_FORMS
    {
      FW9 = 0, FW8BEN = 1, FW2G = 2, F1042 = 3
    }

    // Params
    private static IDictionary<String, String> m_labels = new Dictionary<string, string>
    {
      {"Tax.Type"     , Resource.String("STR_JACKPOT_TAX_TYPE")},
      {"W2G.Name"     , GeneralParam.GetString("JackpotTax", "W2G.Name", Resource.String("STR_JACKPOT_TAX_FORM_NAME_W2G")) },
      {"1042S.Name"   , GeneralParam.GetString("JackpotTax", "1042S.Name", Resource.String("STR_JACKPOT_TAX_FORM_NAME_1042S")) },
      {"Tax.Waive"    , Resource.String("STR_JACKPOT_TAX_WAIVE")}

    };

    #region Public functions

    //------------------------------------------------------------------------------
    // PURPOSE : Verify if jacpot/TAXES is enabled. 
    //
    //  PARAMS:
    //      - INPUT:
    //          - void
    //      - OUTPUT:
    //          
    // RETURNS :
    //      - Boolean
    //           * true: Enable for use
    //           * false: Disabled for use
    // 
    public static Boolean IsEnabled()
    {
      // Both conditions must hold, and the parameter defaults to false, so a missing setting
      // disables jackpot taxes.
      return GeneralParam.GetBoolean("JackpotTax", "Enabled", false) && TITO.Utils.IsTitoMode();
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Read if tax document has to be printed always 
    //
    //  PARAMS:
    //      - INPUT:
    //          - void
    //      - OUTPUT:
    //          
    // RETURNS :
    //      - Boolean
    //           * true: Print always
    //           * false: Not print always
    // 
    public static Boolean AlwaysPrintWithholding()
    {
      // A missing W2G.PrintAlways setting reads as false.
      return GeneralParam.GetBoolean("JackpotTax", "W2G.PrintAlways", false);
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Show Document
    //
    //  PARAMS:
    //      - INPUT:
    //          - TempFileName, Doc
    //      - OUTPUT:
    //          
    // RETURNS :
    //      - Boolean
    //           * true
    // 
    public static Boolean OpenPDF(String TempFileName, IDocument Doc)
    {
      StringBuilder _str_bld;
      iTextSharp.text.pdf.PdfReader _pdf_reader;

      _str_bld           = new StringBuilder();
      // Doc.Content is parsed before the try, so an unreadable document throws before any file is
      // created or opened.
      _pdf_reader        = new PdfReader(Doc.Content);

      try
      {
        // In append mode ('\0' keeps the PDF version, true appends), the stamper writes the
        // original bytes plus an incremental update. FormFlattening false keeps the form fields
        // editable in the output file.
        PdfStamper _pdf_stamper = new PdfStamper(_pdf_reader, new FileStream(TempFileName, FileMode.Create), '\0', true);
        _pdf_stamper.FormFlattening = false;
        _pdf_stamper.Close();
      }
      finally
      {
        // The finally block launches the file through its operating system association, so the
        // viewer starts even when stamping throws; that exception still propagates afterwards.
        Process _proc = new System.Diagnostics.Process();
        _proc.StartInfo.FileName = TempFileName;
        _proc.Start();
      }

      // Failures surface as exceptions, never as false.
      return true;
    }

    /// <summary>
    /// Loads DOC_DATA for DocumentID, writes it to DestFile the same way as OpenPDF and opens it.
    /// When no row matches, no file is written and true is still returned.
    /// </summary>
    public static Boolean ReadFromDB(String DestFile, Int64 DocumentID)
    {
      StringBuilder _str_bld;
      PdfReader _pdf_reader;

      _str_bld = new StringBuilder();
      _str_bld.AppendLine("SELECT DOC_DATA FROM DOCUMENTS");
      _str_bld.AppendLine("WHERE DOC_DOCUMENT_ID = @pId");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = DocumentID;

          using (SqlDataReader sql_reader = _sql_cmd.ExecuteReader())
          {
            if (sql_reader.Read())
            {
              // The column is cast straight to byte[], so a NULL DOC_DATA throws
              // InvalidCastException.
              _pdf_reader = new PdfReader((byte[])sql_reader.GetValue(0));
              try
              {
                PdfStamper _pdf_stamper = new PdfStamper(_pdf_reader, new FileStream(DestFile, FileMode.Create), '\0', true);
                _pdf_stamper.FormFlattening = false;
                _pdf_stamper.Close();
              }
              finally
              {
                System.Diagnostics.Process.Start(DestFile);
              }
            }
          }
        }
      }
      return true;
    }

    /// <summary>
    /// True when the account exists and its form expired strictly before HandPayDate. A NULL
    /// expiration date never satisfies the comparison, so such accounts, like unknown ones, give
    /// false.
    /// </summary>
    public static Boolean YearlyFormRequired(Int64 AccountID, DateTime HandPayDate)
    {
      StringBuilder _str_bld;

      _str_bld = new StringBuilder();
      _str_bld.AppendLine("SELECT AC_ACCOUNT_ID FROM ACCOUNTS");
      _str_bld.AppendLine("WHERE AC_ACCOUNT_ID = @pID AND AC_TAX_FORM_EXPIRATION_DATE < @pHP_Date");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pID", SqlDbType.Int).Value = AccountID;
          _sql_cmd.Parameters.Add("@pHP_Date", SqlDbType.DateTime).Value = HandPayDate;

          using (SqlDataReader sql_reader = _sql_cmd.ExecuteReader())
          {
            if (sql_reader.Read())
            {
              return true;
            }
            else
            {
              return false;
            }
          }
        }
      }
    }

    /// <summary>
    /// Sets the form to expire on the last day of the current year according to WGDB.Now, and
    /// commits only when exactly one account row changed.
    /// </summary>
    public static Boolean YearlyFormSetNewExpirationDate(Int64 AccountID)
    {
      DateTime _expiration;
      DateTime _now;
      StringBuilder _str_bld;

      // Expiration - Dec, 31
      _now = WGDB.Now;
      // The day before January 1 of next year: for any date in year Y this gives December 31 of Y
      // at midnight.
      _expiration = new DateTime(_now.Year + 1, 1, 1);
      _expiration = _expiration.AddDays(-1);

      _str_bld = new StringBuilder();
      _str_bld.AppendLine("UPDATE ACCOUNTS");
      _str_bld.AppendLine("SET    AC_TAX_FORM_EXPIRATION_DATE = @pDate");
      _str_bld.AppendLine("WHERE AC_ACCOUNT_ID = @pID");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_str_bld.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pID", SqlDbType.Int).Value = AccountID;
          _sql_cmd.Parameters.Add("@pDate", SqlDbType.DateTime).Value = _expiration;

          // Zero rows means no such account; the method then returns without calling Commit.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error("Tax Expiration Date Update failed for AccountId: " + AccountID);
            return false;
          }

          _db_trx.Commit();

          return true;
        }
      }
    }


    /// <summary>
    /// A handpayStatus of 32768 returns false before the type and enable checks run.
    /// </summary>
    public static Boolean UseJackpotTaxes(Int32 handpayType, Int32 handpayStatus)
    {
      if (handpayStatus == 32768)//Cancel
        return false;

      return UseJackpotTaxes(handpayType);
    }

    /// <summary>
    /// Returns false when jackpot taxes are disabled and for the listed types; every other type,
    /// including unknown values, is taxed.
    /// </summary>
    public static Boolean UseJackpotTaxes(Int32 handpayType)
    {
     bool _use_taxes  = false;
      
     if ( IsEnabled())
      {
             switch (handpayType)
              {
               case 0:    // MANUAL
               case 2:    // BILL_VALIDATOR
               case 999:  // RE_ISSUED
               case 1000: // PROMO_REDEEM
               case 1010:
              _use_taxes = false;
              break;

               default:
              _use_taxes = true;
              break;
             }
      }
      return _use_taxes;
    }

    public static String GetLabel(String label)
    {
      // Throws KeyNotFoundException for any key other than the four defined in m_labels.
      return m_labels[label];
    }

    public static Decimal GetThreshold()
    {
      return GeneralParam.GetDecimal("JackpotTax", "Threshold", 0);
    }

    public static String GetParameterJackpotTax(String subject)
    {
      // Reads any JackpotTax subject by name, giving an empty string when the parameter is absent.
      return GeneralParam.GetString("JackpotTax", subject, String.Empty);
    }

    public static Boolean IsApply(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE taxType)
    {
      // Any tax type other than W2G and 1042S returns false.
      return (taxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G || taxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S);
    }

    public static string GetJackpotTaxesName()
    {
      return GeneralParam.GetString("JackpotTax", "Name", Resource.String("STR_JACKPOT_TAX_NAME_CAPTION"));
    }

    public static ACCOUNT_HOLDER_ID_TYPE GetIdentificationType1()
    {
      try
      {
        // The catch turns any exception from reading the parameter into UNKNOWN; an integer that
        // matches no enum member is cast through unchanged.
        return (ACCOUNT_HOLDER_ID_TYPE)GeneralParam.GetInt32("JackpotTax", "W2G.Box11.ID1");
      }
      catch
      {
        return ACCOUNT_HOLDER_ID_TYPE.UNKNOWN;
      }
    }

    public static ACCOUNT_HOLDER_ID_TYPE GetIdentificationType2()
    {
      try
      {
        // Same handling as GetIdentificationType1, for the second ID parameter.
        return (ACCOUNT_HOLDER_ID_TYPE)GeneralParam.GetInt32("JackpotTax", "W2G.Box12.ID2");
      }
      catch
      {
        return ACCOUNT_HOLDER_ID_TYPE.UNKNOWN;
      }
    }

    //------------------------------------------------------------------------------
    // PURPOSE : Verify if player information is correctly 
    //
    //  PARAMS:
    //      - INPUT:
    //          - CardData
    //          - TaxType
    //
    // RETURNS :
    //      - bool
    //           * true: Valid information
    //           * false: Invalid information
    // 
    public static bool CheckIRSFields(CardData CardInfo, CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
    {

      RequiredData _required_data;
      ENUM_CARDDATA_FIELD _out_of_range_data = ENUM_CARDDATA_FIELD.NONE;

      // Every tax type other than W2G, not just 1042S, is checked against the 1042S field set.
      if (TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G)
      {
        _required_data = new RequiredData(PLAYER_DATA_TO_CHECK.IRS_W2G);
      }
      else
      {
        _required_data = new RequiredData(PLAYER_DATA_TO_CHECK.IRS_1042S);
      }

      // The failing field comes back through _out_of_range_data and is only logged; callers see
      // just false.
      if (_required_data.IsAnyEmpty(CardInfo, out _out_of_range_data))
      {
        Log.Error(String.Format("CheckIRSFields. Incompleted field:[{0}].", _out_of_range_data.ToString()));

        return false;
      }

      return true;
    }

    #endregion
  }

  /// <summary>
  /// Pairs a PDF form field name with the text to place in it.
  /// </summary>
  public class JackpotFormMap
  {
    public JackpotFormMap()
    {
    }

    public string PDFFormField { get; set; }
    public string Value { get; set; }
  }
}
