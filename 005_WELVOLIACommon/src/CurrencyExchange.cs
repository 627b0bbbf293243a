//------------------------------------------------------------------------------
// 
//   MODULE NAME: CurrencyExchange.cs
// 
//   DESCRIPTION: Classes to manage Currency Exchange Tables
// 
//------------------------------------------------------------------------------
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using Bralavia.Enums;
using WELVOLIA.Common.PinPad;

namespace WELVOLIA.Common
{
  public partial class CurrencyExchange
  {
    #region " Members "

    /// <summary>
    /// Name of the only table built by GetCurrencyConfigurationDataSet. Rows in the XML given to
    /// CurrencyConfigurationFromXml must use this element name to be read into that table.
    /// </summary>
    public const String CONFIGURATION_TABLE_NAME = "data";
    /// <summary>
    /// This is a property, not a constant, and it returns 2 on every call. Nothing here copies it
    /// into FormattedDecimals, so a new instance starts with FormattedDecimals at 0.
    /// </summary>
    public static int DEFAULT_FORMATTED_DECIMALS { get { return 2; } }

    protected CurrencyExchangeType m_type;
    CurrencyExchangeSubType m_subtype;
    protected String m_currency_code;
    String m_description;
    /// <summary>
    /// The nullable rate, decimals, commission and NR2 fields stay null until they are set through
    /// their properties, because the constructor assigns nothing. Null therefore means "not
    /// configured", which is different from zero.
    /// </summary>
    protected Decimal? m_change_rate;
    protected Int32? m_decimals;
    protected Decimal? m_variable_comission;
    protected Decimal? m_fixed_comission;
    protected Decimal? m_variable_NR2;
    protected Decimal? m_fixed_NR2;
    /// <summary>
    /// Defaults to false on a new instance.
    /// </summary>
    bool m_status;
    Int32 m_formatted_decimals;
    LanguageResources m_language_resource;
    protected bank_card m_bank_card;

    #endregion

    #region " Delegates "

    /// <summary>
    /// A parameterless factory signature. The static Create method matches it and can be passed
    /// where this delegate is expected.
    /// </summary>
    public delegate CurrencyExchange CreateCurrencyExchangeDelegate();

    #endregion

    #region " Public Nethods "

    /// <summary>
    /// Create a New Currency Exchange
    /// </summary>
    /// <returns></returns>
    ///
    public static CurrencyExchange Create()
    {
      CurrencyExchange _currency_exchange;

      // The instance is returned with every field at its default: null for the nullable values and
      // strings, false for Status and 0 for FormattedDecimals.
      _currency_exchange = new CurrencyExchange();

      return _currency_exchange;
    }

    /// <summary>
    /// Currency
    /// </summary>
    public string CurrencyCode
    {
      set
      {
        m_currency_code = value;
      }

      get
      {
        return m_currency_code;
      }
    }

    /// <summary>
    /// Type
    /// </summary>
    public CurrencyExchangeType Type
    {
      set
      {
        m_type = value;
      }

      get
      {
        return m_type;
      }
    }

    /// <summary>
    /// SubType
    /// </summary>
    public CurrencyExchangeSubType SubType
    {
      set
      {
        m_subtype = value;
      }

      get
      {
        return m_subtype;
      }
    }

    /// <summary>
    /// Description
    /// </summary>
    public String Description
    {
      set
      {
        m_description = value;
      }

      get
      {
        return m_description;
      }
    }

    /// <summary>
    /// Change rate
    /// </summary>
    public Decimal? ChangeRate
    {
      set
      {
        m_change_rate = value;
      }

      get
      {
        return m_change_rate;
      }
    } // ChangeRate

    /// <summary>
    /// Decimals
    /// </summary>
    public Int32? Decimals
    {
      set
      {
        m_decimals = value;
      }

      get
      {
        return m_decimals;
      }
    }

    /// <summary>
    /// VariableComission
    /// </summary>
    public Decimal? VariableComission
    {
      set
      {
        m_variable_comission = value;
      }

      get
      {
        return m_variable_comission;
      }
    }

    /// <summary>
    /// FixedComission
    /// </summary>
    public Decimal? FixedComission
    {
      set
      {
        m_fixed_comission = value;
      }

      get
      {
        return m_fixed_comission;
      }
    }

