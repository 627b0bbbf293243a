/*
 * Builds the jackpot tax form for a handpay on top of the IRSFormTax base, sharing that base's
 * document list, file list and PDF helpers. The constructor loads the handpay account's full card
 * data. GeneratePDF runs the base form generation and then, when the account's yearly form is due
 * at the handpay date, also fills the yearly jackpot template into a new output file.
 * Generate1042sUniqueIdentifier and Update1042sIdentifier work on the caller's transaction to
 * number a 1042S form and store both the document list and that number.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common.CashDeskDraws;
using WELVOLIA.Common;
using WELVOLIA.Common.TITO;
using WELVOLIA.CommonA;
using Bralavia.Database;
using Bralavia.Database.FinancialSpace;
using Bralavia.Database.GeneralParamSpace;
using Bralavia.Database.SecuritySpace;
using Bralavia.Logger;
using SpreadsheetGear;

namespace WELVOLIA.Common.IRS
{
    public class JackpotTaxForm : IRSFormTax
    {
        #region Constantes

        const Int64 SEQUENCE_1042S_RESET_VALUE = 1000001;

        #endregion

        private HandPayCommon m_handpay;
        public HandPayCommon HandPay { get { return m_handpay; } set { m_handpay = value; } }

        private CardData m_Card;
        public CardData CardData { get { return m_Card; } set { m_Card = value; } }

        private Dictionary<String, String> m_general_params_form;
        public Dictionary<String, String> GeneralParamsForm { get { return m_general_params_form; } set { m_general_params_form = value; } }

        private CashierSessionInfo m_CashierSessionData;
        public CashierSessionInfo CashierSessionData { get { return m_CashierSessionData; } set { m_CashierSessionData = value; } }

        public JackpotTaxForm(HandPayCommon handpay, CashierSessionInfo CashierSessionData)
        {
            // The card is reloaded from the database by the handpay's account id, so CardData
            // reflects the stored account rather than the handpay's own card object.
            CardData _card = new CardData();
            WELVOLIA.Common.CardData.DB_CardGetAllData(handpay.Card.AccountId, _card);

            this.HandPay = handpay;
            this.TaxType = handpay.TaxType;
            this.CardData = _card;
            this.CashierSessionData = CashierSessionData;
        }

        /// <summary>
        /// Runs two updates in the caller's transaction. First the document row's data is replaced
        /// by the serialized current document list. Then the major-prize row for that operation and
        /// document gets the unique identifier. Row-count mismatches and exceptions are only
        /// logged, so the caller receives no result and cannot tell whether both updates happened.
        /// </summary>
        public void Update1042sIdentifier(Int64 OperationId, Int64 DocumentId, Int64 UniqueIdentifier, SqlTransaction SqlTx)
        {
            try
            {
                StringBuilder _sql_sb;

                _sql_sb = new StringBuilder();

                _sql_sb.AppendLine(" UPDATE   DOCUMENTS");
                _sql_sb.AppendLine("	  SET   DOC_MODIFIED    = GETDATE() ");
                _sql_sb.AppendLine("			, DOC_DATA        = @pData ");
                _sql_sb.AppendLine("  WHERE   DOC_DOCUMENT_ID = @pDocumentId ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
                {
                    _sql_cmd.Parameters.Add("@pData", System.Data.SqlDbType.VarBinary).Value = m_document_list.ConvertToBinary();
                    _sql_cmd.Parameters.Add("@pDocumentId", System.Data.SqlDbType.BigInt).Value = DocumentId;

                    if (_sql_cmd.ExecuteNonQuery() != 1)
                    {
                        WELVOLIA.CommonA.Misc.WriteLog(String.Format("Documents.Save - END - ERROR UPDATE DOCUMENTS", new object[0]), Log.Type.Error);
                    }
                    WELVOLIA.CommonA.Misc.WriteLog(String.Format("Documents.Save - END - OK", new object[0]), Log.Type.Error);
                }

                _sql_sb = new StringBuilder();

                _sql_sb.AppendLine(" UPDATE   ACCOUNT_MAJOR_PRIZES                                  ");
                _sql_sb.AppendLine("    SET   AMP_1042S_UNIQUE_FORM_IDENTIFIER = @pUniqueIdentifier ");
                _sql_sb.AppendLine("  WHERE   AMP_OPERATION_ID = @pOperationId                      ");
                _sql_sb.AppendLine("    AND   AMP_DOCUMENT_ID1 = @pDocumentId                       ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), SqlTx.Connection, SqlTx))
                {
                    _sql_cmd.Parameters.Add("@pOperationId", System.Data.SqlDbType.BigInt).Value = OperationId;
                    _sql_cmd.Parameters.Add("@pDocumentId", System.Data.SqlDbType.BigInt).Value = DocumentId;
                    _sql_cmd.Parameters.Add("@pUniqueIdentifier", System.Data.SqlDbType.BigInt).Value = UniqueIdentifier;

                    if (_sql_cmd.ExecuteNonQuery() != 1)
                    {
                        WELVOLIA.CommonA.Misc.WriteLog("Documents.Save - END - ERROR UPDATE 1042s Unique Identifier", Log.Type.Error);
                    }
                }
            }
            catch
            {
                WELVOLIA.CommonA.Misc.WriteLog("Error - Update1042sIdentifier()", Log.Type.Error);
            }

        }

        public Int64 Generate1042sUniqueIdentifier(SqlTransaction SqlTx)
        {
            Int64 _unique_identifier;
            Int32 _site_identifier;
            String _format;
            String _format_site;

            _unique_identifier = 0;
            _format = "{0:D7}";
            _format_site = "{0:D3}";
            _site_identifier = WELVOLIA.CommonA.Misc.SiteIdentifier();

            try
            {
                // A zero return means no identifier, both when the sequence cannot be read and
                // when formatting or conversion throws.
                if (!Sequences.GetValue(SqlTx, SequenceId.One042S, out _unique_identifier))
                {
                    return 0;
                }

                // The sequence value is zero-padded to seven digits and the site identifier to
                // three, then the concatenation is parsed back. For example, sequence 42 at site 5
                // gives 0000042005, which is 42005. Sequence values longer than seven digits are
                // not truncated; the string just grows longer.
                _unique_identifier = Convert.ToInt64(String.Format(_format, _unique_identifier)
                                                   + String.Format(_format_site, _site_identifier));
            }
            catch (Exception)
            {
                return 0;
            }

            return _unique_identifier;
        }

        public void GenerateJackpotTaxForm()
        {
            string outputPdf = GetFilePath();
            string file_name = GetPDFTemplate(TaxType, true);

            // Without a template nothing is generated, and PrintFilePath2 keeps its previous
            // value.
            if (String.IsNullOrEmpty(file_name))
            {
                Log.Error("Jackpot Form Templates Missing");
                return;
            }
            else
            {
                SetPDF(TaxType, true, file_name, outputPdf, false, this.CardData, null, null, String.Empty);
                // Both the filled output and the template path go into FilesList. The output is
                // also added to m_document_list, which Update1042sIdentifier later serializes.
                FilesList.Add(outputPdf);
                FilesList.Add(file_name);
                GenerateDocList(ref m_document_list, outputPdf.ToString());
            }
            PrintFilePath2 = outputPdf;


        }

        /// <summary>
        /// Prints form
        /// </summary>
        /// <param name="Card"></param>
        /// <param name="HandPay"></param>
        /// <param name="CashierSessionData"></param>
        /// <param name="SqlTx"></param>
        public bool GeneratePDF(Boolean IsPreview, CardData Card, HandPayCommon HandPay, CashierSessionInfo CashierSessionData, SqlTransaction SqlTx)
        {

            // Base generation runs first and outside the try block, so its exceptions propagate to
            // the caller instead of producing false.
            GeneratePDF(IsPreview, Card, HandPay, CashierSessionData);

            try
            {
                // The check uses the account loaded in the constructor together with the handpay's
                // date. Failures in the check or in the yearly form are logged and return false.
                if (JackpotTax.YearlyFormRequired(this.CardData.AccountId, HandPay.DateTime, SqlTx))
                {
                    GenerateJackpotTaxForm();
                }
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("Error generating and printing YearlyTaxForm. Exception:{0}", _ex.Message));
                return false;
            }

            return true;
        }
    }
}
