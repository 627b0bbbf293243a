using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using iTextSharp.text.pdf;
using System.IO;
using System.Collections;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using Bralavia.Database;
using iTextSharp.text.xml;
using System.Data.SqlClient;
using Bralavia.Core.Crypto;
using System.Data;

namespace WELVOLIA.Common.Jackpot
{
  /// <summary>
  /// Jackpot tax rules: feature switches, yearly form expiry, PDF opening and player-data checks,
  /// mostly driven by JackpotTax general parameters.
  /// </summary>
  public class JackpotTaxes
  {
    #region Attributes

    #region Enums 

    /// <summary>
    /// Enum types for PDF templates Jackpot Taxes
    /// </summary>
    public enum JACKPOT_TAX_FORMS
    {
      FW9 = 0,
      FW8BEN = 1,
      FW2G = 2,
      F1042 = 3,
      // The tax form templates JackpotTaxForm reads (JACKPOT_TAX_TEMPLATE.JTT_ID)
      W2G_MAIN = FW2G,
      TAX_1042_S = F1042,
      W2G_YEARLY = 4,
      TAX_1042_S_YEARLY = 5
    }
    #endregion

    /// <summary>
    /// Filled once when the class is first used, so later changes to the general parameters are not
    /// seen until restart.
    /// </summary>
    static private IDictionary<String, String> m_labels = new Dictionary<String, String>()
    {
        {"Tax.Type", Resource.String("STR_JACKPOT_TAX_TYPE")},
        {"W2G.Name", GeneralParam.GetString("JackpotTax", "W2G.Name", Resource.String("STR_JACKPOT_TAX_FORM_NAME_W2G"))},
        {"1042S.Name", GeneralParam.GetString("JackpotTax", "1042S.Name", Resource.String("STR_JACKPOT_TAX_FORM_NAME_1042S"))},
        {"Tax.Waive", Resource.String("STR_JACKPOT_TAX_WAIVE")}
    };

    #endregion

    #region Public methods
    /// <summary>
    /// Return if the ProvisionTax feature is enabled
    /// </summary>
    /// <returns>False if feature is disabled</returns>
    public static Boolean IsEnabled()
    {
      // The feature needs both the JackpotTax.Enabled parameter and TITO mode.
      return (GeneralParam.GetBoolean("JackpotTax", "Enabled", false) && WELVOLIA.Common.TITO.Utils.IsTitoMode());
    }

    /// <summary>
    /// Returns if the Provision Tax Form must show always
    /// </summary>
    /// <returns></returns>
    public static Boolean AlwaysPrintWithholding()
    {
      return GeneralParam.GetBoolean("JackpotTax", "W2G.PrintAlways", false);
    }

    /// <summary>
    /// Open the PDF file in the specific route the user has configured
    /// </summary>
    /// <param name="TempFileName">Temporal route for the merge of the fields with the form</param>
    /// <param name="Doc">PDF raw byte Array</param>
    /// <returns>Returns if the PDF load is succeeded</returns>
    public static Boolean OpenPDF(String TempFileName, IDocument Doc)
    {

      PdfReader _reader;
      PdfStamper _stamper = default(PdfStamper);
      StringBuilder _data = new StringBuilder();
      // The content is read before try, so a bad PDF throws before any file is created.
      _reader = new PdfReader(Doc.Content);

      try
      {
        // Append mode keeps the form fields editable, and FormFlattening false leaves them
        // unflattened.
        _stamper = new PdfStamper(_reader, new FileStream(Doc.Name, FileMode.Create), '\0', true);
        _stamper.FormFlattening = false;
        _stamper.Close();
      }
      finally
      {
        // Process.Start opens the file with its associated application and runs even if stamping
        // throws.
        Process.Start(Doc.Name);
      }

      // The method returns true whenever it does not throw.
      return true;
    }

    /// <summary>
    /// Open The PDF in the temporal directory
    /// </summary>
    /// <param name="Doc">Raw Byte Array</param>
    /// <returns></returns>
    public static Boolean OpenPDF(IDocument Doc)
    {
      PdfReader _reader;
      PdfStamper _stamper = default(PdfStamper);
      StringBuilder _data = new StringBuilder();

      _reader = new PdfReader(Doc.Content);

      String _destFile = Path.GetFileName(Doc.Name);
      // The file goes in the current working directory, named after the document's file name; an
      // existing file of that name is overwritten.
      _destFile = String.Format("{0}\\{1}", Directory.GetCurrentDirectory(), _destFile);

      try
      {
        _stamper = new PdfStamper(_reader, new FileStream(_destFile, FileMode.Create), '\0', true);
        _stamper.FormFlattening = false;
        _stamper.Close();
      }
      finally
      {
        Process.Start(_destFile);
      }

      return true;
    }

