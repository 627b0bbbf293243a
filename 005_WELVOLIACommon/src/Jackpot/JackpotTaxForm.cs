/*
 * Builds, prints and stores the tax paperwork for one hand pay: a per-payout form chosen by the
 * hand pay's tax type (TAX_W2G or TAX_1042S) and, when the account is due, a yearly form for the
 * same tax type. The constructor loads the matching JackpotTax general params into m_gps_form and
 * reads the account's card data. DisplayPDFForm copies the stored template bytes from
 * JACKPOT_TAX_TEMPLATE into a temp PDF, fills its AcroForm fields from a list of field/value pairs
 * built by one of the Fill methods, and prints the result on the hand pay's configured printer.
 * Each filled PDF is read back into m_document_list, and that list is saved as one DOCUMENTS row
 * linked to the operation in ACCOUNT_MAJOR_PRIZES. The yearly form reuses FilesList and
 * m_document_list created by DisplayPDFForm, so it runs only inside that call, after the first
 * form. ExistTemplates and GetExistTemplatesError are static helpers that work without an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;
using System.Windows.Forms;

namespace WELVOLIA.Common.Jackpot
{
    /// <summary>
    /// One instance serves one hand pay. The constructor captures the inputs and runs both database
    /// reads, and DisplayPDFForm is the single public step that produces, prints and saves the
    /// forms.
    /// </summary>
    public class JackpotTaxForm
    {
        
        /// <summary>
        /// General params of group JackpotTax for the current tax type, keyed by GP_SUBJECT_KEY,
        /// with NULL values turned into empty strings. The Fill methods read it by exact key, so a
        /// key missing from the table makes the indexer throw KeyNotFoundException while the field
        /// list is being built.
        /// </summary>
        private Dictionary<String, String> m_gps_form;
        /// <summary>
        /// Filled PDFs collected for saving. DisplayPDFForm creates it, DisplayYearlyTaxForm
        /// appends to it, and SavePDFToDB serializes the whole list into one blob.
        /// </summary>
        DocumentList m_document_list; 

        /// <summary>
        /// Paths from the last DisplayPDFForm call, added in pairs: the filled output first, then
        /// its temp template copy. It stays null until DisplayPDFForm runs.
        /// </summary>
        public List<String> FilesList { get; set; }
        /// <summary>
        /// Copied from HandPay.TaxType in the constructor. It picks both the template and the field
        /// set; any value other than TAX_W2G or TAX_1042S yields no template, so nothing is
        /// printed.
        /// </summary>
        public CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType { get; set; }

        public HandPayCommon HandPay { get; set; }

        public CardData CardData { get; set; }

        /// <summary>
        /// Path of the most recently printed PDF. After a yearly form is produced it points at that
        /// second file, not at the payout form.
        /// </summary>
        public String PrintFilePath { get; set; }

        public CashierSessionInfo CashierSessionData { get; set; }

        /// <summary>
        /// Refers to the same dictionary instance as m_gps_form, so a change made through either is
        /// seen by both.
        /// </summary>
        public Dictionary<String, String> GeneralParamsForm { get; set; }

        /// <summary>
        /// SavePDFToDB uses it to find the ACCOUNT_MAJOR_PRIZES row that gets linked to the saved
        /// document.
        /// </summary>
        public Int64 OperationId { get; set; }

        /// <summary>
        /// Order matters here. m_gps_form must exist before GetGeneralParamsForm adds to it, and
        /// that query uses the parameter HandPay.TaxType because the property is still unset at
        /// that point. Both database reads run during construction, so a failing query or a
        /// duplicate parameter key makes the constructor throw.
        /// </summary>
        public JackpotTaxForm(HandPayCommon HandPay, CashierSessionInfo CashierSessionData, Int64 OperationId)
        {
            // Created empty here; GetGeneralParamsForm fills it straight away, and it is not
            // reloaded later in the object's life.
            m_gps_form = new Dictionary<String, String>(); 
 
            // Get Basic General Params (Partial, not all)
            GetGeneralParamsForm(HandPay.TaxType);

            // Getting the Card Data from DB
            CardData _card_data = new CardData ();
            // CardData here names the type, so this is a static call that fills _card_data from
            // the database for the hand pay's account. The property of the same name is assigned
            // only a few lines below.
            CardData.DB_CardGetAllData(HandPay.Card.AccountId, _card_data);

            this.HandPay = HandPay;
            // Exposes the loaded parameters publicly without copying them.
            GeneralParamsForm = m_gps_form;
            CardData = _card_data;
            TaxType = HandPay.TaxType;
            this.CashierSessionData = CashierSessionData;
            this.OperationId = OperationId;
        }

        /// <summary>
        /// Returns false only when no template can be prepared. Otherwise the finally block reads,
        /// prints and saves whatever was produced, even when filling throws. In that case the
        /// exception still reaches the caller after the save, and true is not returned.
        /// </summary>
        public Boolean DisplayPDFForm()
        {
            String _file_path;
            String _template_path;

            // The output path is chosen before the template is fetched, so the filled file and the
            // template copy are two separate temp files.
            _file_path = GetFilePath();

            // Get PDF Template for Corresponding TaxType:
            _template_path = GetPDFTemplate(this.TaxType, false);

            // An empty path means an unknown tax type, no stored template row, or a failure while
            // copying the template. Nothing is printed or saved in that case.
            if (String.IsNullOrEmpty(_template_path))
            {
                Log.Error("Jackpot Form Templates Missing");
                return false;
            }

            try
            {
                 // If this throws, the output file may be missing or partial. GenerateDocList
                 // below then logs its read error, and the save still runs.
                 SetPDF(this.TaxType, false, _template_path, _file_path);
            }
            finally
            {
                // FilesList is replaced on every call, which drops the paths from any earlier call
                // on the same instance.
                FilesList = new List<string>();
                FilesList.Add(_file_path);
                FilesList.Add(_template_path);

                // A fresh list on each call keeps documents from a previous run out of this save.
                m_document_list = new DocumentList();

                // If the filled file can't be read, GenerateDocList logs the error and adds
                // nothing. The save below still runs with the remaining entries.
                GenerateDocList(m_document_list, _file_path.ToString());

                this.PrintFilePath = _file_path;
                // The print result is not checked, so saving goes ahead whether or not printing
                // succeeded.
                PrintTaxForm(_file_path, this.HandPay.JackpotTaxFormPrinter);
                try
                {
                    // The yearly form is produced only when JackpotTaxes reports it due for this
                    // account at the hand pay's time. The expiration is renewed once
                    // DisplayYearlyTaxForm returns without throwing. That includes the case where
                    // it returns early because its template is missing.
                    if (JackpotTaxes.YearlyFormRequired(CardData.AccountId, HandPay.DateTime))
                    {
                        // Show second Tax form ( Yearly )
                        DisplayYearlyTaxForm();
                        // Runs only after the yearly form step, so an exception inside that step
                        // skips the renewal and the form stays due for a later payout.
                        JackpotTaxes.YearlyFormSetNewExpirationDate(CardData.AccountId);
                    }
                }
                catch (Exception ex)
                {
                    // Yearly-form failures are logged and swallowed so that the payout form is
                    // still saved below.
                    Log.Error(String.Format("Error generating and printing YearlyTaxForm. Exception:{0}", ex.Message));
                }

                // Every document gathered in this call, the payout form and any yearly form, goes
                // into one DOCUMENTS row typed JACKPOT_KIOSK.
                SavePDFToDB(OperationId, DOCUMENT_TYPE.JACKPOT_KIOSK, this.m_document_list);
            }

            return true;
        }

        /// <summary>
        /// Checks the two forms a tax type may need, the payout form and the yearly form. Because
        /// the query counts rows, it returns true when at least one of the two has a non-null
        /// template. It returns false on any database error, which is logged.
        /// </summary>
        public static Boolean ExistTemplates(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
        {
            StringBuilder _sb;
            Int32 _row_count;

            _sb = new StringBuilder();

            _sb.AppendLine("SELECT COUNT(*)                   ");
            _sb.AppendLine("FROM JACKPOT_TAX_TEMPLATE         ");
            // JTT_TEMPLATE IS NOT NULL means a row that exists with an empty template column does
            // not count.
            _sb.AppendLine("WHERE JTT_ID IN (@pID1, @pID2) AND JTT_TEMPLATE IS NOT NULL");

            try
            {
                using (DB_TRX _db_trx = new DB_TRX())
                {
                    using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                    {
                        // Any type other than TAX_W2G maps to the 1042S pair here. GetPDFTemplate,
                        // by contrast, returns no template for unknown types.
                        _cmd.Parameters.Add("@pID1", SqlDbType.BigInt).Value = (TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G) ? JackpotTaxes.JACKPOT_TAX_FORMS.FORM_W2G : JackpotTaxes.JACKPOT_TAX_FORMS.FORM_1042S;
                        _cmd.Parameters.Add("@pID2", SqlDbType.BigInt).Value = (TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G) ? JackpotTaxes.JACKPOT_TAX_FORMS.FORM_W9 : JackpotTaxes.JACKPOT_TAX_FORMS.FORM_W8_BEN;
                        // COUNT(*) comes back as an int, so the direct cast matches the scalar's
                        // type.
                        _row_count = (Int32)_cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed query reports the templates as absent rather than propagating the
                // exception.
                _row_count = 0;
                Log.Exception(ex);
            }

            return _row_count > 0;
        }

        /// <summary>
        /// Builds the message shown when templates are missing. The resource format string gets the
        /// W2G display name unless the type is TAX_1042S.
        /// </summary>
        public static String GetExistTemplatesError(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
        {
            String _msg;

            // The W2G label is the default, so any type other than TAX_1042S produces the W2G
            // wording.
            _msg = string.Format(Resource.String("STR_FRM_TAXES_NOT_FOUND"), JackpotTaxes.GetLabel("W2G.Name"));

            if(TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S)
            {
                _msg = string.Format(Resource.String("STR_FRM_TAXES_NOT_FOUND"), JackpotTaxes.GetLabel("1042S.Name"));
            }

            // Turns the four-character text backslash-r-backslash-n in the stored string into a
            // real line break.
            _msg = _msg.Replace("\\r\\n", "\r\n");

            return _msg;
        }

        #region Private Methods

        /// <summary>
        /// GetTempFileName creates a uniquely named empty file, and only its name is reused with a
        /// .pdf extension. The .pdf file itself is created later by FileMode.Create in SetPDF.
        /// </summary>
        private String GetFilePath()
        {
            return Path.ChangeExtension(Path.GetTempFileName(), ".pdf");
        }

        /// <summary>
        /// Depends on FilesList and m_document_list, which DisplayPDFForm has already created;
        /// called anywhere else they would be null. A missing yearly template is logged and skipped
        /// without an exception.
        /// </summary>
        private void DisplayYearlyTaxForm()
        {
            String _file_path;
            String _template_path;

            _file_path = GetFilePath();

            // Get PDF Template for Corresponding TaxType:
            _template_path = GetPDFTemplate(this.TaxType, true);

            // Returns quietly, so DisplayPDFForm cannot tell a skipped yearly form from a printed
            // one.
            if (String.IsNullOrEmpty(_template_path))
            {
                Log.Error("Jackpot Form Templates Missing");
                return;
            }

            // Unlike the payout form, there is no finally here. If filling throws, nothing from
            // this form is added or printed, and DisplayPDFForm's catch logs the error.
            SetPDF(this.TaxType, true, _template_path, _file_path);

            // Appended after the payout form's pair, so FilesList reads payout output, payout
            // template, yearly output, yearly template.
            FilesList.Add(_file_path);
            FilesList.Add(_template_path);

            GenerateDocList(this.m_document_list, _file_path.ToString());

            // Overwrites the PrintFilePath that was set for the payout form.
            this.PrintFilePath = _file_path;
            PrintTaxForm(_file_path, this.HandPay.JackpotTaxFormPrinter);
        }

        #region SET PDF

        /// <summary>
        /// FilePath is the prepared temp template and NewFilePath is the output. The field list
        /// decides which AcroFields get values, and the bool each SetField call returns is not
        /// checked.
        /// </summary>
        private void SetPDF(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType, Boolean IsForYear, String FilePath, String NewFilePath)
        {
            List<JackpotFormMap> _form_map;
            PdfStamper _pdf_stamper;           // for Modify
            AcroFields _acro_fields;
            PdfReader _pdf_reader;

            // Get PDF Values for Corresponding TaxType:
            _form_map = GetPDFFormValues(TaxType, IsForYear);

            // Fill Data and Write
            // Open the PDF file 
            _pdf_reader = new PdfReader(FilePath);
            // The '\0' keeps the template's PDF version, and the true flag opens the stamper in
            // append mode. The values are therefore written as an incremental update after the
            // template's original bytes. The FileStream is closed when the stamper closes.
            _pdf_stamper = new PdfStamper(_pdf_reader, new FileStream(NewFilePath, FileMode.Create), '\0', true);

            // Add new data in each tag
            _acro_fields = _pdf_stamper.AcroFields;
            // Entries are applied in list order, so if a field name appeared twice the later value
            // would be the one kept.
            foreach (JackpotFormMap _map in _form_map)
            {
                _acro_fields.SetField(_map.PDFFormField, _map.Value);
            }
           
            // Fields stay editable in the printed and stored file rather than being flattened into
            // page content.
            _pdf_stamper.FormFlattening = false;

            // Close the Document.
            _pdf_stamper.Close();
            // The reader is closed after the stamper, because closing the stamper is what writes
            // the output using the reader's content.
            _pdf_reader.Close();
        }

        #endregion

        #region GET PDF

        /// <summary>
        /// Maps the tax type and the yearly flag to a JACKPOT_TAX_TEMPLATE id, reads that
        /// template's bytes, and writes a temp copy whose viewer preferences hide the toolbar, menu
        /// bar and window controls. Returns the temp path, or an empty string for an unknown tax
        /// type, no matching row, or a stamping error.
        /// </summary>
        private String GetPDFTemplate(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType, Boolean IsForYear)
        {
            PdfReader _pdf_reader;             // for Open
            String _temp_file_name;
            StringBuilder _sb;
            Int64 _template_form_id;

            _temp_file_name = string.Empty;
            _sb = new StringBuilder();

            // Check Form Type to assign pdf template:
            switch (TaxType)
            {
                case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G:
                    // For TAX_W2G the yearly flag selects FORM_W9, otherwise FORM_W2G; TAX_1042S
                    // selects FORM_W8_BEN or FORM_1042S the same way. GetPDFFormValues makes the
                    // same choice, which keeps each template paired with its field list.
                    _template_form_id = (IsForYear) ? (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.FORM_W9 : (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.FORM_W2G;
                    break;
                case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S:
                    _template_form_id = (IsForYear) ? (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.FORM_W8_BEN : (Int64)JackpotTaxes.JACKPOT_TAX_FORMS.FORM_1042S;
                    break;
                default:
                    // Returning before the query means no transaction is opened for an unknown
                    // type.
                    return String.Empty;
            }

            _sb.AppendLine("SELECT JTT_TEMPLATE FROM JACKPOT_TAX_TEMPLATE");
            // The IS NOT NULL filter keeps DBNull out of the byte-array cast below; a row with no
            // template acts like no row at all.
            _sb.AppendLine("WHERE JTT_ID = @pID AND JTT_TEMPLATE IS NOT NULL");

            using (DB_TRX _db_trx = new DB_TRX())
            {
                using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    // The id comes from the switch above, so it is always one of the four template
                    // ids.
                    _cmd.Parameters.Add("@pID", SqlDbType.BigInt).Value = _template_form_id;
                    using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
                    {
                        // Only the first row is used. With no row, the empty path set at the start
                        // is returned.
                        if (_sql_reader.Read())
                        {
                            // Open the PDF file 
                            _pdf_reader = new PdfReader((Byte[])_sql_reader.GetValue(0));

                            // Generate Temp File
                            _temp_file_name = Path.GetTempFileName();
                            // The .pdf name differs from the .tmp file that GetTempFileName
                            // created; FileMode.Create below is what makes the PDF.
                            _temp_file_name = Path.ChangeExtension(_temp_file_name, ".pdf");

                            try
                            {
                                PdfStamper _pdf_stamper;           // for Modify
                                // Uses the same append-mode stamping as SetPDF, so the template's
                                // own structure is kept and only the viewer preferences are added.
                                _pdf_stamper = new PdfStamper(_pdf_reader, new FileStream(_temp_file_name, FileMode.Create), '\0', true);
                                _pdf_stamper.FormFlattening = false;
                                // Hide Browser Toolbars
                                _pdf_stamper.AddViewerPreference(iTextSharp.text.pdf.PdfName.HIDETOOLBAR, new iTextSharp.text.pdf.PdfBoolean(true));
                                // Each preference is set to true, and all three are written into
                                // the copy when the stamper closes.
                                _pdf_stamper.AddViewerPreference(iTextSharp.text.pdf.PdfName.HIDEMENUBAR, new iTextSharp.text.pdf.PdfBoolean(true));
                                _pdf_stamper.AddViewerPreference(iTextSharp.text.pdf.PdfName.HIDEWINDOWUI, new iTextSharp.text.pdf.PdfBoolean(true));

                                // Save
                                _pdf_stamper.Close();
                                // Closing the stamper first writes the temp copy; only then is the
                                // reader released.
                                _pdf_reader.Close();
                            }
                            catch(Exception _ex)
                            {
                                Log.Exception(_ex);
                                // On failure the empty path tells the caller that no template is
                                // available.
                                _temp_file_name = String.Empty;
                            }
                        }
                    }
                }
            }

            // The returned file becomes SetPDF's input, and DisplayPDFForm also adds it to
            // FilesList.
            return _temp_file_name;
        }

        /// <summary>
        /// Starts a new list and lets the selected Fill method append to it. The TaxType and
        /// IsForYear pairing matches GetPDFTemplate, which keeps the fields matched to the
        /// template. The null for an unknown type is not reached from the shown callers:
        /// GetPDFTemplate returns empty for that type first, and they stop there.
        /// </summary>
        private List<JackpotFormMap> GetPDFFormValues(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType, Boolean IsForYear)
        {
            List<JackpotFormMap> _form_map;

            _form_map = new List<JackpotFormMap>();

            // Check Form Type:
            switch (TaxType)
            {
                case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G:
                    // The Fill methods return the same list they were given, so the reassignment
                    // keeps the same object.
                    _form_map = (IsForYear) ? FillTaxW9(_form_map) : FillTaxW2G(_form_map);
                    break;
                case CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S:
                    _form_map = (IsForYear) ? FillTaxW8BEN(_form_map) : FillTax1042S(_form_map);
                    break;
                default:
                    // Callers only get here after GetPDFTemplate accepted the type, so this branch
                    // is not reached by them.
                    return null;
            }

            return _form_map;
        }

        /// <summary>
        /// Loads the JackpotTax parameters into m_gps_form, leaving out every key that matches the
        /// LIKE pattern '%.Tax%.Pct%'. W2G and 1042S each narrow the keys to their own prefix; any
        /// other type gets all remaining JackpotTax keys.
        /// </summary>
        private void GetGeneralParamsForm(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE TaxType)
        {
            StringBuilder _sb;

            _sb = new StringBuilder();

            _sb.AppendLine("SELECT GP_SUBJECT_KEY, ISNULL(GP_KEY_VALUE,'')  ");
            _sb.AppendLine("FROM GENERAL_PARAMS                             ");
            _sb.AppendLine("WHERE GP_GROUP_KEY = 'JackpotTax'               ");
            // In LIKE, % matches any run of characters, so a key such as 'W2G.TaxA.Pct1' is
            // excluded as well as 'W2G.Tax.Pct'.
            _sb.AppendLine("  AND GP_SUBJECT_KEY NOT LIKE '%.Tax%.Pct%'     ");

            // The prefix filters make the 1042S keys absent for a W2G hand pay, and the W2G keys
            // absent for a 1042S one.
            if (TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_W2G)
            {
                _sb.AppendLine("  AND GP_SUBJECT_KEY LIKE 'W2G.%'               ");
            }
            if (TaxType == CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S)
            {
                _sb.AppendLine("  AND GP_SUBJECT_KEY LIKE '1042S.%'             ");
            }

            // The three using blocks dispose the reader, the command and the transaction in
            // reverse order.
            using (DB_TRX _db_trx = new DB_TRX())
            using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
            using (SqlDataReader _sql_reader = _cmd.ExecuteReader())
            {
                while (_sql_reader.Read())
                {
                    // Dictionary.Add throws on a repeated key, so duplicate subject keys would
                    // fail the constructor. ISNULL in the query keeps GetString(1) from meeting a
                    // NULL.
                    m_gps_form.Add(_sql_reader.GetString(0), _sql_reader.GetString(1));
                }
            } //sql
        }


        /// <summary>
        /// Fills the yearly form for TAX_W2G. It writes the holder name, the street line, a 'city,
        /// state abbreviation, zip' line, and the identification-type-1 number split across three
        /// boxes.
        /// </summary>
        private List<JackpotFormMap> FillTaxW9(List<JackpotFormMap> FormMap)
        {
            String _id, _full_address;

            // GetIdentificationType1 selects which of the holder's stored id numbers is read; the
            // same type feeds the W2G form.
            _id = CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType1());

            // States.Abbreviation is used here, while the other forms use the full StateName and
            // also append a country. For example, city X, state abbreviation Y and zip Z give 'X,
            // Y, Z'.
            _full_address = String.Format("{0}, {1}, {2}", CardData.PlayerTracking.HolderCity, States.Abbreviation(CardData.PlayerTracking.HolderFedEntity), CardData.PlayerTracking.HolderZip);

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f1_1[0]", Value = CardData.PlayerTracking.HolderName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].Address[0].f1_7[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].Address[0].f1_8[0]", Value = _full_address });
            // SSN / ITIN ( identification type 1 )
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].SSN[0].f1_11[0]", Value = ((_id.Length >= 3) ? _id.Substring(0, 3) : "000") });
            // The first box takes characters 0 to 2, this one takes 3 to 4, and the next takes 5
            // to 8: '123456789' gives '123', '45', '6789'. Each part falls back to zeros when the
            // id is too short, so '1234' gives '123', '00', '0000'. Anything past the ninth
            // character is dropped.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].SSN[0].f1_12[0]", Value = ((_id.Length >= 5) ? _id.Substring(3, 2) : "00") });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].SSN[0].f1_13[0]", Value = ((_id.Length >= 9) ? _id.Substring(5, 4) : "0000") });

            return FormMap;
        }

        /// <summary>
        /// Fills the yearly form for TAX_1042S from the holder's data. Countries.GetCountryInfo
        /// runs twice, for the address country and the birth country, and only the third output of
        /// each is used: the address country goes into the address line and f_5, the birth country
        /// into f_2. The address line joins city, full state name, zip and country with ', '. The
        /// birth date is written month-day-year with dashes.
        /// </summary>
        private List<JackpotFormMap> FillTaxW8BEN(List<JackpotFormMap> FormMap)
        {
            String _country_1 = "";
            String _country_2 = "";
            String _country_2c = "";

            String _country_1a = "";
            String _country_2b = "";
            String _country_2ca = "";

            // Calculate Params
            Countries.GetCountryInfo(CardData.PlayerTracking.HolderAddressCountry, out _country_1, out _country_2, out _country_2c);

            // The birth country is cast to Int32 before the lookup, while the address country is
            // passed as it stands.
            Countries.GetCountryInfo((Int32)CardData.PlayerTracking.HolderBirthCountry, out _country_1a, out _country_2b, out _country_2ca);

            // City State Zip Country
            String _address = CardData.PlayerTracking.HolderCity + ", " + States.StateName(CardData.PlayerTracking.HolderFedEntity) + ", " + CardData.PlayerTracking.HolderZip + ", " + _country_2c;

            // Name : LastName, FirstName, MiddleName
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_1[0]", Value = CardData.PlayerTracking.HolderName });

            // Country of Incorporation ( Country of Residence for Tax Purpose )
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_2[0]", Value = _country_2ca });

            // Address
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_3[0]", Value = CardData.PlayerTracking.HolderAddress01 });

            // City State Country Zip
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_4[0]", Value = _address });

            // Country
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_5[0]", Value = _country_2c });

            // ITIN Field identification type 1
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_9[0]", Value = CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType1()) });

            // Birth Date
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Page1[0].f_12[0]", Value = CardData.PlayerTracking.HolderBirthDate.ToString("MM-dd-yyyy") });

            // Returns the list it was given, now holding seven entries.
            return FormMap;
        }

        /// <summary>
        /// Fills the 1042S payout form, whose template holds five copies, CopyA to CopyE. Every
        /// value is added once per copy, and only the copy segment of the field name changes.
        /// Values come from fixed codes, the hand pay amounts, the TaxParameters rate, the 1042S
        /// general params, and the holder's name and address. Each m_gps_form lookup throws if its
        /// key was not loaded.
        /// </summary>
        private List<JackpotFormMap> FillTax1042S(List<JackpotFormMap> FormMap)
        {
            String _country_1 = "";
            String _country_2 = "";
            String _country_2c = "";

            // Calculate Params
            Countries.GetCountryInfo(CardData.PlayerTracking.HolderAddressCountry, out _country_1, out _country_2, out _country_2c);

            // City State Zip Country
            string _address = CardData.PlayerTracking.HolderCity + ", " + States.StateName(CardData.PlayerTracking.HolderFedEntity) + ", " + CardData.PlayerTracking.HolderZip + ", " + _country_2c;

            # region Fix Fields

            // Income Code -> 28:Gambling Winnings
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_03[0]", Value = "28" });
            // Copies B to E repeat the copy A value, so a change to any box has to be made in all
            // five lines of its group.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_03[0]", Value = "28" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_03[0]", Value = "28" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_03[0]", Value = "28" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_03[0]", Value = "28" });

            // 04 Gross Income
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_04[0]", Value = HandPay.Amount.ToString() });
            // Gross income is the full hand pay amount, written with its default ToString.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_04[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_04[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_04[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_04[0]", Value = HandPay.Amount.ToString() });

            // Withheld at source by the payer -> 3: Payer is not treaty eligible
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
            // A fixed code, the same on all five copies and independent of the hand pay.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_05[0]", Value = "3" });

            // Withheld at source by the payer -> 3: Payer is not treaty eligible -> 00%
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_06[0]", Value = "00" });

            // Tax Withholding Numbers
            // 07 Percent (rate) of the tax (on line 04)
            Decimal _rate_number = ((Decimal)TaxParameters.Read(CashDeskDrawBusinessLogic.ENUM_TAX_TYPE.TAX_1042S)[0].TaxPct * 100);

            // _rate_number is TaxPct of the first TaxParameters entry for TAX_1042S, times 100. It
            // is then split into whole and hundredths parts: 0.3 gives 30.00, so 30 and 0; 0.1525
            // gives 15.25, so 15 and 25. Dividing by 1 leaves the value unchanged, and the Int32
            // cast truncates toward zero.
            Int32 _rate_number_int = (Int32)(_rate_number / 1);
            // % 1 keeps the fractional part and times 100 turns it into hundredths: 15.25 % 1 =
            // 0.25, which becomes 25. Digits beyond the hundredths are cut off, so 15.255 still
            // gives 25.
            Int32 _rate_number_dec = (Int32)(_rate_number % 1 * 100);

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _rate_number_int.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _rate_number_int.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _rate_number_int.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _rate_number_int.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_07[0]", Value = _rate_number_int.ToString() });

            // PadLeft keeps two digits, so a rate of 15.05 puts '05' in this box rather than '5'.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _rate_number_dec.ToString().PadLeft(2, '0') });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _rate_number_dec.ToString().PadLeft(2, '0') });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _rate_number_dec.ToString().PadLeft(2, '0') });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _rate_number_dec.ToString().PadLeft(2, '0') });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_08[0]", Value = _rate_number_dec.ToString().PadLeft(2, '0') });

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" }); // Other
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" }); // Other
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" }); // Other
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" }); // Other
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].Lines3_b[0].f1_09[0]", Value = "16" }); // Other

            // 10 Federal Withholding -> 00
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_10[0]", Value = "00" });
            // A fixed '00' regardless of the amounts withheld; the withheld total goes into f1_14
            // and f1_17 below.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_10[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_10[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_10[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_10[0]", Value = "00" });

            // 11 Other Withholding -> 00
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_11[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_11[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_11[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_11[0]", Value = "00" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_11[0]", Value = "00" });

            // 14 Total tax withheld(lines 10 + 11 + 13)
            String _federal_tax_pure_value = HandPay.Tax1Amount.ToString().Remove(0, 1);
            // _federal_tax_pure_value is Tax1Amount's text with its first character removed. The
            // same text fills box 14 here and box 17 below.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_14[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_14[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_14[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_14[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_14[0]", Value = _federal_tax_pure_value });

            // 17 Total (lines 12 + 15 + 16)
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_17[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_17[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_17[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_17[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_17[0]", Value = _federal_tax_pure_value });

            // 19 Employer Identification Number(EIN) of withholding agent required
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_19[0]", Value = m_gps_form["1042S.Box12a.WithholdingAgentEIN"] });

            // 20 Chapter 3 Status code required -> 02
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_20[0]", Value = "02" });
            // Chapter 3 and chapter 4 status both receive the fixed '02'.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_20[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_20[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_20[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_20[0]", Value = "02" });

            // 21 Chapter 4 Status code required -> 02
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_21[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_21[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_21[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_21[0]", Value = "02" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_21[0]", Value = "02" });

            // 22 Withholding agent's name
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
            // Read from general param 1042S.Box12b.WithholdingAgentName on every copy; it throws
            // if that key is absent.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_22[0]", Value = m_gps_form["1042S.Box12b.WithholdingAgentName"] });

            // 26 Withholding agent's address (number and street)
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
            // The agent's street address comes from general param 1042S.Box12h.WithholdingAddress.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_26[0]", Value = m_gps_form["1042S.Box12h.WithholdingAddress"] });

            // 27 Withholding agent's city, state, country, and ZIP code
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
            // The agent's city, state, country and zip come from a single general param, already
            // combined into one text.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_27[0]", Value = m_gps_form["1042S.Box12i.WithholdingCityStateCountryandZIP"] });

            // 28 Recipient's name
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_28[0]", Value = CardData.PlayerTracking.HolderName });
            // The recipient name is the holder name as stored, with no reformatting.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_28[0]", Value = CardData.PlayerTracking.HolderName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_28[0]", Value = CardData.PlayerTracking.HolderName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_28[0]", Value = CardData.PlayerTracking.HolderName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_28[0]", Value = CardData.PlayerTracking.HolderName });

            // 29 Country code
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_29[0]", Value = _country_2c });
            // The country code is the third GetCountryInfo output for the address country, the
            // same text appended to the recipient address line.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_29[0]", Value = _country_2c });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_29[0]", Value = _country_2c });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_29[0]", Value = _country_2c });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_29[0]", Value = _country_2c });

            // 30 Recipient's U.S. foreign tax identifying number
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_30[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_30[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_30[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_30[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_30[0]", Value = CardData.PlayerTracking.HolderAddress01 }); 

            // 31 Recipient's address
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_31[0]", Value = _address });
            // _address is the city, full state name, zip and address-country text joined with ',
            // '.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_31[0]", Value = _address });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_31[0]", Value = _address });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_31[0]", Value = _address });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].LeftCol[0].f1_31[0]", Value = _address });

            // 33 -> 16
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_33[0]", Value = "16" });
            // Receives the same fixed '16' as the f1_09 fields above.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_33[0]", Value = "16" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_33[0]", Value = "16" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_33[0]", Value = "16" });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_33[0]", Value = "16" });

            // 56 State Tax Components
            String _state_tax_pure_value = HandPay.Tax2Amount.ToString().Remove(0, 1);

            // The state tax is Tax2Amount's text with its first character removed, in the same way
            // as the federal value.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_56[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_56[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_56[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_56[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_56[0]", Value = _state_tax_pure_value });

            // 58 State Tax Components 17c
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
            // The state name comes from general params, not from the holder's address.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyE[0].RightCol[0].f1_58[0]", Value = m_gps_form["1042S.Box17c.NameOfState"] });

            #endregion

            // Each of the 24 boxes above is added five times, so the list ends with 120 entries.
            return FormMap;
        }

        /// <summary>
        /// Fills the W2G payout form, whose template holds six copies: CopyA to CopyD, Copy1 and
        /// Copy2. Every value is added once per copy. Payer data comes from W2G general params,
        /// winner data from the card's player tracking, amounts and ids from the hand pay, and
        /// cashier fields from the session. Every m_gps_form key used here must have been loaded,
        /// or the indexer throws.
        /// </summary>
        private List<JackpotFormMap> FillTaxW2G(List<JackpotFormMap> FormMap)
        {
            String _payer_name = "";
            String _address1 = "";
            String _payer_id = "";
            String _val = "";

            // The payer block puts name, street, 'city state zip' and country on four lines
            // separated by Environment.NewLine, for the multi-line text field. A missing general
            // param throws here, before any field is added.
            _payer_name = m_gps_form["W2G.PayerName"] + Environment.NewLine + m_gps_form["W2G.PayerStreetAddress"] + Environment.NewLine + m_gps_form["W2G.PayerCity"] + " " + m_gps_form["W2G.PayerState"] + " " + m_gps_form["W2G.PayerZIP"] + Environment.NewLine + m_gps_form["W2G.PayerCountry"];

            String _country_1 = "";
            String _country_2 = "";
            String _country_2c = "";

            // Only the third output of GetCountryInfo is used, as the last part of the player
            // address line.
            Countries.GetCountryInfo(CardData.PlayerTracking.HolderAddressCountry, out _country_1, out _country_2, out _country_2c);

            // The player address line is 'city, full state name, zip, country', the same layout as
            // on the 1042S form.
            _address1 = CardData.PlayerTracking.HolderCity + ", " + States.StateName(CardData.PlayerTracking.HolderFedEntity) + ", " + CardData.PlayerTracking.HolderZip + ", " + _country_2c;


            #region Fix Fields

            // Field names within a group differ only in the copy segment, so keep all six lines of
            // a group in step when changing one.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_1[0]", Value = _payer_name }); // Name Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_1[0]", Value = _payer_name }); // Name Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_1[0]", Value = _payer_name }); // Name Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_1[0]", Value = _payer_name }); // Name Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_1[0]", Value = _payer_name }); // Name Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_1[0]", Value = _payer_name }); // Name Text Area

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] }); // FEIN
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_2[0]", Value = m_gps_form["W2G.PayerFIN"] });

            // The phone number is copied as stored in W2G.PayerPhoneNumber, without formatting.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] }); // Phone Number
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_3[0]", Value = m_gps_form["W2G.PayerPhoneNumber"] });

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_4[0]", Value = CardData.PlayerTracking.HolderName }); // Player Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_4[0]", Value = CardData.PlayerTracking.HolderName }); // Player Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_4[0]", Value = CardData.PlayerTracking.HolderName }); // Player Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_4[0]", Value = CardData.PlayerTracking.HolderName }); // Player Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_4[0]", Value = CardData.PlayerTracking.HolderName }); // Player Text Area
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_4[0]", Value = CardData.PlayerTracking.HolderName }); // Player Text Area

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_5[0]", Value = CardData.PlayerTracking.HolderAddress01 }); // Address Street
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_5[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_5[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_5[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_5[0]", Value = CardData.PlayerTracking.HolderAddress01 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_5[0]", Value = CardData.PlayerTracking.HolderAddress01 });

            // _address1 fills the second address line; the street goes on the line above.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].LeftCol[0].f1_6[0]", Value = _address1 }); // Address (Player)
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].LeftCol[0].f1_6[0]", Value = _address1 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].LeftCol[0].f1_6[0]", Value = _address1 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].LeftCol[0].f1_6[0]", Value = _address1 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].LeftCol[0].f1_6[0]", Value = _address1 });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].LeftCol[0].f1_6[0]", Value = _address1 });

            // Box 1 winnings, and the state and local winnings boxes further down, all use the
            // full hand pay amount.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() }); // Amount 1
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box1[0].f1_7[0]", Value = HandPay.Amount.ToString() });

            // In a .NET custom format, '/' is the current culture's date separator, so this prints
            // slashes only where that culture uses them.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") }); // Date 2
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_8[0]", Value = HandPay.DateTime.ToString("MM/dd/yyyy") });

            // The wager type is a fixed general param, not derived from the hand pay.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] }); // Wager Type 3
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_9[0]", Value = m_gps_form["W2G.Box3.TypeOfWager"] });

            // The federal tax is Tax1Amount's text without its first character.
            String _federal_tax_pure_value = HandPay.Tax1Amount.ToString().Remove(0, 1);
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box4[0].f1_10[0]", Value = _federal_tax_pure_value }); // Tax 4
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box4[0].f1_10[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box4[0].f1_10[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box4[0].f1_10[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box4[0].f1_10[0]", Value = _federal_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box4[0].f1_10[0]", Value = _federal_tax_pure_value });

            // The transaction id is the hand pay id.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() }); // Transaction ID 5
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_11[0]", Value = HandPay.HandpayId.ToString() });

            // The cage number is the hand pay's terminal id, while box 11 below uses the cashier
            // session's terminal name.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() }); // Cage Number 6
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_12[0]", Value = HandPay.TerminalId.ToString() });

            // The window field combines the cashier user name and terminal name as 'user -
            // terminal'.
            _val = CashierSessionData.UserName + " - " + CashierSessionData.TerminalName;
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_14[0]", Value = _val }); // Window number 9
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_14[0]", Value = _val });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_14[0]", Value = _val });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_14[0]", Value = _val });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_14[0]", Value = _val });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_14[0]", Value = _val });

            // The identification-type-1 number fills both the box 10 and the box 12 fields; box 13
            // below uses identification type 2.
            _payer_id = CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType1());
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_15[0]", Value = _payer_id }); // Ssn / Ein 10
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_15[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_15[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_15[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_15[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_15[0]", Value = _payer_id });


            // The terminal name alone goes here, without the user name used in the window field.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName }); // Terminal ID 11
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_16[0]", Value = CashierSessionData.TerminalName });

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_17[0]", Value = _payer_id }); // Payer Id 12
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_17[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_17[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_17[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_17[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_17[0]", Value = _payer_id });

            // Reassigning _payer_id means every field added after this line gets the type-2 id.
            _payer_id = CardData.PlayerTracking.GetHolderNumberId(JackpotTaxes.GetIdentificationType2());
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_18[0]", Value = _payer_id }); // Id Card Number 13
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_18[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_18[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_18[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_18[0]", Value = _payer_id });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_18[0]", Value = _payer_id });

            // The state box uses the payer's configured state from general params, not the
            // player's state.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] }); // State 14
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_19[0]", Value = m_gps_form["W2G.PayerState"] });

            // The state winnings repeat the full hand pay amount rather than a state-specific
            // portion.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() }); // State Winnings 15
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box14[0].f1_20[0]", Value = HandPay.Amount.ToString() });

            // The state tax is Tax2Amount's text without its first character.
            String _state_tax_pure_value = HandPay.Tax2Amount.ToString().Remove(0, 1);
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box15[0].f1_21[0]", Value = _state_tax_pure_value }); // State Tax WH1 16
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box15[0].f1_21[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box15[0].f1_21[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box15[0].f1_21[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box15[0].f1_21[0]", Value = _state_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box15[0].f1_21[0]", Value = _state_tax_pure_value });

            // The local tax, Tax3Amount with its first character removed, is computed here and
            // goes into the box 18 fields after the local winnings.
            String _local_tax_pure_value = HandPay.Tax3Amount.ToString().Remove(0, 1);

            // The local winnings also repeat the full hand pay amount.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() }); // Local Winnings 17
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box16[0].f1_22[0]", Value = HandPay.Amount.ToString() });

            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].Box17[0].f1_23[0]", Value = _local_tax_pure_value }); // Other Tax 18
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].Box17[0].f1_23[0]", Value = _local_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].Box17[0].f1_23[0]", Value = _local_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].Box17[0].f1_23[0]", Value = _local_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].Box17[0].f1_23[0]", Value = _local_tax_pure_value });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].Box17[0].f1_23[0]", Value = _local_tax_pure_value });

            // The locality comes from general param W2G.Box18.Locality.
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyA[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] }); // District 19
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyB[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyC[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].CopyD[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy1[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });
            FormMap.Add(new JackpotFormMap { PDFFormField = "topmostSubform[0].Copy2[0].RightCol[0].f1_24[0]", Value = m_gps_form["W2G.Box18.Locality"] });

            #endregion

            // The list grows by six entries for each of the 23 field groups, 138 in all.
            return FormMap;
        }

        #endregion

        /// <summary>
        /// Passes the file path, the value 1 and the printer name to GSPrint.Print through a
        /// GhostScriptParameter, and returns true only when that call does. The shown callers
        /// discard the result.
        /// </summary>
        private Boolean PrintTaxForm(String PdfFile, String PrinterName)
        {
            // The printer name comes from HandPay.JackpotTaxFormPrinter for both the payout and
            // yearly forms.
            if (!GSPrint.Print(new GhostScriptParameter(PdfFile, 1, PrinterName)))
            {
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Reads the whole file into memory and adds it to DocList as a ReadOnlyDocument named by
        /// the full path. Any error while reading is logged, and the list is left unchanged, so the
        /// caller carries on without that document.
        /// </summary>
        private void GenerateDocList(DocumentList DocList, String SourceFile)
        {
            System.IO.FileStream _fs;
            Byte[] _bytes;

            try
            {
                // The using block below closes the stream before the document is added.
                _fs = System.IO.File.OpenRead(SourceFile);
                using (_fs)
                {
                    _bytes = new Byte[_fs.Length];

                    // A single Read call fills a buffer sized to the stream length; the Int32 cast
                    // fits Read's count parameter.
                    _fs.Read(_bytes, 0, (Int32)(_fs.Length));
                }

                // The full source path becomes the document's name.
                DocList.Add(new ReadOnlyDocument(SourceFile, _bytes));

            }
            catch (Exception)
            {
                Log.Error("Error on GenerateDocList trying to read content from file.");
            }
        }

        /// <summary>
        /// Stores DocList as one document and links it to the operation, using three statements in
        /// one DB_TRX. It inserts a DOCUMENTS row to get an id, writes the serialized list into
        /// that row, then marks the ACCOUNT_MAJOR_PRIZES row for OperationId with that id and a
        /// generated flag. Wrong row counts are only logged, and the commit still follows. An
        /// exception before Commit leaves the work uncommitted.
        /// </summary>
        private void SavePDFToDB(Int64 OperationId, DOCUMENT_TYPE DocType, DocumentList DocList)
        {
            SqlParameter _doc_id;
            Int64 _document_id;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                StringBuilder _sql_insert_txt;
                StringBuilder _sql_txt;

                _sql_insert_txt = new StringBuilder();
                _sql_insert_txt.AppendLine("INSERT INTO DOCUMENTS ( DOC_TYPE )                        ");
                _sql_insert_txt.AppendLine("               VALUES ( @pDocumentType   )                ");
                // SCOPE_IDENTITY gives the id created by this insert in the same scope, and the
                // output parameter carries it back.
                _sql_insert_txt.AppendLine("                  SET   @pDocumentId = SCOPE_IDENTITY()   ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sql_insert_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    // The enum value is passed for an Int parameter. The insert stores only the
                    // type; the data is added by the update below.
                    _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocType;
                    _doc_id = _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt);
                    _doc_id.Direction = ParameterDirection.Output;

                    // A count other than 1 is logged, but the id is still read and the later
                    // statements still run.
                    if (_sql_cmd.ExecuteNonQuery() != 1)
                    {
                        Misc.WriteLog(string.Format("Documents.Save - END - ERROR INSERT   DOCUMENTS"), Log.Type.Message);
                    }

                    // This id ties the data update and the prize link to the row just inserted.
                    _document_id = Convert.ToInt64(_doc_id.Value);
                }

                _sql_txt = new StringBuilder();
                _sql_txt.AppendLine("UPDATE DOCUMENTS SET   DOC_TYPE        = @pDocumentType    ");
                _sql_txt.AppendLine("                     , DOC_MODIFIED    = GETDATE()         ");
                _sql_txt.AppendLine("                     , DOC_DATA        = @pData            ");
                _sql_txt.AppendLine("               WHERE   DOC_DOCUMENT_ID = @pDocumentId      ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _sql_cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocType;
                    // ConvertToBinary turns the whole list, the payout form plus any yearly form,
                    // into one binary value.
                    _sql_cmd.Parameters.Add("@pData", SqlDbType.VarBinary).Value = DocList.ConvertToBinary();
                    _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = _document_id;

                    if (_sql_cmd.ExecuteNonQuery() != 1)
                    {
                        Misc.WriteLog(string.Format("Documents.Save - END - ERROR UPDATE DOCUMENTS"), Log.Type.Message);
                    }

                    // This 'OK' message is also written after an error message from the check
                    // above.
                    Misc.WriteLog(string.Format("Documents.Save - END - OK"), Log.Type.Message);
                }

                _sql_txt = new StringBuilder();
                _sql_txt.AppendLine("UPDATE   ACCOUNT_MAJOR_PRIZES                           ");
                _sql_txt.AppendLine("     SET AMP_GENERATED_DOCUMENT = @pGeneratedDocument   ");
                _sql_txt.AppendLine("     , AMP_DOCUMENT_ID1 = @pDocumentId                  ");
                _sql_txt.AppendLine(" WHERE   AMP_OPERATION_ID = @pOperationId               ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _sql_cmd.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;
                    // Sets the flag and the first document id on every ACCOUNT_MAJOR_PRIZES row
                    // with this operation id.
                    _sql_cmd.Parameters.Add("@pGeneratedDocument", SqlDbType.Bit).Value = true;
                    _sql_cmd.Parameters.Add("@pDocumentId", SqlDbType.BigInt).Value = _document_id;

                    // Logs the same text as the DOCUMENTS update error, so the log alone doesn't
                    // show which of the two updates failed.
                    if (_sql_cmd.ExecuteNonQuery() != 1)
                    {
                        Misc.WriteLog(string.Format("Documents.Save - END - ERROR UPDATE DOCUMENTS"), Log.Type.Message);
                    }

                    // Commit is the last step, so the document row and the prize link are
                    // committed together.
                    _db_trx.Commit();
                }
            }
        }
    }
}