    /// <summary>
    /// VariableNR2
    /// </summary>
    public Decimal? VariableNR2
    {
      set
      {
        m_variable_NR2 = value;
      }

      get
      {
        return m_variable_NR2;
      }
    }

    /// <summary>
    /// FixedNR2
    /// </summary>
    public Decimal? FixedNR2
    {
      set
      {
        m_fixed_NR2 = value;
      }

      get
      {
        return m_fixed_NR2;
      }
    }

    /// <summary>
    /// Status
    /// </summary>
    public Boolean Status
    {
      set
      {
        m_status = value;
      }

      get
      {
        return m_status;
      }
    }

    /// <summary>
    /// Decimals to show formatted
    /// </summary>
    public Int32 FormattedDecimals
    {
      set
      {
        m_formatted_decimals = value;
      }

      get
      {
        return m_formatted_decimals;
      }
    }

    /// <summary>
    /// LanguageResource
    /// </summary>
    public LanguageResources LanguageResource
    {
      set
      {
        m_language_resource = value;
      }

      get
      {
        return m_language_resource;
      }
    }

    #endregion

    #region " Private Methods "

    /// <summary>
    /// Truncates the value to the given number of decimals
    /// </summary>
    /// <param name="Value"></param>
    /// <param name="Decimals"></param>
    /// <returns></returns>
    protected Decimal TruncateWithDecimals(Decimal Value, Int32 Decimals)
    {
      Int32 _multiplier;

      // The cast to Int32 limits Decimals to 0 through 9, because 10^9 is the largest power of ten
      // that fits.
      _multiplier = (Int32)Math.Pow(10, Decimals);

      // Math.Truncate rounds toward zero, so nothing is ever rounded up. For example, with Value
      // 12.3456 and Decimals 2 the multiplier is 100, 1234.56 truncates to 1234, and the result is
      // 12.34. For -12.3456 the result is -12.34.
      return Math.Truncate(Value * _multiplier) / _multiplier;
    }

    protected static DataSet GetCurrencyConfigurationDataSet()
    {
      DataSet _dataset;
      DataTable _data_table;

      // Builds an empty, typed schema so that XML values are read into Int32 and Decimal columns
      // instead of strings.
      _dataset = new DataSet("ConfigurationExchange");
      _data_table = new DataTable(CONFIGURATION_TABLE_NAME);
      _data_table.Columns.Add("type", System.Type.GetType("System.Int32"));
      _data_table.Columns.Add("scope", System.Type.GetType("System.Int32"));
      _data_table.Columns.Add("fixed_commission", System.Type.GetType("System.Decimal"));
      _data_table.Columns.Add("variable_commission", System.Type.GetType("System.Decimal"));
      _data_table.Columns.Add("fixed_nr2", System.Type.GetType("System.Decimal"));
      _data_table.Columns.Add("variable_nr2", System.Type.GetType("System.Decimal"));

      _dataset.Tables.Add(_data_table);

      return _dataset;
    } // GetCurrencyConfigurationDataSet

    protected static DataSet CurrencyConfigurationFromXml(String xml)
    {
      DataSet _dataset;
      XmlReadMode _read_mode;

      // Starts from the predefined schema rather than an empty DataSet, so that the loaded rows
      // get the typed columns above.
      _dataset = GetCurrencyConfigurationDataSet();

      // IgnoreSchema skips any schema inlined in the XML and reads the data into the existing
      // tables and columns.
      _read_mode = System.Data.XmlReadMode.IgnoreSchema;

      Misc.DataSetFromXml(_dataset, xml, _read_mode);

      return _dataset;
    }

    /// <summary>
    /// Returns the national currency
    /// </summary>
    /// <returns></returns>
    public static String GetNationalCurrency()
    {
      // The national currency is whatever ISO code is stored under the RegionalOptions group and
      // the CurrencyISOCode key of the general parameters.
      return GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
    }

    #endregion

    /// <summary>
    /// Public so that both Create and outside callers can build an instance. No field is
    /// initialised here.
    /// </summary>
    public CurrencyExchange()
    {

    }
  }
}
