/*
 * Loads the jackpot tax document key mappings from the database once and answers lookups of the
 * PDF keys that belong to a given key. The constructor runs DB_MapperValuesTemplateFill for the
 * JACKPOT tax type, which fills the cached list straight through its out parameter.
 * GetPDFKeyByBralaviaKey then scans that cache on every call, without going back to the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants;
using Bralavia.Database;
using Bralavia.Logger;


namespace WELVOLIA.Common.Jackpot
{
  public class JackpotFormMapperValues
  {
    public string PdfKeyValue { get; set; }

    public string BralaviaKeyValue { get; set; }
    public Int32 Year { get; set; }

    public JackpotFormMapperValues(String PdfKeyValue, String BralaviaKeyValue, Int32 Year)
    {
      this.PdfKeyValue = PdfKeyValue;
      this.BralaviaKeyValue = BralaviaKeyValue;
      this.Year = Year;
    }
  }

  public class JackpotFormMapper
  {
    /// <summary>
    /// Rows are cached in query order, by ascending year and then by key. If loading fails, this
    /// holds whatever rows were added before the exception, possibly none.
    /// </summary>
    private List<JackpotFormMapperValues> m_mapper_jackpot_tax;

    public JackpotFormMapper()
    {
      if(!DB_MapperValuesTemplateFill(Legacy.ENUM_TAX_TYPE.JACKPOT, out  m_mapper_jackpot_tax))
      {
        Log.Error(String.Format("Error in DB_MapperValuesTemplateFill(). Type:{0}", Legacy.ENUM_TAX_TYPE.JACKPOT));
      }       
    }

    /// <summary>
    /// A linear scan with exact, case-sensitive equality. It returns a new list in cache order, so
    /// a key mapped in several years comes back sorted by year. The list is empty when nothing
    /// matches.
    /// </summary>
    public List<JackpotFormMapperValues> GetPDFKeyByBralaviaKey(String BralaviaKeyValue)
    {
      List<JackpotFormMapperValues> _list_mapper_values = new List<JackpotFormMapperValues>();

      m_mapper_jackpot_tax.ForEach(x => { if (x.BralaviaKeyValue == BralaviaKeyValue) _list_mapper_values.Add(x); });

      return _list_mapper_values;
    }

    private bool DB_MapperValuesTemplateFill(Legacy.ENUM_TAX_TYPE TaxType, out List<JackpotFormMapperValues> ListMapper)
    {
      // The list is assigned before the try, so the out parameter, and with it the field, is never
      // null even when the query throws.
      ListMapper = new List<JackpotFormMapperValues>();
      try
      {
        StringBuilder _sb;
        DataTable _table = new DataTable();

        _sb = new StringBuilder();
        _sb.AppendLine("  SELECT    JTDM_PDF_KEY                ");
        _sb.AppendLine("          , JTDM_BRALAVIA_KEY              ");
        _sb.AppendLine("          , JTDM_YEAR                   ");        
        _sb.AppendLine("    FROM    JACKPOT_TAX_DOCUMENT_MAPPER ");
        _sb.AppendLine("   WHERE    JTDM_DOC_TYPE = @pTaxType   ");        
        _sb.AppendLine("ORDER BY    JTDM_YEAR ASC               ");
        _sb.AppendLine("          , JTDM_BRALAVIA_KEY ASC          ");

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Restricts the rows to the requested document type, sending the enum as its integer
            // value.
            _sql_cmd.Parameters.Add("@pTaxType", SqlDbType.Int).Value = TaxType;

            using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_cmd))
            {
              _sql_adap.Fill(_table);
                         
              foreach (DataRow _row in _table.Rows)
              {
                // These are direct casts, so a NULL column or a year that is not an int throws.
                // The catch below handles it, leaving the earlier rows in the list and returning
                // false.
                ListMapper.Add(new JackpotFormMapperValues((string)_row["JTDM_PDF_KEY"], (string)_row["JTDM_BRALAVIA_KEY"], (int)_row["JTDM_YEAR"]));
              }
            }
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }
    
  }
}
