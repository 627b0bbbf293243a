/*
 * Loads rows from JACKPOT_TAX_DOCUMENT_MAPPER into one in-memory list when the mapper is
 * constructed, then answers lookups from that list without going back to the database. The
 * constructor runs the same loader once for each of three tax types, and each run appends to the
 * shared list. Load failures are logged rather than thrown, so an instance whose load failed for a
 * tax type simply returns empty lists for that type. The mapping year is chosen from the system
 * clock during construction, so an instance keeps that year's mapping for as long as it lives.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.IRS
{
  /// <summary>
  /// One mapper row; TaxType is kept as an int so it can be compared against a tax-type enum that
  /// has been cast to int.
  /// </summary>
  public class IRSFormMapperValues
  {
    public int TaxType { get; set; }
    public string PdfKeyValue { get; set; }
    public string BralaviaKeyValue { get; set; }
    public int Year { get; set; }

    public IRSFormMapperValues(int TaxTypeValue, string PdfKeyValue, string BralaviaKeyValue, int Year)
    {
      this.TaxType = TaxTypeValue;
      this.PdfKeyValue = PdfKeyValue;
      this.BralaviaKeyValue = BralaviaKeyValue;
      this.Year = Year;
    }
  }

  public class IRSFormMapper
  {

    /// <summary>
    /// Shared by all three loads and by every lookup; the loader creates it before its try block,
    /// so it is never null once the constructor returns.
    /// </summary>
    List<IRSFormMapperValues> m_mapper_IRS_tax;

    /// <summary>
    /// The three loads are independent: a failure in one is logged and the next still runs.
    /// </summary>
    public IRSFormMapper()
    {
      if (!DB_MapperValuesTemplateFill(ENUM_TAX_TYPE.JACKPOT_LAW_165_501, ref m_mapper_IRS_tax))
      {
        Log.Error(string.Format("Error in DB_MapperValuesTemplateFill(). Type:{0}", ENUM_TAX_TYPE.JACKPOT_LAW_165_501.ToString()));
      }
      if (!DB_MapperValuesTemplateFill(ENUM_TAX_TYPE.JACKPOT_GENERAL_PARAMETERS, ref m_mapper_IRS_tax))
      {
        Log.Error(string.Format("Error in DB_MapperValuesTemplateFill(). Type:{0}", ENUM_TAX_TYPE.JACKPOT_GENERAL_PARAMETERS.ToString()));
      }
      if (!DB_MapperValuesTemplateFill(ENUM_TAX_TYPE.JACKPOT_LAW_248, ref m_mapper_IRS_tax))
      {
        Log.Error(string.Format("Error in DB_MapperValuesTemplateFill(). Type:{0}", ENUM_TAX_TYPE.JACKPOT_LAW_248.ToString()));
      }


    }

    /// <summary>
    /// Returns a List of values where we can match a PDF Key by a Bralavia key.
    /// </summary>
    /// <param name="taxType">ENUM_TAX_TYPE.JACKPOT_LAW_165_501,JACKPOT_GENERAL_PARAMETERS,JACKPOT_LAW_248</param>
    public List<IRSFormMapperValues> GetPDFKeyByBralaviaKey(string BralaviaKeyValue, ENUM_TAX_TYPE taxType)
    {
      List<IRSFormMapperValues> _list_mapper_values = new List<IRSFormMapperValues>();
      // The comparison is an exact, case-sensitive string match, and several PDF keys can share
      // one Bralavia key. For example, if key "X" maps to PDF keys A and B for the given type,
      // both entries come back. The method always returns a new list, empty when nothing matches,
      // but its elements are the same objects held in the cached list.
      m_mapper_IRS_tax.ForEach(x =>  { if (x.BralaviaKeyValue == BralaviaKeyValue && ( x.TaxType == (int)taxType)) { _list_mapper_values.Add(x); } });
      return _list_mapper_values;
    }


    /// <summary>
    /// Appends to the caller's list rather than replacing it, creating the list first if it is
    /// null, and returns false only when an exception was caught.
    /// </summary>
    private Boolean DB_MapperValuesTemplateFill(ENUM_TAX_TYPE TaxType, ref List<IRSFormMapperValues> ListMapper)
    {
      if (ListMapper == null) ListMapper = new List<IRSFormMapperValues>();
      try
      {
        StringBuilder _sql_txt;
        System.Data.DataTable _dt;

        _dt = new System.Data.DataTable();

        _sql_txt = new StringBuilder();
        //The inner select picks the latest mapper year not later than the current one.
        _sql_txt.AppendLine("  SELECT    JTDM_DOC_TYPE                                                         ");
        _sql_txt.AppendLine("          , JTDM_PDF_KEY                                                          ");
        _sql_txt.AppendLine("          , JTDM_BRALAVIA_KEY                                                        ");
        _sql_txt.AppendLine("          , JTDM_YEAR                                                             ");
        _sql_txt.AppendLine("    FROM    JACKPOT_TAX_DOCUMENT_MAPPER                                           ");
        _sql_txt.AppendLine("   WHERE    JTDM_DOC_TYPE = @pTaxType                                             ");
        // Picks the highest year that is not later than the current one. If a type has rows for
        // years Y-3 and Y+1 and the current year is Y, only the Y-3 rows load. If no year
        // qualifies, the subquery gives NULL, no row matches, and the method still returns true.
        _sql_txt.AppendLine("     AND    JTDM_YEAR = (SELECT TOP 1 JTDM_YEAR FROM JACKPOT_TAX_DOCUMENT_MAPPER  ");
        _sql_txt.AppendLine("                         WHERE JTDM_DOC_TYPE = @pTaxType AND JTDM_YEAR <= @pYear  ");
        _sql_txt.AppendLine("                         ORDER BY JTDM_YEAR DESC)                                 ");
        // Only one year survives the filter, so the effective order is by Bralavia key under the
        // database collation, and that order decides which row wins for a repeated PDF key.
        _sql_txt.AppendLine("ORDER BY    JTDM_YEAR ASC                                                         ");
        _sql_txt.AppendLine("          , JTDM_BRALAVIA_KEY ASC                                                    ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql_txt.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pTaxType", System.Data.SqlDbType.Int).Value = TaxType;
            // The year is read from the local clock on each call.
            _sql_cmd.Parameters.Add("@pYear", System.Data.SqlDbType.Int).Value = System.DateTime.Now.Year;

            using (SqlDataAdapter _da = new SqlDataAdapter(_sql_cmd))
            {
              _da.Fill(_dt);

              foreach (System.Data.DataRow _dr in _dt.Rows)
              {
                // Only the first row per tax type and PDF key is kept, taken in Bralavia-key order. A
                // DBNull in any column makes the cast throw, and rows added before that stay in
                // the list.
                if (ListMapper.Find(m => m.TaxType == (int)_dr["JTDM_DOC_TYPE"] && m.PdfKeyValue == (String)_dr["JTDM_PDF_KEY"]) == null)
                {
                  ListMapper.Add(new IRSFormMapperValues((int)_dr["JTDM_DOC_TYPE"],
                                     (String)_dr["JTDM_PDF_KEY"],
                                     (String)_dr["JTDM_BRALAVIA_KEY"],
                                     (int)_dr["JTDM_YEAR"]));
                }
              }
            }
          }
        }

        // Reached even when no rows were returned.
        return true;
      }
      catch (Exception _ex)
      {
        // Any failure, whether in the query or partway through the loop, is logged here, and the
        // entries already appended stay in the list.
        Log.Exception(_ex);
      }

      return false;
    }

  }
}
