using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Clase para gestionar condiciones de oferta de sorteo
  /// </summary>
  public class DrawOfferCashInCondition
  {
    internal string m_key;
    internal decimal m_number_price;
    internal double m_min_played_pct;
    internal double m_min_spent_pct;
    internal double m_min_cash_in;
    internal double m_level_id;
    internal bool m_first_cash_in;

    public decimal Number_Price
    {
      get
      {
        return this.m_number_price;
      }
    }

    public bool First_Cash_In
    {
      get
      {
        return m_first_cash_in;
      }
    }

    public double Min_Played_Pct
    {
      get
      {
        return this.m_min_played_pct;
      }
    }

    public double Min_Spent_Pct
    {
      get
      {
        return this.m_min_spent_pct;
      }
    }

    public double Min_Cash_In
    {
      get
      {
        return this.m_min_cash_in;
      }
    }

    public double Level_Id
    {
      get
      {
        return this.m_level_id;
      }
    }

    public string Key
    {
      get
      {
        return this.m_key;
      }
    }
  }

  //------------------------------------------------------------------------------
  // Clase con métodos para gestionar la lista de condiciones para entregar un sorteo
  //------------------------------------------------------------------------------
  public class DrawOfferCashInConditionList
  {
    /// <summary>
    /// Mirrors the rows of m_offer; AddCashInCondition adds entries here and FromXml rebuilds
    /// them from the loaded table.
    /// </summary>
    private List<DrawOfferCashInCondition> m_lista;
    private DataTable m_offer;
    private DataSet m_ds;

    public DrawOfferCashInConditionList()
    {
      Init();
    }

    /// <summary>
    /// Devuelve la lista de condiciones como una lista genérica
    /// </summary>
    public List<DrawOfferCashInCondition> ToList()
    {
      return m_lista;
    }

    /// <summary>
    /// Devuelve la lista de condiciones como un XMl
    /// </summary>
    public string ToXml()
    {
      // An empty set is written as null rather than as an empty XML document; FromXml reads null
      // back as an empty set.
      if (m_offer.Rows.Count == 0)
      {
        return null;
      }

      return Misc.DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    }

    /// <summary>
    /// Carga la lista de condiciones a partir de un XML
    /// </summary>
    public void FromXml(String Xml)
    {
      // The table is cleared even when the XML is empty or null, so empty input leaves a list with
      // no conditions.
      m_offer.Clear();
      m_lista.Clear();

      if (String.IsNullOrEmpty(Xml)) return;

      // Loading ignores the schema, so it relies on the columns and primary key that Init defined.
      Misc.DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);

      foreach (DataRow _row in m_offer.Rows)
      {
        m_lista.Add(new DrawOfferCashInCondition
        {
          m_first_cash_in = !_row.IsNull("first_cash_in") && Convert.ToBoolean(_row["first_cash_in"]),
          m_level_id = _row.IsNull("level_Id") ? 0 : Convert.ToDouble(_row["level_Id"]),
          m_number_price = _row.IsNull("number_price") ? 0 : Convert.ToDecimal(_row["number_price"]),
          m_min_played_pct = _row.IsNull("min_played_pct") ? 0 : Convert.ToDouble(_row["min_played_pct"]),
          m_min_spent_pct = _row.IsNull("min_spent_pct") ? 0 : Convert.ToDouble(_row["min_spent_pct"]),
          m_min_cash_in = _row.IsNull("min_cash_in") ? 0 : Convert.ToDouble(_row["min_cash_in"]),
          m_key = _row["Key"].ToString()
        });
      }
    }

    /// <summary>
    /// Devuelve la lista de condiciones como un DataTable
    /// </summary>
    public DataTable ToDataTable()
    {
      return m_offer;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Se inicializa lista de condiciones de niveles y un DataTable para aceptar los niveles generados en interfaz
    //------------------------------------------------------------------------------
    //  PARAMS:
    //      - INPUT: NA
    //      - OUTPUT: NA
    // RETURNS: NA
    //------------------------------------------------------------------------------
    private void Init()
    {
      // The DataSet and table names become the XML element names, so FromXml can only read XML
      // that uses these names.
      m_ds = new DataSet("CashInConditionList");
      // Table
      m_offer = new DataTable("CashInCondition");
      m_offer.Columns.Add(new DataColumn("Key", Type.GetType("System.String"), "", MappingType.Attribute));
      // Every column maps as an attribute, so each condition is written as a single element that
      // carries its values as attributes.
      m_offer.Columns.Add(new DataColumn("level_Id", Type.GetType("System.Decimal"), "", MappingType.Attribute));
      m_offer.Columns.Add(new DataColumn("number_price", Type.GetType("System.Decimal"), "", MappingType.Attribute));
      m_offer.Columns.Add(new DataColumn("min_played_pct", Type.GetType("System.Double"), "", MappingType.Attribute));
      m_offer.Columns.Add(new DataColumn("min_spent_pct", Type.GetType("System.Double"), "", MappingType.Attribute));
      m_offer.Columns.Add(new DataColumn("min_cash_in", Type.GetType("System.Double"), "", MappingType.Attribute));
      m_offer.Columns.Add(new DataColumn("first_cash_in", Type.GetType("System.Boolean"), "", MappingType.Attribute));

      // Key is the primary key, so the table rejects a second row with the same key.
      m_offer.PrimaryKey = new DataColumn[] { m_offer.Columns["Key"] };

      m_ds.Tables.Add(m_offer);

      m_lista = new List<DrawOfferCashInCondition>();
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Se agrega una condición en la lista
    //------------------------------------------------------------------------------
    //  PARAMS:
    //      - INPUT: 
    //            - double level_id
    //            - decimal number_price
    //            - double min_played_pct
    //            - double min_spent_pct
    //            - double min_cash_in
    //            - bool first_cash_in
    //
    //      - OUTPUT: NA
    // RETURNS: Llave de la condición agregada (null si la condición ya existía)
    //------------------------------------------------------------------------------
    public String AddCashInCondition(double level_id
                                   , decimal number_price
                                   , double min_played_pct
                                   , double min_spent_pct
                                   , double min_cash_in
                                   , bool first_cash_in)
    {
      DataRow _dr;
      String _key = String.Empty;

      try
      {
        _dr = m_offer.NewRow();
        _dr["level_Id"] = level_id;
        _dr["number_price"] = number_price;
        _dr["min_played_pct"] = min_played_pct;
        _dr["min_spent_pct"] = min_spent_pct;
        _dr["min_cash_in"] = min_cash_in;
        _dr["first_cash_in"] = first_cash_in;

        // The key joins every field with underscores, so two conditions with identical values
        // share one key. For example level 2, price 10, 50, 25, 100 and true give
        // "2_10_50_25_100_True". The numbers are formatted with the current culture.
        _key = string.Format("{0}_{1}_{2}_{3}_{4}_{5}",
                             level_id, number_price, min_played_pct, min_spent_pct, min_cash_in, first_cash_in);

        _dr["Key"] = _key;

        // Si la llave ya es presente, se ignora.
        if (SeekCashInCondition(_key) != null)
        {
          return null;
        }

        // The entry goes into the list before the row goes into the table. If Rows.Add throws, the
        // list keeps an entry that the table lacks, and the key is still returned.
        m_lista.Add(new DrawOfferCashInCondition
        {
          m_first_cash_in = first_cash_in,
          m_level_id = level_id,
          m_number_price = number_price,
          m_min_played_pct = min_played_pct,
          m_min_spent_pct = min_spent_pct,
          m_min_cash_in = min_cash_in,
          m_key = _key
        });

        m_offer.Rows.Add(_dr);
      }
      catch (Exception _ex)
      {
        // Any failure is logged and swallowed. The caller then receives the key built so far, or
        // an empty string if the failure came before the key was built.
        Bralavia.Logger.Log.Exception(_ex);
      }

      return _key;
    }

    //------------------------------------------------------------------------------
    // PURPOSE: Se busca una condición en el DataTable
    //------------------------------------------------------------------------------
    //  PARAMS:
    //      - INPUT: 
    //            - String Key
    //      - OUTPUT: NA
    // RETURNS: Data.Row con la condición (null si no existe)
    //------------------------------------------------------------------------------
    private DataRow SeekCashInCondition(String Key)
    {
      // This is a linear scan over the rows; it does not use a primary key lookup.
      foreach (DataRow _row in m_offer.Rows)
      {
        if (Key.Equals((string)_row["Key"]))
        {
          return _row;
        }
      }

      return null;
    }

    /// <summary>
    /// Genera un texto de auditoría con las claves de la lista de condiciones separadas por guiones
    /// </summary>
    public String Audit()
    {
      return String.Join(" - ", Audits());
    }

    /// <summary>
    /// Retornar las claves de las condiciones
    /// </summary>
    public String[] Audits()
    {
      // Keys are returned in the order of the table rows, and the result is empty when the set is
      // empty.
      String[] _collection = new String[m_offer.Rows.Count];
      Int32 _idx = 0;

      foreach (DataRow _row in m_offer.Rows)
      {
        _collection[_idx++] = _row["Key"].ToString();
      }

      return _collection;
    }

  }
  // DrawOfferCashInConditionList
} // namespace WELVOLIA.Common
