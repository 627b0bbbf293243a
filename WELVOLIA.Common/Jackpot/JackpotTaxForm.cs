/*
 * Fills tax form PDF templates for one handpay. The constructor loads the general parameters for
 * the handpay's tax type and the account's card data. GeneratePDF then copies the main template
 * from the database into a temp file, builds field-name and value pairs with the filler for that
 * form, and stamps them into a new temp PDF. It adds a yearly form afterwards when the account
 * needs one. SavePDFToDB stores a document list and links it to the prize row by operation id, and
 * Update1042sIdentifier later rewrites that stored data from this instance's list.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.IO;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common.Jackpot
{
  // DocumentList here is the WELVOLIA.CommonA one (ConvertToBinary), not its WELVOLIA.Common base.
  using DocumentList = WELVOLIA.CommonA.DocumentList;

  /// <summary>
  /// One instance serves one handpay. The constructor fixes the tax type, the parameters and the
  /// card data, and the later calls read that state instead of querying again. GeneratePDF must run
  /// before Update1042sIdentifier, because only GeneratePDF creates m_document_list. The fillers
  /// depend on m_gps_form holding every key they index, so the parameter rows for the tax type must
  /// be complete before a form is generated.
  /// </summary>
  public class JackpotTaxForm
  {
    #region Attributes

    /// <summary>
    /// Maps each GP_SUBJECT_KEY, such as "W2G.PayerName", to its text value. It is filled once in
    /// the constructor and never cleared, and GeneralParamsForm points at this same dictionary
    /// object, so an entry added through either name is seen by the fillers.
    /// </summary>
    private Dictionary<String, String> m_gps_form;
    /// <summary>
    /// Null until the first GeneratePDF call. Each call then replaces it with a new list holding
    /// the main form's bytes, followed by the yearly form's bytes when one was produced.
    /// Update1042sIdentifier serializes this list as it stands.
    /// </summary>
    public DocumentList m_document_list = null;
    private const Int64 SEQUENCE_1042S_RESET_VALUE = 1000001;

    #endregion Attributes

    #region Properties

    /// <summary>
    /// Rebuilt by each GeneratePDF call. Entries come in pairs of filled output path then template
    /// temp copy: entries 0 and 1 belong to the main form, and entries 2 and 3, when present, to
    /// the yearly form.
    /// </summary>
    public List<String> FilesList { get; set; }
    /// <summary>
    /// Copied from HandPay.TaxType in the constructor. GeneratePDF and DisplayYearlyTaxForm read
    /// this property, so changing it afterwards switches the template and filler without reloading
    /// the general parameters, which stay filtered for the original type.
    /// </summary>
    public ENUM_TAX_TYPE TaxType { get; set; }
    /// <summary>
    /// Source of the amounts, dates, ids and 1042-S identifier that the fillers print. The 1042-S
    /// filler reads Form1042sUFI only for a non-preview document.
    /// </summary>
    public HandPayCommon HandPay { get; set; }
    /// <summary>
    /// Loaded from the database in the constructor. The fillers read the holder's name, address,
    /// city, zip, state, countries, birth data and identification numbers from its PlayerTracking
    /// member.
    /// </summary>
    public CardData CardData { get; set; }
    /// <summary>
    /// Path of the filled main form, set in GeneratePDF's finally block, so it is assigned even
    /// when SetPDF throws.
    /// </summary>
    public String PrintFilePath { get; set; }
    /// <summary>
    /// Path of the filled yearly form. Only DisplayYearlyTaxForm sets it, after the yearly PDF has
    /// been written, so it stays null on an instance that never produced a yearly form.
    /// </summary>
    public String PrintFilePath2 { get; set; }
    /// <summary>
    /// Supplies the user name and terminal name that the W2G filler prints in the cashier and
    /// terminal boxes. The other forms do not read it.
    /// </summary>
    public CashierSessionInfo CashierSessionData { get; set; }
    public Dictionary<String, String> GeneralParamsForm { get; set; }

    #endregion Properties

    #region Constructor

    /// <summary>
    /// Both database reads happen here and neither is wrapped in a catch, so a database error or a
    /// duplicate parameter key throws out of the constructor. HandPay and HandPay.Card are
    /// dereferenced before anything is stored, so both must be non-null.
    /// </summary>
    public JackpotTaxForm(HandPayCommon HandPay, CashierSessionInfo CashierSessionData)
    {
      CardData _card_data;

      // The dictionary must exist before GetGeneralParamsForm runs, because that method adds rows
      // to m_gps_form and does not create it.
      m_gps_form = new Dictionary<string, string>();
      // The parameters are loaded from HandPay.TaxType before the TaxType property is set, and the
      // same tax type is used for both.
      GetGeneralParamsForm(HandPay.TaxType);

      // A fresh CardData is passed in for DB_CardGetAllData to fill, and the result is kept only
      // through the CardData property below.
      _card_data = new CardData();
      // Card data is loaded from the database using the handpay's account id. The forms read the
      // holder's name, address and identity fields from this object.
      CardData.DB_CardGetAllData(HandPay.Card.AccountId, _card_data);

      // The properties are assigned only after both loads have returned. If either load throws, no
      // instance is created, so a constructed object always has its parameters and card data
      // loaded.
      this.HandPay = HandPay;
      // GeneralParamsForm and m_gps_form share one dictionary object. They are not copies.
      this.GeneralParamsForm = m_gps_form;
      this.CardData = _card_data;
      this.TaxType = HandPay.TaxType;
      // Stored for the W2G filler, which concatenates its UserName and TerminalName. A null
      // session object would fail only when a W2G form is filled.
      this.CashierSessionData = CashierSessionData;

    } // JackpotTaxForm

    #endregion Constructor

    #region Public Methods

    // PURPOSE : Generates the PDF folder for the selected tax form
    //
    //  PARAMS:
    //      - INPUT: IsPreview          - Indicates if the document is only visual
    //                                    (Only for tax 1042s)
    //      - OUTPUT: List of form files
    //
    // RETURNS:
    //     - True if completed successfully
    //
    public Boolean GeneratePDF(Boolean IsPreview)
    {
      String _new_file_path;
      String _file_template;

      // Each call gets a new temp name, so generating again on the same instance writes a new file
      // and leaves earlier outputs on disk untouched.
      _new_file_path = GetFilePath();
      // false selects the main-form template id. The result is either the path of a temp PDF
      // already holding the template with its viewer preferences, or empty when no row was found,
      // the tax type is not handled or re-stamping failed. A database error inside GetPDFTemplate
      // is not caught there and propagates out of GeneratePDF.
      _file_template = GetPDFTemplate(this.TaxType, false);
      
      if(String.IsNullOrEmpty(_file_template))
      {
        // This early return happens before FilesList, m_document_list and PrintFilePath are
        // touched, so on a reused instance they still hold the values from the previous successful
        // call.
        Log.Error("Jackpot Form Templates Missing");
        return false;
      }
      // SetPDF is not wrapped in a catch. If it throws, the finally block below still runs, and
      // the exception then propagates, so the method returns true only when the main form was
      // written.
      try
      {
        // The template temp copy is the source and the new temp path is the output. SetPDF opens
        // the template with a PdfReader, so the template copy must be complete before this call,
        // which GetPDFTemplate ensures by closing its stamper first.
        SetPDF(this.TaxType, false, _file_template, _new_file_path, IsPreview);
      }
      finally
      {
        // Log file list
        FilesList = new List<string>();
        // The list holds both the filled file and the temp copy of the template, so both temp
        // files can be tracked for printing or cleanup.
        FilesList.Add(_new_file_path);
        // The template copy is recorded here so the caller has its path, since this class deletes
        // neither temp file.
        FilesList.Add(_file_template);
        
        // A new list on every call, so documents from earlier calls on this instance are dropped,
        // and the yearly form added later in the same call lands in this list.
        m_document_list = new DocumentList();
        // This is the first document in the list. The yearly form, when added, goes after it in
        // the same list, which SavePDFToDB and Update1042sIdentifier store as one binary.
        GenerateDocList(m_document_list, _new_file_path.ToString());

        //// Print Files
        PrintFilePath = _new_file_path;
        // This block runs even when SetPDF threw. In that case the yearly form may still be
        // attempted, and the document list is built from whatever exists at the main output path.
        // GenerateDocList logs a read failure instead of throwing.
        try
        {
          // The yearly requirement is checked per account and handpay date. A failure while
          // producing the yearly form is only logged and does not change the result for the main
          // form.
          if (JackpotTaxes.YearlyFormRequired(CardData.AccountId, HandPay.DateTime))
          {
            // IsPreview is passed on, but only the 1042-S filler uses it. The yearly forms ignore
            // it.
            DisplayYearlyTaxForm(IsPreview);
          }
        }
        catch (Exception ex)
        {
          // Only the exception message is logged. The stack trace is dropped, and control falls
          // through to the return below unless the main SetPDF exception is still pending.
          Log.Error(String.Format("Error generating and printing YearlyTaxForm. Exception:{0}", ex.Message));
        }
      }
      // Reached only when SetPDF returned normally, because an exception from SetPDF leaves the
      // method after the finally block. A failure of the yearly form does not change this result.
      return true;

    } // GeneratePDF

    // PURPOSE : Check if exist Tax form templates
    //
    //  PARAMS:
    //      - INPUT: TaxType              -  Type of the tax
    //
    // RETURNS:
    //     - True if completed successfully; otherwise False
    //
    public static Boolean ExistTemplates(ENUM_TAX_TYPE TaxType)
    {
      StringBuilder _sb;
      Int32 _result;

      // The query counts template rows for two ids chosen from the tax type, ignoring rows whose
      // template column is NULL.
      _sb = new StringBuilder();
      // COUNT(*) always returns one row, so ExecuteScalar never yields null here, and the direct
      // cast only fails if the database returns something other than an int.
      _sb.AppendLine("SELECT COUNT(*)                   ");
      _sb.AppendLine("FROM JACKPOT_TAX_TEMPLATE         ");
      _sb.AppendLine("WHERE JTT_ID IN (@pID1, @pID2) AND JTT_TEMPLATE IS NOT NULL");

      try
      {
        // Opens its own DB_TRX and does not take a caller's transaction, so it can be called
        // before any other transaction exists, for example to decide whether to offer the form.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Any tax type other than W2G is checked against the 1042-S template ids.
            _sql_cmd.Parameters.Add("@pID1", SqlDbType.BigInt).Value = ((TaxType == ENUM_TAX_TYPE.TAX_ON_AMOUNT_WON_MORE_THAN_5000) ? JackpotTaxes.JACKPOT_TAX_FORMS.W2G_MAIN : JackpotTaxes.JACKPOT_TAX_FORMS.TAX_1042_S);
            // The second id completes the pair. For the W2G type the pair is main plus yearly W2G,
            // and for any other type it is main plus yearly 1042-S.
            _sql_cmd.Parameters.Add("@pID2", SqlDbType.BigInt).Value = ((TaxType == ENUM_TAX_TYPE.TAX_ON_AMOUNT_WON_MORE_THAN_5000) ? JackpotTaxes.JACKPOT_TAX_FORMS.W2G_YEARLY : JackpotTaxes.JACKPOT_TAX_FORMS.TAX_1042_S_YEARLY);
            // COUNT(*) returns an int, so the scalar casts directly to Int32.
            _result = (Int32)_sql_cmd.ExecuteScalar();
          }
        }
      }
      catch (Exception _ex)
      {
        // Resetting to 0 makes the method answer false after a failed query, even if templates
        // exist, so a database outage is reported the same way as missing templates.
        _result = 0;
        Log.Exception(_ex);
      }

      // COUNT covers both the main and the yearly template, so true means at least one of them is
      // stored, not necessarily both. A database error is logged and reported as false.
      return _result > 0;
    } // ExistTemplates

    // PURPOSE : Get Message error when there are no Tax form templates
    //
    //  PARAMS:
    //      - INPUT: TaxType              -  Type of the tax
    //
    // RETURNS:
    //     - Error message
    //
    public static String GetExistTemplatesError (ENUM_TAX_TYPE TaxType)
    {
      String _error_msg;
      // The resource string carries a {0} placeholder that receives the form's display label, read
      // from JackpotTaxes.GetLabel with the key "W2G.Name".
      _error_msg = String.Format (Resource.String ("STR_FRM_TAXES_NOT_FOUND"), JackpotTaxes.GetLabel ("W2G.Name"));
      // The 1042-S name replaces the W2G name only for the prize-in-kind type. Every other type
      // gets the W2G message.
      if (TaxType == ENUM_TAX_TYPE.TAX_ON_PRIZE_IN_KIND)
      {
        // The whole message is rebuilt here with the 1042-S label instead of the W2G label. The
        // W2G text built above is discarded.
        _error_msg = String.Format (Resource.String ("STR_FRM_TAXES_NOT_FOUND"), JackpotTaxes.GetLabel ("1042S.Name"));
      }
      // The resource text stores line breaks as the literal characters backslash-r backslash-n.
      // They are turned into real line breaks here before display.
      _error_msg = _error_msg.Replace ("\\r\\n", "\r\n");
      // The message is returned for display and is not logged, so the caller decides where it
      // goes.
      return _error_msg;
    } // GetExistTemplatesError

    #endregion Public Methods

    #region Private Methods

    // PURPOSE : Get the file name with full path      
    //
    //  PARAMS:
    //
    // RETURNS:
    //     - Full path of the file created
    //
    private String GetFilePath()
    {
      // GetTempFileName creates an empty .tmp file on disk. ChangeExtension only changes the
      // string, so that .tmp file stays where it is, and the .pdf path is created later by the
      // FileStream.
      return Path.ChangeExtension(Path.GetTempFileName(), ".pdf");
    }

    // PURPOSE : Display Yearly Tax Form - If needed.     
    //
    //  PARAMS:
    //      - INPUT: IsPreview          - Indicates if the document is only visual
    //                                    (Only for tax 1042s)
    // RETURNS:
    //
    private void DisplayYearlyTaxForm(Boolean IsPreview)
    {
      String _new_file_path;
      String _file_template;

      // A separate temp name from the main form's, so the yearly PDF never overwrites the main
      // output file.
      _new_file_path = GetFilePath();
      // true selects the yearly template id. GetPDFFormValues pairs it with the W-9 filler for the
      // W2G type and with the W-8BEN filler for prize in kind.
      _file_template = GetPDFTemplate(this.TaxType, true);

      // A missing yearly template is logged and skipped. The main form already produced stays
      // valid, and PrintFilePath2 keeps its previous value.
      if(String.IsNullOrEmpty(_file_template))
      {
        Log.Error("Jackpot Form Templates Missing");
        return;
      }

      // This call is not caught here. An exception skips the list updates below, leaves
      // PrintFilePath2 unchanged, and propagates to the catch in GeneratePDF, which only logs it.
      SetPDF(this.TaxType, true, _file_template, _new_file_path, IsPreview);
        
      // FilesList and m_document_list must already exist. They are created in GeneratePDF before
      // this method is reached.
      FilesList.Add(_new_file_path);
      // The yearly pair is appended after the main pair, so the two pairs keep the order main then
      // yearly.
      FilesList.Add(_file_template);
        
      // Appending after the main document keeps the order that SavePDFToDB and
      // Update1042sIdentifier serialize: main form first, yearly form second.
      GenerateDocList(m_document_list, _new_file_path.ToString());
      PrintFilePath2 = _new_file_path;
    } // DisplayYearlyTaxForm

    // PURPOSE : Set the template tax form PDF      
    //
    //  PARAMS:
    //      - INPUT: TaxType          - General form regarding the tax type
    //               IsForYear        - Indicates if the file corresponds to the yearly or general form 
    //               NewFilePath      - New file path
    //               FilePath         - Origin file path        
    //               IsPreview        - Indicates if the document is only visual      
    //                               
    //
    // RETURNS:
    //
    private void SetPDF(ENUM_TAX_TYPE TaxType, Boolean IsForYear, String FilePath, String NewFilePath, Boolean IsPreview)
    {
      List<JackpotFormMap> _fields;
      PdfStamper _stamp;
      AcroFields _form_fields;
      PdfReader _reader;

      // The list is null for tax types other than the two handled ones. This method is reached
      // only after GetPDFTemplate returned a path, and that happens only for those same two types,
      // so the foreach below receives a list.
      _fields = GetPDFFormValues(TaxType, IsForYear, IsPreview);
      // Reads the temp copy made by GetPDFTemplate. Because that copy already carries the hidden
      // toolbar, menu bar and window UI preferences, the output inherits them without being set
      // again here.
      _reader = new PdfReader(FilePath);
      // The last argument true opens the stamper in append mode. The filled values are written as
      // an incremental update after the original bytes, which keeps the template's form structure
      // intact. The '\0' argument keeps the source PDF version.
      _stamp = new PdfStamper(_reader, new FileStream(NewFilePath, FileMode.Create), '\0', true);
      // AcroFields looks fields up by their fully qualified names, such as
      // "topmostSubform[0].CopyA[0].LeftCol[0].f1_03[0]", so every name built by the fillers must
      // match the template's names exactly, including the [0] indexes.
      _form_fields = _stamp.AcroFields;
      
      // Fields are set in list order. When the same full name appears twice in the list, the later
      // entry's value is the one left in the field.
      foreach (JackpotFormMap _field in _fields)
      {
        // SetField returns false for a name the template does not contain instead of throwing.
        // This is what allows both the older and the 2021 W2G field sets to be written to the same
        // file, with only the names present in the loaded template taking effect.
        _form_fields.SetField(_field.PDFFormField, _field.Value);
      }
      
      // With flattening off, the fields stay editable in the output file.
      _stamp.FormFlattening = false;
      // The stamper must be closed before the reader, because closing it writes the output using
      // the reader's content. Closing the stamper also closes the FileStream passed to it.
      _stamp.Close();
      // After both closes the output file is complete and no handle stays open on it, which
      // GenerateDocList needs in order to read the file back.
      _reader.Close();
    } // SetPDF

    // PURPOSE : Return the name of the file template that corresponds to the one received as a parameter      
    //
    //  PARAMS:
    //      - INPUT: TaxType              -  Type of the tax
    //               IsForYear            - Indicates if the file corresponds to the yearly or general form 
    //                                
    //
    // RETURNS:
    //    - Template file name
    //
    private String GetPDFTemplate(ENUM_TAX_TYPE TaxType, Boolean IsForYear)
    {
      String _file_template;
      StringBuilder _sb;
      Int64 _type_tax_params;
      
      // Starts empty, so when the query finds no row the method returns empty and GeneratePDF
      // reports missing templates.
      _file_template = String.Empty;
      _sb = new StringBuilder();
      
      // The switch turns the tax type into the template id. The main and yearly ids here match the
      // pair that ExistTemplates counts for the same tax type.
      switch (TaxType)
      {
        case ENUM_TAX_TYPE.TAX_ON_AMOUNT_WON_MORE_THAN_5000:
          // For the W2G type, the yearly flag picks W2G_YEARLY, whose fields are filled by the W-9
          // filler, and otherwise W2G_MAIN.
          _type_tax_params = (IsForYear ? (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.W2G_YEARLY : (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.W2G_MAIN);
          break;
        case ENUM_TAX_TYPE.TAX_ON_PRIZE_IN_KIND:
          // For prize in kind, the yearly flag picks TAX_1042_S_YEARLY, filled by the W-8BEN
          // filler, and otherwise TAX_1042_S.
          _type_tax_params = (IsForYear ? (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.TAX_1042_S_YEARLY : (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.TAX_1042_S);
          break;
        default:
          // Only the two known tax types have templates. Any other type returns an empty path, and
          // GeneratePDF reports that as missing templates.
          return String.Empty;
 
      }

      // One template row per id is expected. The WHERE clause skips rows with a NULL template, so
      // such a row counts as missing.
      _sb.AppendLine("SELECT JTT_TEMPLATE FROM JACKPOT_TAX_TEMPLATE");
      _sb.AppendLine("WHERE JTT_ID = @pID AND JTT_TEMPLATE IS NOT NULL");

      // Unlike ExistTemplates, this query has no catch, so a connection or SQL error propagates to
      // GeneratePDF or DisplayYearlyTaxForm. Only the stamping step below is guarded.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _sql_cmd.Parameters.Add("@pID", SqlDbType.BigInt).Value = _type_tax_params;
          using (SqlDataReader _rd = _sql_cmd.ExecuteReader())
          {
            // Only the first row is read, so if several rows matched, the others would be ignored.
            if (_rd.Read())
            {
              // The template bytes come straight from the row. A NULL value is excluded by the
              // WHERE clause, so the cast to Byte[] receives data.
              PdfReader _reader = new PdfReader((Byte[])_rd.GetValue(0));
              // The template copy gets its own temp name, distinct from the output path that
              // GetFilePath returns, because SetPDF reads this file while writing the other one.
              _file_template = Path.GetTempFileName();
              _file_template = Path.ChangeExtension(_file_template, ".pdf");

              try
              {
                // The template is re-saved to a temp file with viewer preferences that hide the
                // toolbar, menu bar and window UI. The filled form is later built from this copy,
                // so it inherits these preferences.
                PdfStamper _stamp = new PdfStamper(_reader, new FileStream(_file_template, FileMode.Create), '\0', true);
                // Flattening stays off so the form fields remain in the copy. Flattening here
                // would leave SetPDF no fields to fill.
                _stamp.FormFlattening = false;

                //Disable Print menu item from acrobat reader
                _stamp.AddViewerPreference(PdfName.Hidetoolbar, new PdfBoolean(true));
                _stamp.AddViewerPreference(PdfName.Hidemenubar, new PdfBoolean(true));
                _stamp.AddViewerPreference(PdfName.Hidewindowui, new PdfBoolean(true));
                // Closing the stamper writes the copy to disk and closes its FileStream. SetPDF
                // opens the file by path right afterwards.
                _stamp.Close();

                _reader.Close();
              }
              catch (Exception _ex)
              {
                Log.Exception(_ex);
                // Clearing the path makes GeneratePDF report missing templates even though the row
                // existed. The half-written temp file is left on disk.
                _file_template = string.Empty;
              }
            }
          }
        }
      }


      // Either a readable temp PDF path or empty. Callers check it with String.IsNullOrEmpty
      // before using it.
      return _file_template;
    } // GetPDFTemplate

    // PURPOSE : Fills the fields with the corresponding values.
    //
    //  PARAMS:
    //      - INPUT: TaxType          - General form regarding the tax type
    //               IsForYear        - Indicates if the file corresponds to the yearly or general form      
    //               IsPreview        - Indicates if the document is only visual   
    //              
    // RETURNS:
    //      - List of fields
    //
    private List<JackpotFormMap> GetPDFFormValues(ENUM_TAX_TYPE TaxType, Boolean IsForYear, Boolean IsPreview)
    {
      // One empty list is handed to the chosen filler, which appends to it and returns the same
      // object, so the assignments below only rebind the same reference.
      List<JackpotFormMap> _fields = new List<JackpotFormMap>();

      // The tax type and yearly flag together pick one of four fillers: W2G, W-9, 1042-S or
      // W-8BEN.
      switch (TaxType)
      {
        case ENUM_TAX_TYPE.TAX_ON_AMOUNT_WON_MORE_THAN_5000:
          // The W2G tax type uses the W-9 as its yearly form. The prize-in-kind type uses the
          // W-8BEN as its yearly form and the 1042-S as its main form.
          _fields = (IsForYear ? FillTaxW9(_fields) : FillTaxW2G(_fields));
          break;
        case ENUM_TAX_TYPE.TAX_ON_PRIZE_IN_KIND:
          // For prize in kind, the main form is the 1042-S, and only this filler reads IsPreview.
          // The W-8BEN ignores it.
          _fields = (IsForYear ? FillTaxW8BEN(_fields) : FillTax1042S(_fields, IsPreview));
          break;
        default:
          // Other tax types return null instead of an empty list.
          return null;

      }

      // The list holds only name and value pairs. Nothing is checked against the template here,
      // and names missing from the template are dropped later by SetField.
      return _fields;
    } // GetPDFFormValues

    // PURPOSE : Gets the value that correspond from general prams table.     
    //
    //  PARAMS:
    //      - INPUT: TaxType     - General form regarding the tax type
    //                    
    //
    // RETURNS:
    //
    private void GetGeneralParamsForm(ENUM_TAX_TYPE TaxType)
    {
      StringBuilder _gps_reb_select;

      _gps_reb_select = new StringBuilder();

      // Column 0 is the full key, prefix included, such as "1042S.Box12a.WithholdingAgentEIN", and
      // the fillers index the dictionary with these exact strings.
      _gps_reb_select.AppendLine("SELECT GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE,'')  ");
      _gps_reb_select.AppendLine("FROM GENERAL_PARAMS                             ");
      // Only the JackpotTax group is read, so keys with the same name in other groups never reach
      // the forms.
      _gps_reb_select.AppendLine("WHERE GP_GROUP_KEY = 'JackpotTax'               ");
      // Keys matching '%.Tax%.Pct%' are rate settings and are left out of the form values. Rates
      // are read separately through TaxParameters.
      _gps_reb_select.AppendLine("  AND GP_SUBJECT_KEY NOT LIKE '%.Tax%.Pct%'     ");

      // For a tax type other than these two, neither prefix filter is added, so every JackpotTax
      // key except the rate keys is loaded.
      if (TaxType == ENUM_TAX_TYPE.TAX_ON_AMOUNT_WON_MORE_THAN_5000)
      {
        // With this filter the W2G type loads only "W2G." keys, so the 1042-S filler's keys are
        // absent and only the matching filler can run against this dictionary without a missing
        // key.
        _gps_reb_select.AppendLine("  AND GP_SUBJECT_KEY LIKE 'W2G.%'               ");
      }

      if (TaxType == ENUM_TAX_TYPE.TAX_ON_PRIZE_IN_KIND)
      {
        // For prize in kind, only "1042S." keys are loaded. These are the keys FillTax1042S
        // indexes for the withholding agent and the state name.
        _gps_reb_select.AppendLine("  AND GP_SUBJECT_KEY LIKE '1042S.%'             ");
      }

      // Runs in its own DB_TRX. Any error, including a duplicate key from Dictionary.Add,
      // propagates out of the constructor because nothing here catches it.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_gps_reb_select.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          using (SqlDataReader _sql_reader = _sql_cmd.ExecuteReader())
          {
            // Rows are added in the order the reader returns them. The order does not matter,
            // because access is by key only.
            while (_sql_reader.Read())
            {
              // Dictionary.Add throws on a duplicate key, so each GP_SUBJECT_KEY must appear only
              // once in the result. ISNULL in the query means column 1 is never DBNull, so
              // GetString(1) does not fail on empty parameters.
              m_gps_form.Add(_sql_reader.GetString(0), _sql_reader.GetString(1));
            }
          }
        }
      }
    } // GetGeneralParamsForm

    // PURPOSE : Fills the fields of the tax form required for players age less than 21
    //
    //  PARAMS:
    //      - INPUT: FormMap      - Fields to save the players values
    //
    // RETURNS:
    //     - Return a list consisting of PDF file fields
    //
    private List<JackpotFormMap> FillTaxW9(List<JackpotFormMap> FormMap)
    {
      String _player_location;
      String _player_ssn;

      // This default is always replaced by one of the two branches below, and both read from
      // PlayerTracking.
      _player_ssn = "";

      // When SSN functionality is off, the number of the first configured identification type is
      // printed in the SSN boxes instead.
      if (IdentificationTypes.ShowSSNFunctionalities())
      {
        // The stored SSN is taken as it is. The 3-2-4 split below expects nine digits with no
        // separators, and a dashed value such as "123-45-6789" would split into "123", "-4" and
        // "5-67".
        _player_ssn = this.CardData.PlayerTracking.SSN;
      }
      else
      {
        // Asks for the holder's number of the first configured identification type. The result
        // must be non-null because .Length is read below without a null check.
        _player_ssn = this.CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType1());
      }

      // Unlike the other forms, this location uses States.Abbreviation instead of the full state
      // name and has no country part. It takes the form "city, abbreviation, zip".
      _player_location = String.Format("{0}, {1}, {2}",
                                      this.CardData.PlayerTracking.HolderCity,
                                      States.Abbreviation(this.CardData.PlayerTracking.HolderFedEntity),
                                      this.CardData.PlayerTracking.HolderZip);

      // The W-9 template uses Page1 field names in the f1_ series, so these names only match that
      // template. On another form SetField would ignore them.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f1_1[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].Address[0].f1_7[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      // The location string built above goes into the Address[0] subnode next to the street line.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].Address[0].f1_8[0]", Value = _player_location });
      // The identifier is split 3-2-4 across three boxes. For example, "123456789" gives "123",
      // "45" and "6789". Each box falls back to zeros when the string is too short, so a
      // 4-character value prints "123", "00", "0000". The value must be non-null because .Length
      // is read directly.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].SSN[0].f1_11[0]", Value = (_player_ssn.Length >= 3 ? _player_ssn.Substring(0, 3) : "000") });
      // The middle box needs at least five characters. For a value of length 5 to 8, the first two
      // boxes are filled and the last box prints "0000".
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].SSN[0].f1_12[0]", Value = (_player_ssn.Length >= 5 ? _player_ssn.Substring(3, 2) : "00") });
      // Characters after the ninth are ignored because only Substring(5, 4) is taken.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].SSN[0].f1_13[0]", Value = (_player_ssn.Length >= 9 ? _player_ssn.Substring(5, 4) : "0000") });

      // Returns the same list passed in, now holding six fields.
      return FormMap;
    } // FillTaxW9

    // PURPOSE : Fills the fields of the tax form for players of any age
    //
    //  PARAMS:
    //      - INPUT: FormMap      - Fields to save the players values
    //
    // RETURNS:
    //     - Return a list consisting of PDF file fields
    //
    private List<JackpotFormMap> FillTaxW8BEN(List<JackpotFormMap> FormMap)
    {
      String _location_country;
      String _abbrev_of_country;
      String _country;
      String _country_birth_day;
      String _country_name_birth_day;
      String _player_location;

      // The address country id is converted into an abbreviation, a location name and a display
      // name. Only the display name in _country is used on this form.
      Countries.GetCountryInfo(this.CardData.PlayerTracking.HolderAddressCountry, out _abbrev_of_country, out _location_country, out _country);
      // The birth-country lookup also writes into _location_country, overwriting the value from
      // the address lookup; that variable is not read afterwards.
      Countries.GetCountryInfo((Int32)this.CardData.PlayerTracking.HolderBirthCountry, out _country_birth_day, out _location_country, out _country_name_birth_day);

      // The location is "city, state name, zip, country". For example, "Springfield, Illinois,
      // 62701, United States".
      _player_location = this.CardData.PlayerTracking.HolderCity + 
                         ", " + 
                         States.StateName(this.CardData.PlayerTracking.HolderFedEntity) + 
                         ", " + 
                         this.CardData.PlayerTracking.HolderZip + 
                         ", " + 
                         _country;

      // W-8BEN field names use the f_ series on Page1, with no copies, so each value is written
      // once.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_1[0]", Value = this.CardData.PlayerTracking.HolderName });
      // The birth country's display name, taken from the second lookup. It can differ from the
      // address country printed in f_5.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_2[0]", Value = _country_name_birth_day });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_3[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      // The location built above includes the full state name and the address country.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_4[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_5[0]", Value = _country  });
      // This box always gets the number of the first identification type, whatever the SSN
      // setting, unlike the W-9 and W2G fillers, which switch between SSN and that number.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_9[0]", Value = this.CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType1()) });
      // The birth date uses MM-dd-yyyy on this form, while the 1042-S uses yyyyMMdd.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Page1[0].f_12[0]", Value = this.CardData.PlayerTracking.HolderBirthDate.ToString("MM-dd-yyyy") });

      // Returns the same list with seven fields added.
      return FormMap;
    } // FillTaxW8BEN

    // PURPOSE : Fills the fields of the tax form for foreign players
    //
    //  PARAMS:
    //      - INPUT: FormMap      - Fields to save the players values
    //               IsPreview    - Indicates if the document is only visual
    //
    // RETURNS:
    //     - Return a list consisting of PDF file fields
    //
    private List<JackpotFormMap> FillTax1042S(List<JackpotFormMap> FormMap, Boolean IsPreview)
    {
      String _country;
      String _abbrev_of_country;
      String _location_country;
      String _player_location;

      // The same address-country lookup as the W-8BEN. The display name fills both the country box
      // and the end of the location string.
      Countries.GetCountryInfo(this.CardData.PlayerTracking.HolderAddressCountry, out _abbrev_of_country, out _location_country, out _country);

      _player_location = this.CardData.PlayerTracking.HolderCity + 
                         ", " + 
                         States.StateName(this.CardData.PlayerTracking.HolderFedEntity) + 
                         ", " + 
                         this.CardData.PlayerTracking.HolderZip + 
                         ", " + 
                         _country;

      // The unique form identifier is printed on every copy only for a final document. A preview
      // leaves the header blank, since the identifier is generated and stored separately.
      if (!IsPreview)
      {
        // Form1042sUFI must be set on HandPay before a final fill. Its ToString text is printed
        // unchanged in the header of each of the five copies.
        FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].PgHeader[0].f1_01[0]", Value = HandPay.Form1042sUFI.ToString() });
        FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].PgHeader[0].f1_01[0]", Value = HandPay.Form1042sUFI.ToString() });
        FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].PgHeader[0].f1_01[0]", Value = HandPay.Form1042sUFI.ToString() });
        FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].PgHeader[0].f1_01[0]", Value = HandPay.Form1042sUFI.ToString() });
        FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].PgHeader[0].f1_01[0]", Value = HandPay.Form1042sUFI.ToString() });
      }

      // Each 1042-S value is written to all five copies, A through E, with the same field path
      // under each copy node.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_03[0]", Value = "28" });
      // The same fixed text is written under each copy node. Only the copy letter in the path
      // changes.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_03[0]", Value = "28" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_03[0]", Value = "28" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_03[0]", Value = "28" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_03[0]", Value = "28" });

      // Formatted once with ToStringDecimal and reused for all five copies, so every copy prints
      // an identical base amount.
      String _printable_base = HandPay.PrintableBase.ToStringDecimal();
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_04[0]", Value = _printable_base });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_04[0]", Value = _printable_base });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_04[0]", Value = _printable_base });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_04[0]", Value = _printable_base });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_04[0]", Value = _printable_base });

      // Fixed text for the f1_05 box inside the Lines3_b subnode, repeated on all five copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });

      // Fixed "00" text for f1_06 in the same subnode, written on all copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });

      // The rate is read as a fraction and scaled to a percentage. Indexing with [0] takes the
      // first parameter row for the player's country, so that lookup must return at least one row.
      Decimal _card_tax_pct   = (Decimal)TaxParameters.Read(ENUM_TAX_TYPE.TAX_ON_PRIZE_IN_KIND, this.CardData.GetRelatedPlayerCountry)[0].TaxPct * 100;
      // Dividing by 1 and casting to int keeps the whole percent. For example, TaxPct 0.125 gives
      // 12.5, so the left part is 12.
      int _card_tax_pct_left  = (int)(_card_tax_pct / 1);
      // The fractional percent is scaled to hundredths and truncated, not rounded. For example,
      // 12.5 gives 50, and 12.345 gives 34 because the third decimal is dropped.
      int _card_tax_pct_right = (int)((_card_tax_pct % 1) * 100);

      // The whole percent goes to f1_07 and the hundredths to f1_08. For example, TaxPct 0.30
      // gives 30.00, which prints "30" and "00".
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _card_tax_pct_left.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _card_tax_pct_left.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _card_tax_pct_left.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _card_tax_pct_left.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _card_tax_pct_left.ToString() });

      // PadLeft keeps the hundredths part two characters wide. For example, a right part of 5
      // prints as "05" and 0 prints as "00".
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _card_tax_pct_right.ToString().PadLeft(2, '0') });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _card_tax_pct_right.ToString().PadLeft(2, '0') });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _card_tax_pct_right.ToString().PadLeft(2, '0') });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _card_tax_pct_right.ToString().PadLeft(2, '0') });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _card_tax_pct_right.ToString().PadLeft(2, '0') });

      // Fixed text for f1_09, the last box in the Lines3_b subnode, on all copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" });

      // Fixed "00" for f1_10 directly under LeftCol, on all copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_10[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_10[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_10[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_10[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_10[0]", Value = "00" });

      // Fixed "00" for f1_11, the same on all copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_11[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_11[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_11[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_11[0]", Value = "00" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_11[0]", Value = "00" });

      // PrintableTax1Amount is formatted once and then written to two boxes per copy, f1_14 and
      // f1_17.
      String _printable_tax_1_amount = HandPay.PrintableTax1Amount.ToStringDecimal();
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_14[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_14[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_14[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_14[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_14[0]", Value = _printable_tax_1_amount });
      // The second box for the same tax amount. Both boxes always print the same text.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_17[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_17[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_17[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_17[0]", Value = _printable_tax_1_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_17[0]", Value = _printable_tax_1_amount });

      // The m_gps_form indexer throws KeyNotFoundException when the general parameter row is
      // missing, which aborts the whole fill for this form.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
      // The agent EIN comes from general parameters, not from the card data, so it is the same on
      // every 1042-S.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });

      // Fixed "02" for f1_20, and the block below writes the same text to f1_21.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_20[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_20[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_20[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_20[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_20[0]", Value = "02" });

      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_21[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_21[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_21[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_21[0]", Value = "02" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_21[0]", Value = "02" });

      // The withholding agent name from general parameters. A missing key throws here as it does
      // for the EIN.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });

      // The agent street address, taken from one parameter value.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });

      // City, state, country and ZIP come from a single parameter value, printed as stored with no
      // formatting.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });

      // The holder's name from card data goes in f1_28 on every copy.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_28[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_28[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_28[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_28[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_28[0]", Value = this.CardData.PlayerTracking.HolderName });

      // The address country's display name, from the lookup at the start of this method.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_29[0]", Value = _country });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_29[0]", Value = _country });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_29[0]", Value = _country });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_29[0]", Value = _country });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_29[0]", Value = _country });

      // The first address line only. No other address line is printed on this form.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_30[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_30[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_30[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_30[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_30[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });

      // The "city, state name, zip, country" string built above.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_31[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_31[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_31[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_31[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_31[0]", Value = _player_location });

      // Fixed text for f1_33 in the right column, on all copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_33[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_33[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_33[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_33[0]", Value = "16" });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_33[0]", Value = "16" });

      // The account id is printed in this box on every copy.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_38[0]", Value = this.CardData.AccountId.ToString() });
      // The account id goes in f1_38. It is the same id used for the yearly-form check and the
      // card lookup.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_38[0]", Value = this.CardData.AccountId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_38[0]", Value = this.CardData.AccountId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_38[0]", Value = this.CardData.AccountId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_38[0]", Value = this.CardData.AccountId.ToString() });

      // The birth date is printed as eight digits, year first, with no separators, on all five
      // copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_39[0]", Value = this.CardData.PlayerTracking.HolderBirthDate.ToString("yyyyMMdd") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_39[0]", Value = this.CardData.PlayerTracking.HolderBirthDate.ToString("yyyyMMdd") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_39[0]", Value = this.CardData.PlayerTracking.HolderBirthDate.ToString("yyyyMMdd") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_39[0]", Value = this.CardData.PlayerTracking.HolderBirthDate.ToString("yyyyMMdd") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_39[0]", Value = this.CardData.PlayerTracking.HolderBirthDate.ToString("yyyyMMdd") });

      // This reads Tax2Amount directly rather than a Printable property, unlike the base and tax 1
      // amounts above.
      string _printable_tax_2_amount = HandPay.Tax2Amount.ToStringDecimal();
      // The same tax 2 text is written to f1_56 on each copy.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_56[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_56[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_56[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_56[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_56[0]", Value = _printable_tax_2_amount });

      // The state name comes from general parameters, not from the holder's state.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });

      // Returns the same list, with every value repeated for copies A to E.
      return FormMap;
    } // FillTax1042s

    // PURPOSE : Fills the fields of the W2G tax form
    //
    //  PARAMS:
    //      - INPUT: FormMap      - Fields to save the players values
    //
    // RETURNS:
    //     - Return a list consisting of PDF file fields
    //
    private List<JackpotFormMap> FillTaxW2G(List<JackpotFormMap> FormMap)
    {
      String _payer_block;
      String _player_location;

      // Both strings are given a value here and reassigned below before any use.
      _payer_block = "";
      _player_location = "";

      // The payer block is four lines: name, street, "city state zip", and country. Every part
      // must exist as a W2G general parameter, or the indexer throws.
      _payer_block = m_gps_form["W2G.PayerName"] + Environment.NewLine
                    + m_gps_form["W2G.PayerStreetAddress"] + Environment.NewLine
                    + m_gps_form["W2G.PayerCity"] + " " + m_gps_form["W2G.PayerState"] + " " + m_gps_form["W2G.PayerZIP"] + Environment.NewLine
                    + m_gps_form["W2G.PayerCountry"];

      String _abbrev_of_country;
      String _location_country;
      String _country;
      // Only the display name _country is used. The abbreviation and location outputs are not
      // read.
      Countries.GetCountryInfo(this.CardData.PlayerTracking.HolderAddressCountry, out _abbrev_of_country, out _location_country, out _country);
      // The same "city, state name, zip, country" format as the 1042-S and W-8BEN location lines.
      _player_location = this.CardData.PlayerTracking.HolderCity + ", " + States.StateName(this.CardData.PlayerTracking.HolderFedEntity) + ", " + this.CardData.PlayerTracking.HolderZip + ", " + _country;

      // Each W2G value is written to six copies, A, B, C, D, 1 and 2. The LeftCol/RightCol names
      // match one template layout, and the Col_Left/Col_Right names further down match another.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_1[0]", Value = _payer_block });
      // The payer block contains line breaks, so the template field must be multiline to show all
      // four lines.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_1[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_1[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_1[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_1[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_1[0]", Value = _payer_block });
      // The payer FIN is taken from general parameters. A missing "W2G.PayerFIN" row throws here.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
      // The payer phone is also a general parameter and is printed as stored.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      // The holder's name is printed on all six copies.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_4[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_4[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_4[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_4[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_4[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_4[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_5[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_5[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_5[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_5[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_5[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_5[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      // The location is the same string that goes to the Col_Left f1_06 boxes further down.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_6[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_6[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_6[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_6[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_6[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_6[0]", Value = _player_location });
      // Amount uses plain ToString rather than ToStringDecimal, so its format depends on the
      // amount's type. The same text also fills the Box14 and Box16 boxes.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
      // In a .NET custom format, '/' stands for the current culture's date separator, so the
      // printed separator can differ from a slash.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      // The wager type comes from a general parameter, so every W2G shows the same text.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });

      // Tax1Amount is printed in Box4. The same string is later passed to AddFields2021 as the
      // federal tax amount.
      String _printable_tax_on_winnings = HandPay.Tax1Amount.ToStringDecimal();
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box4[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box4[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box4[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box4[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box4[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box4[0].f1_10[0]", Value = _printable_tax_on_winnings });
      // The handpay id is printed in f1_11 on every copy.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      // The terminal id from the handpay, which is not the cashier terminal name printed in f1_16.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });

      // The cashier text is "user name - terminal name".
      String _cashier = CashierSessionData.UserName + " - " + CashierSessionData.TerminalName;
      // The cashier text built above goes into f1_14.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_14[0]", Value = _cashier });

      // This uses the same rule as the W-9 filler: the SSN when SSN functionality is on, and
      // otherwise the number of the first configured identification type.
      String _player_ssn = "";
      // The identifier choice is made once here and reused for the Col_Right boxes and for
      // AddFields2021.
      if (IdentificationTypes.ShowSSNFunctionalities())
      {
        _player_ssn = this.CardData.PlayerTracking.SSN;
      }
      else
      {
        _player_ssn = this.CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType1());
      }
      // The same identifier is written twice per copy, in f1_15 and again in f1_17.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_15[0]", Value = _player_ssn });
      // The cashier session's terminal name, printed without the user name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      // The second box with the same identifier value.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_17[0]", Value = _player_ssn });

      // The second configured identification type is printed in the driver licence box. It may be
      // empty if the holder has no number of that type.
      String _player_driver_license = this.CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType2());
      // The second identification type's number is also passed to AddFields2021 as DriveLicense.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_18[0]", Value = _player_driver_license });
      // The payer state parameter fills this box as well as the payer block's city line.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      // Box14 repeats the winnings amount text used in Box1.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      // Tax2Amount is formatted once for Box15 and passed to AddFields2021 as the state tax
      // amount.
      String _printable_tax_2_amount = HandPay.Tax2Amount.ToStringDecimal();
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      // Box16 repeats the winnings amount again.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      // Tax3Amount goes to Box17 and is passed to AddFields2021 as the local tax amount.
      String _printable_tax_3_amount = HandPay.Tax3Amount.ToStringDecimal();
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      // The locality comes from a general parameter and is the last LeftCol/RightCol field.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });

      // These fields repeat the values above under the alternate Col_Left/Col_Right layout names,
      // so templates that use either naming scheme are filled.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_01[0]", Value = _payer_block });
      // Col_Left numbering starts at f1_01, two digits, while the LeftCol names above use f1_1
      // without the leading zero.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_01[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_01[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_01[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_01[0]", Value = _payer_block });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_01[0]", Value = _payer_block });
      // The payer FIN goes in f1_02 for this layout. AddFields2021 later reuses the same full name
      // for the payer block.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_02[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_02[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_02[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_02[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_02[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_02[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_04[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_04[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_04[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_04[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_04[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_04[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_06[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_06[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_06[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_06[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_06[0]", Value = _player_location });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_06[0]", Value = _player_location });
      // Col_Right keeps the Box1 subnode around f1_07, as RightCol does above.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].Box1[0].f1_07[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].Box1[0].f1_07[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].Box1[0].f1_07[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].Box1[0].f1_07[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].Box1[0].f1_07[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].Box1[0].f1_07[0]", Value = HandPay.Amount.ToString() });
      // The date is in f1_08 directly under Col_Right. In the later layout the same full name is
      // reused inside Box1 with the amount.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_08[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_08[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_08[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_08[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_08[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_08[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      // The wager type in f1_09, a name that AddFields2021 also uses for the date.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_09[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_09[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_09[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_09[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_09[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_09[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      // In this layout f1_10 sits directly under Col_Right, without the Box4 subnode that RightCol
      // uses.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_10[0]", Value = _printable_tax_on_winnings });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_10[0]", Value = _printable_tax_on_winnings });
      // Handpay id in f1_11. The later layout puts the federal tax amount under this same name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
      // The cashier text in f1_14. AddFields2021 adds no field with this name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_14[0]", Value = _cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_14[0]", Value = _cashier });
      // The identifier in f1_15, then again in f1_17 below.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_15[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_16[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_17[0]", Value = _player_ssn });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_17[0]", Value = _player_ssn });
      // The second identification number in f1_18, as in the RightCol layout.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_18[0]", Value = _player_driver_license });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
      // f1_20 sits directly under Col_Right here, with no Box14 subnode, unlike the RightCol name
      // above.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_20[0]", Value = HandPay.Amount.ToString() });
      // Box15 keeps its subnode in this layout, so the name differs from the later layout's
      // Box15.f1_22.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].Box15[0].f1_21[0]", Value = _printable_tax_2_amount });
      // f1_22 has no Box16 subnode in this layout.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_22[0]", Value = HandPay.Amount.ToString() });
      // Box17 keeps its subnode around f1_23 for the local tax amount.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].Box17[0].f1_23[0]", Value = _printable_tax_3_amount });
      // The locality in f1_24 directly under Col_Right. The later layout moves it to f1_25.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });

      // The layout check uses the current clock year, not the handpay date. From 2021 on, the
      // 2021-layout field names are appended on top of the older ones, and whichever set matches
      // the template gets filled.
      if (DateTime.Now.Year >= 2021)
      {
        // The eight strings passed are the values computed above, so both layouts print the same
        // data. AddFields2021 appends to FormMap and returns that same list.
        FormMap = AddFields2021(_payer_block, _player_location, _printable_tax_on_winnings, _cashier, _player_ssn, _player_driver_license, _printable_tax_2_amount, _printable_tax_3_amount, FormMap);
      }

      // Below the year check, the list holds only the LeftCol/RightCol and Col_Left/Col_Right
      // sets. Otherwise the later-layout set is appended at its end.
      return FormMap;
    } // FillTaxW2G

    // PURPOSE : Fills the fields of the W2G tax form for the year 2021
    //
    //  PARAMS:
    //      - INPUT: PayerBlock             - Payer block
    //               PlayerBlock            - Player location
    //               FederalTaxAmount       - Federal tax amount
    //               Cashier                - Cashier
    //               SSN                    - SSN
    //               DriveLicense           - Drive license
    //               StateTaxAmount         - State tax amount
    //               LocalTaxAmount         - Local tax amount
    //               FormMap                - Fields to save the players values
    // RETURNS:
    //     - Return a list consisting of PDF file fields
    //
    private List<JackpotFormMap> AddFields2021(String PayerBlock, String PlayerBlock, String FederalTaxAmount, String Cashier, String SSN, String DriveLicense, String StateTaxAmount, String LocalTaxAmount, List<JackpotFormMap> FormMap)
    {
      // The copy header year is the only value in the later layout that is not taken from the
      // parameters or fields.
      String _year;
      
      // The "yy" format gives a two-digit year for the copy headers, taken from the current date.
      // For example, 2024 prints "24".
      _year = DateTime.Now.ToString("yy");

      // Header node names include the copy label, such as CopyAHeader or Copy1Header, so each copy
      // has its own name pattern.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].CopyAHeader[0].f1_01[0]", Value = _year });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].CopyBHeader[0].f1_01[0]", Value = _year });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].CopyCHeader[0].f1_01[0]", Value = _year });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].CopyDHeader[0].f1_01[0]", Value = _year });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Copy1Header[0].f1_01[0]", Value = _year });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Copy2Header[0].f1_01[0]", Value = _year });

      // In the 2021 layout the field numbers are shifted by one (f1_02 holds the payer block), so
      // the same values go to different field names.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_02[0]", Value = PayerBlock });
      // Several full names in this method equal names added earlier under Col_Left and Col_Right.
      // SetPDF applies the list in order, so for a shared name the value written here is the one
      // that stays, such as the payer block replacing the FIN in Col_Left f1_02.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_02[0]", Value = PayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_02[0]", Value = PayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_02[0]", Value = PayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_02[0]", Value = PayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_02[0]", Value = PayerBlock });
      // FIN moves to f1_03, where the earlier Col_Left entry put the phone number.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_03[0]", Value = m_gps_form["W2G.PayerFIN"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_04[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_04[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_04[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_04[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_04[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_04[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_05[0]", Value = this.CardData.PlayerTracking.HolderName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_06[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_06[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_06[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_06[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_06[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_06[0]", Value = this.CardData.PlayerTracking.HolderAddress01 });
      // The player location gets f1_07 in Col_Left, a name the earlier Col_Left set does not use.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Left[0].f1_07[0]", Value = PlayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Left[0].f1_07[0]", Value = PlayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Left[0].f1_07[0]", Value = PlayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Left[0].f1_07[0]", Value = PlayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Left[0].f1_07[0]", Value = PlayerBlock });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Left[0].f1_07[0]", Value = PlayerBlock });
      // The amount goes inside Box1 under f1_08, a different full name from the earlier Col_Right
      // date field.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].Box1[0].f1_08[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].Box1[0].f1_08[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].Box1[0].f1_08[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].Box1[0].f1_08[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].Box1[0].f1_08[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].Box1[0].f1_08[0]", Value = HandPay.Amount.ToString() });
      // The date in f1_09 replaces the wager type written earlier under the same Col_Right name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_09[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_09[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_09[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_09[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_09[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_09[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
      // The wager type moves to f1_10, which replaces the earlier federal tax text in that name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_10[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_10[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_10[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_10[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_10[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_10[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
      // The federal tax amount, meaning Tax1Amount formatted by the caller, goes in f1_11.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_11[0]", Value = FederalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_11[0]", Value = FederalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_11[0]", Value = FederalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_11[0]", Value = FederalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_11[0]", Value = FederalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_11[0]", Value = FederalTaxAmount });
      // Handpay id in f1_12, which replaces the earlier terminal id under this name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_12[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_12[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_12[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_12[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_12[0]", Value = HandPay.HandpayId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_12[0]", Value = HandPay.HandpayId.ToString() });
      // Terminal id in f1_13. This layout skips f1_14 and continues at f1_15.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_13[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_13[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_13[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_13[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_13[0]", Value = HandPay.TerminalId.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_13[0]", Value = HandPay.TerminalId.ToString() });
      // The cashier text moves to f1_15 and replaces the earlier identifier there.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_15[0]", Value = Cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_15[0]", Value = Cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_15[0]", Value = Cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_15[0]", Value = Cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_15[0]", Value = Cashier });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_15[0]", Value = Cashier });
      // The identifier goes first to f1_16, and again to f1_18 below.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_16[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_16[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_16[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_16[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_16[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_16[0]", Value = SSN});
      // The cashier terminal name, in f1_17 for this layout.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_17[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_17[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_17[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_17[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_17[0]", Value = CashierSessionData.TerminalName });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_17[0]", Value = CashierSessionData.TerminalName });
      // The second identifier box, replacing the earlier second identification number under f1_18.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_18[0]", Value = SSN});
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_18[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_18[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_18[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_18[0]", Value = SSN });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_18[0]", Value = SSN});
      // The second identification number moves to f1_19.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_19[0]", Value = DriveLicense });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_19[0]", Value = DriveLicense});
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_19[0]", Value = DriveLicense });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_19[0]", Value = DriveLicense });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_19[0]", Value = DriveLicense });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_19[0]", Value = DriveLicense});
      // The payer state moves to f1_20, replacing the earlier amount under this name.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_20[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_20[0]", Value = m_gps_form["W2G.PayerState"]});
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_20[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_20[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_20[0]", Value = m_gps_form["W2G.PayerState"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_20[0]", Value = m_gps_form["W2G.PayerState"]});
      // The amount goes in f1_21 directly under Col_Right, not inside Box15.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_21[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_21[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_21[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_21[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_21[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_21[0]", Value = HandPay.Amount.ToString() });
      // The state tax amount sits inside Box15 under f1_22, a full name not used by the earlier
      // set.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].Box15[0].f1_22[0]", Value = StateTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].Box15[0].f1_22[0]", Value = StateTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].Box15[0].f1_22[0]", Value = StateTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].Box15[0].f1_22[0]", Value = StateTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].Box15[0].f1_22[0]", Value = StateTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].Box15[0].f1_22[0]", Value = StateTaxAmount });
      // The amount is repeated in f1_23 directly under Col_Right.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_23[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_23[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_23[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_23[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_23[0]", Value = HandPay.Amount.ToString() });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_23[0]", Value = HandPay.Amount.ToString() });
      // The local tax amount is inside Box17 under f1_24.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].Box17[0].f1_24[0]", Value = LocalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].Box17[0].f1_24[0]", Value = LocalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].Box17[0].f1_24[0]", Value = LocalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].Box17[0].f1_24[0]", Value = LocalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].Box17[0].f1_24[0]", Value = LocalTaxAmount });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].Box17[0].f1_24[0]", Value = LocalTaxAmount });
      // The locality is the last field, in f1_25.
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyA[0].Col_Right[0].f1_25[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyB[0].Col_Right[0].f1_25[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyC[0].Col_Right[0].f1_25[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].CopyD[0].Col_Right[0].f1_25[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy1[0].Col_Right[0].f1_25[0]", Value = m_gps_form["W2G.Box18.Locality"] });
      FormMap.Add(new JackpotFormMap() { PDFFormField = "topmostSubform[0].Copy2[0].Col_Right[0].f1_25[0]", Value = m_gps_form["W2G.Box18.Locality"] });

      // Returns the list it received, now extended with this layout's names for all six copies.
      return FormMap;
    } // AddFields2021

    // PURPOSE : Print method that prints directly to printer without opening the form using ghostscript.     
    //
    //  PARAMS:
    //      - INPUT: PdfFile        - Pdf file to print
    //               PrinterName    - Printer name    
    // RETURNS:
    //     - True if completed successfully
    //
    public Boolean Print(String PdfFile, String PrinterName)
    {
      // Printing goes straight to the named printer through Ghostscript without opening the file.
      // The result only reports whether the print call succeeded.
      if (!GSPrint.Print(new GhostScriptParameter(PdfFile, 1, PrinterName)))
      {
        return false;
      }

      // GSPrint's result is returned unchanged. There is no catch here, so an exception from
      // GSPrint propagates to the caller.
      return true;
    }

    // PURPOSE: Populates the given document list with the content of a file.
    //
    //  PARAMS:
    //    - INPUT: DocList      - Document list to populate
    //             SourceFile   - File to read
    //
    // RETURN:
    //     
    private void GenerateDocList(DocumentList DocList, String SourceFile)
    {
      FileStream _file;
      Byte[] _buffer;

      try
      {
        // read file to get bytes
        _file = File.OpenRead(SourceFile);
        // The using block closes the stream before the document is added, so no handle stays open
        // on the temp file afterwards.
        using (_file)
        {
          // The buffer is sized to the file's length at this moment. An empty file gives a
          // zero-length document that is still added to the list.
          _buffer = new Byte[_file.Length];
          // A single Read call is relied on to fill the buffer, and the length cast to Int32 limits
          // the file to under 2 GB. A read failure is only logged, and the document list is then
          // missing this file.
          _file.Read(_buffer, 0, (Int32)_file.Length);
        }
        ((List<IDocument>)DocList).Add(new ReadOnlyDocument(SourceFile, _buffer));
      }
      catch (Exception)
      {
        // Only a fixed message is logged, without the exception, and the caller cannot tell that
        // the list is shorter than expected.
        Log.Error("Error on GenerateDocList trying to read content from file.");
      }
    }

    // PURPOSE : Data Base insert into documents.     
    //
    //  PARAMS:
    //      - INPUT: 
    //
    // RETURNS:
    //     - DocumentId generated by SQL
    //
    public Int64 SavePDFToDB(Int64 OperationId, DOCUMENT_TYPE DocType, DocumentList DocList, SqlTransaction SqlTx)
    {
      StringBuilder _sql_sb;
      SqlCommand _sql_cmd;
      SqlParameter _param_document_id;
      Int64 _document_id;

      // This 0 is replaced by the output id, unless the insert throws first.
      _document_id = 0;

      // Use SCOPE_IDENTITY to return Id at the same time.
      _sql_sb = new StringBuilder();
      // The row is created with only its type. The data column is filled by the second statement,
      // once the id is known.
      _sql_sb.AppendLine("INSERT INTO DOCUMENTS ( DOC_TYPE )                        ");
      _sql_sb.AppendLine("               VALUES ( @pDocumentType   )                ");
      // SCOPE_IDENTITY in the same batch returns the id of this insert, unaffected by inserts made
      // by triggers or other sessions.
      _sql_sb.AppendLine("                  SET   @pDocumentId = SCOPE_IDENTITY()   ");

      // All three statements run on the caller's SqlTx and none is caught here, so an exception
      // leaves commit or rollback to the caller's transaction handling.
      using (_sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
      {
        // The enum is cast to Int32 to match the Int parameter type. The second statement below
        // passes the enum without a cast.
        _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = (Int32)DocType;
        _param_document_id = _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt);
        _param_document_id.Direction = ParameterDirection.Output;

        // A row count other than 1 is only logged. The method still reads the output id and
        // continues with the same transaction.
        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          Misc.WriteLog("Documents.Save - END - ERROR INSERT   DOCUMENTS", Log.Type.Error);
        }

        // If the insert generated no identity, the output parameter holds DBNull and
        // Convert.ToInt64 throws, so a returned id always comes from this insert.
        _document_id = Convert.ToInt64(_param_document_id.Value);
      }

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("UPDATE DOCUMENTS SET   DOC_TYPE        = @pDocumentType    ");
      _sql_sb.AppendLine("                     , DOC_MODIFIED    = GETDATE()         ");
      _sql_sb.AppendLine("                     , DOC_DATA        = @pData            ");
      _sql_sb.AppendLine("               WHERE   DOC_DOCUMENT_ID = @pDocumentId      ");

      using (_sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
      {

        // The type is written again together with the data. Its value is the same as in the
        // insert.
        _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocType;
        // The stored data is the whole document list, that is, the main form plus the yearly form
        // when one was added.
        _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DocList.ConvertToBinary();
        // The update targets the row inserted above by its new id.
        _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = _document_id;

        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          Misc.WriteLog("Documents.Save - END - ERROR UPDATE DOCUMENTS", Log.Type.Error);
        }

        // This message is written after the update whatever the row count was, so it appears even
        // after the error message above.
        Misc.WriteLog("Documents.Save - END - OK", Log.Type.Error);
      }

      _sql_sb = new StringBuilder();
      // The generated flag and the document id are written to the prize row in one statement.
      _sql_sb.AppendLine("UPDATE   ACCOUNT_MAJOR_PRIZES                           ");
      _sql_sb.AppendLine("   SET   AMP_GENERATED_DOCUMENT = @pGeneratedDocument   ");
      _sql_sb.AppendLine("       , AMP_DOCUMENT_ID1 = @pDocumentId                ");
      // The prize row is linked by operation id. If no row matches, the mismatch is only logged,
      // and the new document id is still returned.
      _sql_sb.AppendLine(" WHERE   AMP_OPERATION_ID = @pOperationId               ");

      using (_sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
      {
        _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
        // A bit value of true marks the prize row as having a generated document.
        _sql_cmd.Parameters.Add("@pGeneratedDocument", SqlDbType.Bit).Value = true;
        // Update1042sIdentifier later matches the prize row on AMP_DOCUMENT_ID1, so this is the
        // link it depends on.
        _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = _document_id;

        if (_sql_cmd.ExecuteNonQuery() != 1)
        {
          Misc.WriteLog("Documents.Save - END - ERROR UPDATE DOCUMENTS", Log.Type.Error);
        }
      }

      // The caller keeps this id to pass to Update1042sIdentifier.
      return _document_id;
    }

    // PURPOSE : Allows to upload the Unique Identifier and save it in the ACCOUNT_MAJOR_PRIZES table as well as in the document.     
    //
    //  PARAMS:
    //      - INPUT: 
    //
    // RETURNS:
    //
    public void Update1042sIdentifier(Int64 OperationId, Int64 DocumentId, Int64 UniqueIdentifier, SqlTransaction SqlTx)
    {
      StringBuilder _sql_sb;
      SqlCommand _sql_cmd;

      // The whole method is inside one try, so any failure, including a null m_document_list, is
      // reduced to a log line and the caller gets no signal.
      try
      {
        // DOC_TYPE is left unchanged here. Only the data and the modified time are replaced.
        _sql_sb = new StringBuilder();
        // The tab characters are whitespace inside the SQL text only and do not affect the
        // statement.
        _sql_sb.AppendLine("UPDATE DOCUMENTS\t\t\t\t\t\t\t\t\t\t\t\t\t\t");
        _sql_sb.AppendLine("\tSET   DOC_MODIFIED    = GETDATE()         ");
        _sql_sb.AppendLine("\t\t\t, DOC_DATA        = @pData            ");
        _sql_sb.AppendLine("WHERE   DOC_DOCUMENT_ID = @pDocumentId      ");

        using (_sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
        {
          // The document list held by this instance, from the last GeneratePDF call, replaces the
          // stored data. GeneratePDF must have run on this instance before this call.
          _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = m_document_list.ConvertToBinary();
          // DocumentId must be the id that SavePDFToDB returned for the same operation, because
          // the second update checks it against the prize row.
          _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;

          // A row count other than 1 only writes a log line, and the method continues to the prize
          // update.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Misc.WriteLog("Documents.Save - END - ERROR UPDATE DOCUMENTS", Log.Type.Error);
          }

          Misc.WriteLog("Documents.Save - END - OK", Log.Type.Error);
        }

        // Because the catch below swallows everything, the document update may already have run
        // when this statement fails.
        _sql_sb = new StringBuilder();
        _sql_sb.AppendLine("UPDATE   ACCOUNT_MAJOR_PRIZES                                  ");
        _sql_sb.AppendLine("   SET   AMP_1042S_UNIQUE_FORM_IDENTIFIER = @pUniqueIdentifier ");
        _sql_sb.AppendLine(" WHERE   AMP_OPERATION_ID = @pOperationId                      ");
        // The identifier is written only when the prize row is already linked to this document
        // through AMP_DOCUMENT_ID1, as set by SavePDFToDB.
        _sql_sb.AppendLine(" AND     AMP_DOCUMENT_ID1 = @pDocumentId                       ");

        using (_sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
        {
          _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
          _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = DocumentId;
          // This is the value from Generate104sUniqueIdentifier. A 0 from that method would also
          // be stored as it is.
          _sql_cmd.Parameters.Add("@pUniqueIdentifier", SqlDbType.BigInt).Value = UniqueIdentifier;

          // When the prize row is not linked to this document, no row changes and only a log line
          // records it.
          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Misc.WriteLog("Documents.Save - END - ERROR UPDATE 1042s Unique Identifier", Log.Type.Error);
          }
        }
      }
      catch
      {
        // Exception details are dropped, and the caller's transaction stays open for it to commit
        // or roll back.
        Misc.WriteLog("Error - Update1042sIdentifier()", Log.Type.Error);
      }
    }

    // PURPOSE : Allow to generate the Unique Identifier      
    //
    //  PARAMS:
    //      - INPUT: 
    //
    // RETURNS:
    //     - Unique identifier
    //
    public long Generate104sUniqueIdentifier(SqlTransaction SqlTx)
    {
      Int64 _number;
      Int32 _site_identifier;
      String _number_format;
      String _site_identifier_format;

      // Starts at 0, the same value returned on every failure path, so 0 cannot also be a valid
      // identifier.
      _number = 0;
      // D7 pads with leading zeros to seven digits and never shortens a longer number.
      _number_format = "{0:D7}";
      // D3 pads the site identifier to three digits, so for sites 0 to 999 the last three digits
      // of the result are always the site.
      _site_identifier_format = "{0:D3}";

      // The site identifier is read outside the try block, so an exception from it propagates
      // instead of being turned into 0. The "{0:D3}" format only pads, so a site number above 999
      // adds digits to the identifier.
      _site_identifier = Misc.SiteIdentifier();

      try
      {
        // A failed sequence read returns 0 rather than throwing, so callers must treat 0 as "no
        // identifier". The sequence is read inside the caller's transaction, so rolling that
        // transaction back also discards the consumed value.
        if (!Sequences.GetValue(SqlTx, SequenceId.Sequence1042sUniqueFormIdentifier, out _number))
        {
          // The sequence read failed without an exception. 0 is returned without touching the site
          // or format steps.
          return 0;
        }

        // The identifier is the sequence value padded to at least 7 digits with the 3-digit site
        // identifier appended, then parsed back as a number. For example, sequence 42 and site 5
        // give "0000042" + "005" = "0000042005", which parses to 42005 because the leading zeros
        // are lost. D7 only pads and never truncates, so a sequence above 9999999 makes the number
        // longer. Any parse failure, including Int64 overflow, is caught below and yields 0.
        _number = Convert.ToInt64(string.Format(_number_format, _number) + string.Format(_site_identifier_format, _site_identifier));
      }
      catch (Exception)
      {
        // Any exception here, from the sequence read or the parse, is turned into 0 without
        // logging.
        return 0;
      }

      // For site identifiers 0 to 999, the result equals sequence times 1000 plus site. For
      // example, sequence 42 at site 5 gives 42005, so different sequence values at one site never
      // produce the same identifier.
      return _number;
    }

    #endregion Private Methods
  }
}
