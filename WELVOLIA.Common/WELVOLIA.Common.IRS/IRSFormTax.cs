// IRSFormTax: base of the IRS tax forms (W-2G, 1042-S, 1099 and their yearly forms): reads the
// form's PDF template (JACKPOT_TAX_TEMPLATE) and its field mappings (JACKPOT_TAX_DOCUMENT_MAPPER),
// fills the fields with the holder's and the prize's values (iTextSharp) and keeps the filled files
// in a document list.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Text;
using iTextSharp.text.pdf;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.IRS
{
  public class IRSFormTax
  {
    #region Enums

    // Template types (JACKPOT_TAX_TEMPLATE.JTT_TYPE), numbered as JackpotTaxes.JACKPOT_TAX_FORMS.
    public enum IRS_TAX_FORMS
    {
      FW9 = 0,
      FW8BEN = 1,
      FW2G = 2,
      F1042 = 3,
      F1099 = 4
    }

    #endregion

    #region Constants

    // Keys of the values a form can take (JTDM_BRALAVIA_KEY).
    public const String KEY_HOLDER_NAME = "HolderName";
    public const String KEY_HOLDER_ADDRESS = "HolderAddress";
    public const String KEY_HOLDER_CITY = "HolderCity";
    public const String KEY_HOLDER_ZIP = "HolderZip";
    public const String KEY_HOLDER_SSN = "HolderSSN";
    public const String KEY_HOLDER_BIRTH_DATE = "HolderBirthDate";
    public const String KEY_ACCOUNT_ID = "AccountId";
    public const String KEY_AMOUNT = "Amount";
    public const String KEY_TAX_AMOUNT = "TaxAmount";
    public const String KEY_DATE = "Date";
    public const String KEY_INCOME = "Income";
    public const String KEY_CASHIER = "Cashier";
    public const String KEY_TERMINAL = "Terminal";

    #endregion

    #region Members

    protected WELVOLIA.CommonA.DocumentList m_document_list;

    #endregion

    #region Properties

    public ENUM_TAX_TYPE TaxType { get; set; }
    public List<String> FilesList { get; set; }
    public String PrintFilePath { get; set; }
    public String PrintFilePath2 { get; set; }

    #endregion

    #region Constructor

    public IRSFormTax()
    {
      FilesList = new List<String>();
      m_document_list = new WELVOLIA.CommonA.DocumentList();
    } // IRSFormTax

    #endregion

    #region Public Methods

    //------------------------------------------------------------------------------
    // PURPOSE: Main form of the tax type, filled with the holder's and the handpay's values.
    //
    public Boolean GeneratePDF(Boolean IsPreview, CardData Card, HandPayCommon HandPay, CashierSessionInfo CashierSessionData)
    {
      String _output_pdf;
      String _template;

      _output_pdf = GetFilePath();
      _template = GetPDFTemplate(TaxType, false);

      if (String.IsNullOrEmpty(_template))
      {
        Log.Error("IRS Form Templates Missing");
        return false;
      }

      try
      {
        SetPDF(TaxType, false, _template, _output_pdf, IsPreview, Card, HandPay, CashierSessionData, String.Empty);
        FilesList.Add(_output_pdf);
        FilesList.Add(_template);
        GenerateDocList(ref m_document_list, _output_pdf);
        PrintFilePath = _output_pdf;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GeneratePDF

    //------------------------------------------------------------------------------
    // PURPOSE: The form of a tax type: W-2G (yearly W-9) for jackpots, 1042-S (yearly W-8BEN)
    //          for prizes in kind, 1099 for the prize tax.
    //
    public static IRS_TAX_FORMS GetForm(ENUM_TAX_TYPE TaxType, Boolean IsForYear)
    {
      switch (TaxType)
      {
        case ENUM_TAX_TYPE.PRIZE_TAX:
          return IRS_TAX_FORMS.F1099;

        case ENUM_TAX_TYPE.TAX_ON_PRIZE_IN_KIND:
        case ENUM_TAX_TYPE.TAX_1042S:
          return IsForYear ? IRS_TAX_FORMS.FW8BEN : IRS_TAX_FORMS.F1042;

        default:
          return IsForYear ? IRS_TAX_FORMS.FW9 : IRS_TAX_FORMS.FW2G;
      }
    } // GetForm

    //------------------------------------------------------------------------------
    // PURPOSE: Document type of the field mappings of a form (JTDM_DOC_TYPE), as the template
    //          editor saves them; 0 for the forms it has no mappings for.
    //
    public static Int32 GetMappingType(IRS_TAX_FORMS Form)
    {
      switch (Form)
      {
        case IRS_TAX_FORMS.FW2G:
          return 4;
        case IRS_TAX_FORMS.F1042:
          return 5;
        case IRS_TAX_FORMS.F1099:
          return 7;
        default:
          return 0;
      }
    } // GetMappingType

    //------------------------------------------------------------------------------
    // PURPOSE: The values a form can take, by key, from the holder, the handpay, the cashier
    //          session and the income; a missing source leaves its keys out.
    //
    public static Dictionary<String, String> GetFormValues(CardData Card, HandPayCommon HandPay, CashierSessionInfo CashierSessionData, String Income)
    {
      Dictionary<String, String> _values;

      _values = new Dictionary<String, String>();

      if (Card != null)
      {
        _values[KEY_ACCOUNT_ID] = Card.AccountId.ToString();

        if (Card.PlayerTracking != null)
        {
          _values[KEY_HOLDER_NAME] = Card.PlayerTracking.HolderName ?? String.Empty;
          _values[KEY_HOLDER_ADDRESS] = Card.PlayerTracking.HolderAddress01 ?? String.Empty;
          _values[KEY_HOLDER_CITY] = Card.PlayerTracking.HolderCity ?? String.Empty;
          _values[KEY_HOLDER_ZIP] = Card.PlayerTracking.HolderZip ?? String.Empty;
          _values[KEY_HOLDER_SSN] = Card.PlayerTracking.SSN ?? String.Empty;
          _values[KEY_HOLDER_BIRTH_DATE] = Card.PlayerTracking.HolderBirthDate == DateTime.MinValue ? String.Empty : Card.PlayerTracking.HolderBirthDate.ToString("MM-dd-yyyy");
        }
      }

      if (HandPay != null)
      {
        _values[KEY_AMOUNT] = HandPay.Amount.ToString("0.00", CultureInfo.InvariantCulture);
        _values[KEY_TAX_AMOUNT] = HandPay.TaxAmount.ToString("0.00", CultureInfo.InvariantCulture);
        _values[KEY_DATE] = HandPay.DateTime.ToString("MM-dd-yyyy");
      }

      if (CashierSessionData != null)
      {
        _values[KEY_CASHIER] = CashierSessionData.UserName ?? String.Empty;
        _values[KEY_TERMINAL] = CashierSessionData.TerminalName ?? String.Empty;
      }

      if (!String.IsNullOrEmpty(Income))
      {
        _values[KEY_INCOME] = Income;
      }

      return _values;
    } // GetFormValues

    //------------------------------------------------------------------------------
    // PURPOSE: The PDF fields and their values: each mapping (PDF key -> value key) whose value
    //          is known.
    //
    public static List<IRSFormMap> GetPDFFormValues(List<KeyValuePair<String, String>> Mappings, Dictionary<String, String> Values)
    {
      List<IRSFormMap> _fields;
      String _value;

      _fields = new List<IRSFormMap>();

      foreach (KeyValuePair<String, String> _mapping in Mappings)
      {
        if (Values.TryGetValue(_mapping.Value, out _value))
        {
          _fields.Add(new IRSFormMap() { PDFFormField = _mapping.Key, Value = _value });
        }
      }

      return _fields;
    } // GetPDFFormValues

    //------------------------------------------------------------------------------
    // PURPOSE: Writes the fields into a copy of the template (the fields stay editable); a field
    //          the template lacks is skipped.
    //
    public static void FillPDF(String FilePath, String NewFilePath, List<IRSFormMap> Fields)
    {
      PdfReader _reader;
      PdfStamper _stamp;

      _reader = new PdfReader(FilePath);
      _stamp = new PdfStamper(_reader, new FileStream(NewFilePath, FileMode.Create), '\0', true);

      foreach (IRSFormMap _field in Fields)
      {
        _stamp.AcroFields.SetField(_field.PDFFormField, _field.Value);
      }

      _stamp.FormFlattening = false;
      _stamp.Close();
      _reader.Close();
    } // FillPDF

    #endregion

    #region Protected Methods

    protected String GetFilePath()
    {
      return Path.ChangeExtension(Path.GetTempFileName(), ".pdf");
    } // GetFilePath

    //------------------------------------------------------------------------------
    // PURPOSE: The form's template of the latest year not after this one, saved to a temporary
    //          PDF file; empty when there is none.
    //
    protected String GetPDFTemplate(ENUM_TAX_TYPE TaxType, Boolean IsForYear)
    {
      StringBuilder _sb;
      Byte[] _template;
      String _file_template;

      _sb = new StringBuilder();
      _sb.AppendLine("   SELECT TOP 1 JTT_TEMPLATE                           ");
      _sb.AppendLine("     FROM   JACKPOT_TAX_TEMPLATE                       ");
      _sb.AppendLine("    WHERE   JTT_TYPE = @pType                          ");
      _sb.AppendLine("      AND   JTT_YEAR <= @pYear                         ");
      _sb.AppendLine("      AND   JTT_TEMPLATE IS NOT NULL                   ");
      _sb.AppendLine(" ORDER BY   JTT_YEAR DESC                              ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)GetForm(TaxType, IsForYear);
            _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = WGDB.Now.Year;

            _template = _sql_cmd.ExecuteScalar() as Byte[];
          }
        }

        if (_template == null)
        {
          return String.Empty;
        }

        _file_template = GetFilePath();
        File.WriteAllBytes(_file_template, _template);

        return _file_template;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return String.Empty;
    } // GetPDFTemplate

    //------------------------------------------------------------------------------
    // PURPOSE: Fills the template into NewFilePath with the values of the form's mappings.
    //
    protected void SetPDF(ENUM_TAX_TYPE TaxType, Boolean IsForYear, String FilePath, String NewFilePath, Boolean IsPreview,
                          CardData Card, HandPayCommon HandPay, CashierSessionInfo CashierSessionData, String Income)
    {
      List<KeyValuePair<String, String>> _mappings;

      _mappings = DB_GetMappings(GetMappingType(GetForm(TaxType, IsForYear)));
      FillPDF(FilePath, NewFilePath, GetPDFFormValues(_mappings, GetFormValues(Card, HandPay, CashierSessionData, Income)));
    } // SetPDF

    //------------------------------------------------------------------------------
    // PURPOSE: Adds the content of a file to the document list (created when null).
    //
    protected void GenerateDocList(ref WELVOLIA.CommonA.DocumentList DocList, String SourceFile)
    {
      Byte[] _buffer;

      if (DocList == null)
      {
        DocList = new WELVOLIA.CommonA.DocumentList();
      }

      try
      {
        _buffer = File.ReadAllBytes(SourceFile);
        ((List<IDocument>)DocList).Add(new WELVOLIA.CommonA.ReadOnlyDocument(SourceFile, _buffer));
      }
      catch (Exception)
      {
        Log.Error("Error on GenerateDocList trying to read content from file.");
      }
    } // GenerateDocList

    #endregion

    #region Private Methods

    // Mappings (PDF key, value key) of the latest year not after this one.
    private static List<KeyValuePair<String, String>> DB_GetMappings(Int32 MappingType)
    {
      List<KeyValuePair<String, String>> _mappings;
      StringBuilder _sb;

      _mappings = new List<KeyValuePair<String, String>>();

      _sb = new StringBuilder();
      _sb.AppendLine("  SELECT   JTDM_PDF_KEY                                                         ");
      _sb.AppendLine("         , JTDM_BRALAVIA_KEY                                                    ");
      _sb.AppendLine("    FROM   JACKPOT_TAX_DOCUMENT_MAPPER                                          ");
      _sb.AppendLine("   WHERE   JTDM_DOC_TYPE = @pType                                               ");
      _sb.AppendLine("     AND   JTDM_YEAR = (SELECT TOP 1 JTDM_YEAR FROM JACKPOT_TAX_DOCUMENT_MAPPER ");
      _sb.AppendLine("                         WHERE JTDM_DOC_TYPE = @pType AND JTDM_YEAR <= @pYear ");
      _sb.AppendLine("                         ORDER BY JTDM_YEAR DESC)                             ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pType", SqlDbType.Int).Value = MappingType;
            _sql_cmd.Parameters.Add("@pYear", SqlDbType.Int).Value = WGDB.Now.Year;

            using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                _mappings.Add(new KeyValuePair<String, String>(_reader.GetString(0), _reader.GetString(1)));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _mappings;
    } // DB_GetMappings

    #endregion
  } // IRSFormTax
}