    /// <summary>
    /// Read the document to open from database
    /// </summary>
    /// <param name="DestFile"></param>
    /// <param name="DocumentID"></param>
    /// <returns>Returns if the PDF loading is succesfull</returns>
    public static Boolean ReadFromDB(String DestFile, Int64 DocumentID)
    {
      PdfReader _reader;
      PdfStamper _stamper = default(PdfStamper);
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT DOC_DATA FROM DOCUMENTS");
      _sb.AppendLine("WHERE DOC_DOCUMENT_ID = @pId");

      using (DB_TRX _db_trx = new DB_TRX())
      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
      {
        _sql_command.Parameters.Add("@pId", SqlDbType.BigInt).Value = DocumentID;

        using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
        {
          // If no document has this id, nothing is written or opened, but the method still returns
          // true.
          if (_sql_reader.Read())
          {
            _reader = new PdfReader((byte[])_sql_reader.GetValue(0));
            try
            {
              _stamper = new PdfStamper(_reader, new FileStream(DestFile, FileMode.Create), '\0', true);
              _stamper.FormFlattening = false;
              _stamper.Close();
            }
            finally
            {
              Process.Start(DestFile);
            }
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Obtains the Annual Expiration Date from Account
    /// </summary>
    /// <param name="AccountID">Account identifier</param>
    /// <param name="HandPayDateTime">HandPay Date. Date to be compared against SQL</param>
    /// <returns>Indicates if yearly form is Required(expired) or not</returns>
    public static Boolean YearlyFormRequired(Int64 AccountID, DateTime HandPayDateTime)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   AC_ACCOUNT_ID                           ");
      _sb.AppendLine("   FROM   ACCOUNTS                                ");
      _sb.AppendLine("  WHERE   AC_ACCOUNT_ID = @pID                    ");
      // Returns true only when the account's expiry date is before the handpay date; a NULL expiry
      // date matches nothing and gives false.
      _sb.AppendLine("    AND   AC_TAX_FORM_EXPIRATION_DATE < @pHP_Date ");

      using (DB_TRX _db_trx = new DB_TRX())
      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
      {
        // The 64-bit account id is sent as a SQL int parameter.
        _sql_command.Parameters.Add("@pID", SqlDbType.Int).Value = AccountID;
        _sql_command.Parameters.Add("@pHP_Date", SqlDbType.DateTime).Value = HandPayDateTime;

        using (SqlDataReader _reader = _sql_command.ExecuteReader())
        {
          if (_reader.Read())
          {
            return true;
          }

          return false;
        }
      }
    }

    /// <summary>
    /// Sets a new Annual Expiration Date 
    /// </summary>
    /// <param name="AccountID">Account identifier</param>
    /// <returns>Indicates if Annual DateTime was updated successful</returns>
    public static Boolean YearlyFormSetNewExpirationDate(Int64 AccountID)
    {
      DateTime _now = WGDB.Now.Date;
      // The new expiry is 1 January of next year. A call on 15 March 2024 sets 2025-01-01.
      DateTime _new_date = new DateTime((_now.Year + 1), 1, 1);
      StringBuilder _sb;

      _sb = new StringBuilder();
      _sb.AppendLine("UPDATE ACCOUNTS");
      _sb.AppendLine("SET    AC_TAX_FORM_EXPIRATION_DATE = @pDate");
      _sb.AppendLine("WHERE AC_ACCOUNT_ID = @pID");

      using (DB_TRX _db_trx = new DB_TRX())
      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
      {
        _sql_command.Parameters.Add("@pID", SqlDbType.Int).Value = AccountID;
        _sql_command.Parameters.Add("@pDate", SqlDbType.DateTime).Value = _new_date;

        // The transaction commits only if exactly one row was updated; otherwise it is left
        // uncommitted.
        if (_sql_command.ExecuteNonQuery() != 1)
        {
          Log.Error("Tax Expiration Date Update failed for AccountId: " + AccountID);

          return false;
        }
        _db_trx.Commit();

        return true;
      }
    }

    /// <summary>
    /// Determines if the Use of Jackpot Taxes necessary
    /// </summary>
    /// <param name="handpayType"></param>
    /// <param name="handpayStatus"></param>
    /// <returns>Bool Indicates if the Handpay uses the jackpot taxes</returns>
    public static Boolean UseJackpotTaxes(int handpayType, int handpayStatus)
    {
      // Cancelled handpays never use jackpot taxes, whatever the type.
      if (handpayStatus == (Int32)HANDPAY_STATUS.CANCELED)
      {
        return false;
      }

      Boolean _use_jackpot_taxes = false;

      if (!IsEnabled())
      {
        return _use_jackpot_taxes;
      }

      // Manual, SAS host error and TITO ticket or jackpot handpays are excluded; every other type
      // uses taxes when the feature is enabled.
      switch (handpayType)
      {
        case (Int32)HANDPAY_TYPE.MANUAL:
        case (Int32)HANDPAY_TYPE.SAS_HOST_ERROR:
        case (Int32)HANDPAY_TYPE.TITO_TICKET:
        case (Int32)HANDPAY_TYPE.TITO_JACKPOT:
        case (Int32)HANDPAY_TYPE.TITO_TICKET_REJECTED:
          _use_jackpot_taxes = false;
          break;

        default:
          _use_jackpot_taxes = true;
          break;
      }

      return _use_jackpot_taxes;
    }

    /// <summary>
    /// Determines if the Use of Jackpot Taxes necessary
    /// </summary>
    /// <param name="handpayType"></param>
    /// <returns>Bool Indicates if the Handpay uses the jackpot taxes</returns>
    public static Boolean UseJackpotTaxes(int handpayType)
    {
      // This overload does not check the handpay status.
      Boolean _use_jackpot_taxes = false;

      if (!IsEnabled())
      {
        return _use_jackpot_taxes;
      }

      switch (handpayType)
      {
        case (Int32)HANDPAY_TYPE.MANUAL:
        case (Int32)HANDPAY_TYPE.SAS_HOST_ERROR:
        case (Int32)HANDPAY_TYPE.TITO_TICKET:
        case (Int32)HANDPAY_TYPE.TITO_JACKPOT:
        case (Int32)HANDPAY_TYPE.TITO_TICKET_REJECTED:
          _use_jackpot_taxes = false;
          break;

        default:
          _use_jackpot_taxes = true;
          break;
      }

      return _use_jackpot_taxes;
    }

    /// <summary>
    /// Returns the Label for the Jackpot Taxes depending on the jackpot tax enabled
    /// </summary>
    /// <param name="label"></param>
    /// <returns>Returns the Label for the Winners which gets Tax Provision</returns>
    public static String GetLabel(String label)
    {
      // Only the four keys set in m_labels are valid; any other key throws KeyNotFoundException.
      return m_labels[label];
    }

    /// <summary>
    /// Returns the configured threshold for the Jackpot Taxes
    /// </summary>
    /// <returns></returns>
    public static Decimal GetThreshold()
    {
      // Returns 0 when the Threshold parameter is not configured.
      return GeneralParam.GetDecimal("JackpotTax", "Threshold", 0);
    }

    /// <summary>
    /// Returns the parameter reference on BD
    /// </summary>
    /// <param name="subject"></param>
    /// <returns></returns>
    public static string GetParameterJackpotTax(string subject)
    {
      return GeneralParam.GetString("JackpotTax", subject, String.Empty);
    }

    /// <summary>
    /// Check if the HP has tax with provision
    /// </summary>
    /// <param name="tax_type">Type of tax</param>
    /// <returns>True if tas type is provision else false</returns>
    public static Boolean IsApply(ENUM_TAX_TYPE tax_type)
    {
      // Both tax provisions and promotions count as applying the tax.
      return (tax_type == ENUM_TAX_TYPE.TAX_PROVISIONS
          || tax_type == ENUM_TAX_TYPE.PROMOTION);
    }

    #region Gets IRS Methods

    /// <summary>
    /// Returns the Jackpot Taxes Name for the winners taxed
    /// </summary>
    /// <returns></returns>
    public static String GetJackpotTaxesName()
    {
      return GeneralParam.GetString("JackpotTax", "Name", Resource.String("STR_JACKPOT_TAX_NAME_CAPTION"));
    }

    /// <summary>
    /// Returns the Type of identification card for Outstate Numbers
    /// </summary>
    /// <returns></returns>
    public static ACCOUNT_HOLDER_ID_TYPE GetIdentificationType1()
    {
      try
      {
        // Any failure while reading or converting the parameter returns NONE.
        return (ACCOUNT_HOLDER_ID_TYPE)GeneralParam.GetInt32("JackpotTax", "W2G.Box11.ID1");
      }
      catch
      {
        return ACCOUNT_HOLDER_ID_TYPE.NONE;
      }
    }

    /// <summary>
    /// Returns the identification card type for Ohio drivers
    /// </summary>
    /// <returns></returns>
    public static ACCOUNT_HOLDER_ID_TYPE GetIdentificationType2()
    {
      try
      {
        return (ACCOUNT_HOLDER_ID_TYPE)GeneralParam.GetInt32("JackpotTax", "W2G.Box12.ID2");
      }
      catch
      {
        return ACCOUNT_HOLDER_ID_TYPE.NONE;
      }
    }

    /// <summary>
    /// Check if some mandatory player data fiels is empty
    /// </summary>
    /// <param name="CardInfo">Player data</param>
    /// <param name="TaxType">Type of tax</param>
    /// <returns>False if some data is empty else true</returns>
    public static Boolean CheckIRSFields(CardData CardInfo, ENUM_TAX_TYPE TaxType)
    {
      RequiredData _required_fields;
      ENUM_CARDDATA_FIELD _field_missing = ENUM_CARDDATA_FIELD.NONE;

      // Tax provisions are checked with the W2G rule; every other tax type uses the annual rule.
      if (TaxType == ENUM_TAX_TYPE.TAX_PROVISIONS)
      {
        _required_fields = new RequiredData(PLAYER_DATA_TO_CHECK.W2G_RULE);
      }
      else
      {
        _required_fields = new RequiredData(PLAYER_DATA_TO_CHECK.ANNUAL_RULE);
      }

      if (_required_fields.IsAnyEmpty(CardInfo, out _field_missing))
      {
        Log.Error(String.Format("CheckIRSFields. Incompleted field:[{0}].", _field_missing.ToString()));
        // Not all the required fields were filled.
        return false;
      }

      return true;
    }
    #endregion
    #endregion
  }

   
}
