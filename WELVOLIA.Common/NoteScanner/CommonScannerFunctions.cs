//------------------------------------------------------------------------------
//
// MODULE NAME:   CommonScannerFunctions.cs
// DESCRIPTION:   Functions and Methods to handle Scanners
// 
// -------------------------------------------
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using WELVOLIA.Common;
using System.IO.Ports;
using System.Runtime.InteropServices;
using Bralavia.Database;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.NoteScanner
{
  public class CommonScannerFunctions
  {
    /// <summary>
    /// Read from the general parameters on every access, so a change takes effect on the next
    /// GetScannerInfo call. When true, it replaces the model-specific info class for whatever model
    /// the row holds, as long as a row exists.
    /// </summary>
    static private Boolean IsDummyScanner { get { return GeneralParam.GetBoolean("Cage", "BillCounter.DummyScanner.Enabled"); } }

    /// <summary>
    /// Builds the info object from the first NOTE_COUNTERS row for ApplicationId. It returns null
    /// when there is no row or the model has no info class. Columns are read by position, so their
    /// order must match the SELECT in GetScannerInfoDataTable: 0 model, 1 communication, 2 port, 3
    /// parity, 4 data bits, 5 stop bits, 6 baud rate, 7 denominations XML, 8 currency ISO code.
    /// </summary>
    public static NoteCounterInfo GetScannerInfo(Int32 ApplicationId)
    {
      StringBuilder _aux_sb;
      _aux_sb = new StringBuilder();
      NoteCounterModel _model;
      _model = NoteCounterModel.None;
      string _class;
      _class = "";
      // The values assigned below are kept for any column that is DBNull. For example, a NULL
      // NC_BAUD_RATE leaves BAUDRATE_75 and a NULL NC_PORT leaves an empty port name.
      NoteCounterCommunication _communication_type;
      _communication_type = NoteCounterCommunication.Serial;
      string _com_port;
      _com_port = "";
      System.IO.Ports.Parity _parity;
      _parity = Parity.None;
      NoteCounterDatabits _data_bits;
      _data_bits = NoteCounterDatabits.DATABITS_5;
      System.IO.Ports.StopBits _stop_bits;
      _stop_bits = StopBits.None;
      NoteCounterBaudrate _baud_rate;
      _baud_rate = NoteCounterBaudrate.BAUDRATE_75;
      string _currencies;
      _currencies = "";
      string _currency = "";
      _class = "";
      
      DataTable _scanner_info_dt;
      
      List<AcceptedCurrencies> _currencies_list = new List<AcceptedCurrencies>();
      
      _scanner_info_dt = GetScannerInfoDataTable(ApplicationId); 

      // Only the first row is used; any further rows for the same application are ignored.
      if (_scanner_info_dt.Rows.Count > 0)
      {
        // The model column has no DBNull check, unlike the columns after it, so the row must hold
        // a model value.
        _model = (NoteCounterModel)_scanner_info_dt.Rows[0][0];
        if (IsDummyScanner)
        {
          _class = "NoteCounterDummyScanInfo";
        }
        else
        {
          switch (_model)
          {
            case NoteCounterModel.JetScan4091:
              _class = "NoteCounterJetScan4091Info";
              break;
            case NoteCounterModel.GloryUW:
              _class = "NoteCounterGloryUWInfo";
              break;
            case NoteCounterModel.KisanNewton30:
              _class = "NoteCounterKisanInfo";
              break;
            // Any other model, including None, returns null here before any other column is read.
            default: return null;
          }
        }
      }
      else
        return null;

      // The class is looked up by its simple name inside this namespace with no assembly name.
      // Type.GetType then searches only the calling assembly and the core library, so the info
      // class must be defined there.
      Type _c = Type.GetType("WELVOLIA.Common.NoteScanner." + _class);          

      if (_scanner_info_dt.Rows[0][1] != DBNull.Value)
      {
        _communication_type = (NoteCounterCommunication)_scanner_info_dt.Rows[0][1];
      }

      if (_scanner_info_dt.Rows[0][2] != DBNull.Value)
      {
        // The stored number is cast to NoteCounterPort and the enum member's name becomes the port
        // string.
        _com_port = ((NoteCounterPort)_scanner_info_dt.Rows[0][2]).ToString();
      }

      if (_scanner_info_dt.Rows[0][3] != DBNull.Value)
      {
        _parity = (System.IO.Ports.Parity)_scanner_info_dt.Rows[0][3];
      }

      if (_scanner_info_dt.Rows[0][5] != DBNull.Value)
      {
        _stop_bits = (System.IO.Ports.StopBits)_scanner_info_dt.Rows[0][5];
      }

      if (_scanner_info_dt.Rows[0][4] != DBNull.Value)
      {
        _data_bits = (NoteCounterDatabits)_scanner_info_dt.Rows[0][4];
      }

      if (_scanner_info_dt.Rows[0][6] != DBNull.Value)
      {
        _baud_rate = (NoteCounterBaudrate)_scanner_info_dt.Rows[0][6];
      }

      if (_scanner_info_dt.Rows[0][7] != DBNull.Value)
      {
        // The XML is kept as raw text; an empty or NULL column gives an empty currency list below.
        _currencies = _scanner_info_dt.Rows[0][7].ToString();
      }         

      if (_scanner_info_dt.Rows[0][8] != DBNull.Value)
      {
        _currency = _scanner_info_dt.Rows[0][8].ToString();
      }

      SerialConfigParams _config = new SerialConfigParams(_com_port, _parity, _data_bits, _stop_bits, _baud_rate);
      _currencies_list = CurrenciesFromXml(_currencies);
      // The chosen class must have a public constructor taking a SerialConfigParams, a List of
      // AcceptedCurrencies and a string, in that order. Otherwise CreateInstance throws.
      NoteCounterInfo _scanner_info = (NoteCounterInfo)Activator.CreateInstance(_c, _config, _currencies_list, _currency);

      // Communication and Model are assigned only after construction, so the info class's
      // constructor cannot read them.
      _scanner_info.Communication = _communication_type;
      _scanner_info.Model = _model;
      
      return _scanner_info; 
    } // GetScannerInfo

    /// <summary>
    /// Runs the query in its own DB_TRX and returns every row for the application; an empty table
    /// means no note counter is configured.
    /// </summary>
    public static DataTable GetScannerInfoDataTable(Int32 ApplicationId)
    {
      DataTable _scanner_info_dt;
      StringBuilder _sql_sb = new StringBuilder();

      _scanner_info_dt = new DataTable();

      _sql_sb = new StringBuilder();
      _sql_sb.AppendLine("   SELECT   NC_MODEL                            ");
      _sql_sb.AppendLine("          , NC_COMMUNICATION_TYPE               ");
      _sql_sb.AppendLine("          , NC_PORT                             ");
      _sql_sb.AppendLine("          , NC_PARITY                           ");
      _sql_sb.AppendLine("          , NC_DATA_BITS                        ");
      _sql_sb.AppendLine("          , NC_STOP_BITS                        ");
      _sql_sb.AppendLine("          , NC_BAUD_RATE                        ");
      _sql_sb.AppendLine("          , NC_DENOMINATIONS                    ");
      _sql_sb.AppendLine("          , NC_CURRENCY_ISO_CODE                ");
      _sql_sb.AppendLine("     FROM   NOTE_COUNTERS                       ");
      _sql_sb.AppendLine("    WHERE   NC_APPLICATION_ID = @pApplicationId ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(_sql_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          // The Int32 id is bound as a BigInt parameter.
          _sql_cmd.Parameters.Add("@pApplicationId", SqlDbType.BigInt).Value = ApplicationId;

          using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sql_cmd))
          {
            _db_trx.Fill(_sql_da, _scanner_info_dt);
          }          
        }
      }
      return _scanner_info_dt;
    } 

    /// <summary>
    /// Turns the denominations XML into AcceptedCurrencies entries. An empty string returns an
    /// empty list without any parsing.
    /// </summary>
    public static List<AcceptedCurrencies> CurrenciesFromXml(String Xml)
    {
      DataSet _currencies_set;
      String _id;
      String _currency;
      decimal _denomination;
      int _limit;

      List<AcceptedCurrencies> _currencies_list = new List<AcceptedCurrencies>();

      if (Xml == "")
        return _currencies_list;

      _currencies_set = GetDataSetCurrenciesFromXml(Xml);

      if (_currencies_set.Tables.Count == 0)
        return _currencies_list;

      foreach (DataRow _row in _currencies_set.Tables[0].Rows)
      {
        // A DataRow gives DBNull rather than null for a missing value, so a row missing any of
        // the four columns is skipped.
        if (_row.IsNull(0) || _row.IsNull(1) || _row.IsNull(2) || _row.IsNull(3))
          continue;

        // Column 0 is ISO_CODE and column 1 is CurrencyId. Because the constructor takes Id first
        // and Currency last, the CurrencyId value ends up in Id and the ISO_CODE value in
        // Currency.
        _id = (String)_row[0];
        _currency = (string)_row[1];
        // These casts rely on the Decimal and Int32 column types set up in
        // GetDataSetCurrenciesFromXml.
        _denomination = (decimal)_row[2];
        _limit = (int)_row[3];
        _currencies_list.Add(new AcceptedCurrencies(_currency,_denomination,_limit,_id));
      }

      return _currencies_list;        
    } // CurrenciesFromXml

    /// <summary>
    /// Defines a dataset named CurrenciesList with one typed table, Currencies, before reading the
    /// XML into it. The read mode ignores any inline schema, so the XML element names must match
    /// these table and column names for data to land here.
    /// </summary>
    public static DataSet GetDataSetCurrenciesFromXml(String Xml)
    {
      DataSet _currencies_set;

      _currencies_set = new DataSet("CurrenciesList");

      DataTable _dt_cur;

      _dt_cur = new DataTable("Currencies");
      // The order in which columns are added fixes the indexes 0 to 3 read by CurrenciesFromXml.
      _dt_cur.Columns.Add("ISO_CODE", Type.GetType("System.String"));
      _dt_cur.Columns.Add("CurrencyId", Type.GetType("System.String"));
      _dt_cur.Columns.Add("Denomination", Type.GetType("System.Decimal"));
      _dt_cur.Columns.Add("Limit", Type.GetType("System.Int32"));

      _currencies_set.Tables.Add(_dt_cur);

      Misc.DataSetFromXml(_currencies_set, Xml, XmlReadMode.IgnoreSchema);

      return _currencies_set;
    } // GetDataSetCurrenciesFromXml

    public static string ReturnStringBaudrate(NoteCounterBaudrate BaudRate)
    {
      // Returns the text after the first underscore of the enum member name, e.g. BAUDRATE_75
      // gives "75".
      return BaudRate.ToString().Split(new Char[] { '_' })[1];
    }

    public static String ReturnStringDatabits(NoteCounterDatabits DataBits)
    {
      // Same split as ReturnStringBaudrate, e.g. DATABITS_5 gives "5".
      return DataBits.ToString().Split(new Char[] { '_' })[1];
    }

    /// <summary>
    /// Returns the application ID from table "APPLICATIONS"
    /// </summary>
    /// <param name="ApplicationId">Application id found</param>
    /// <returns>True if the application id was found</returns>
    public static Boolean GetApplicationId(out Int32 ApplicationId)
    {
      Object _obj_aux = null;

      // Set before the query, so every false return leaves ApplicationId at 0.
      ApplicationId = 0;

      // Any exception from opening the transaction or running the query is swallowed, and the
      // method returns false.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sb;
          _sb = new StringBuilder();

          _sb.AppendLine(" SELECT   APP_ID                 ");
          _sb.AppendLine("   FROM   APPLICATIONS           ");
          _sb.AppendLine("  WHERE   APP_NAME =    @pName   ");
          _sb.AppendLine("    AND   APP_MACHINE = @pMachine");

          using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Looks up the row registered for this machine under the fixed application name
            // "BralaviaGUI".
            _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = "BralaviaGUI";
            _sql_cmd.Parameters.Add("@pMachine", SqlDbType.NVarChar).Value = Environment.MachineName;

            // ExecuteScalar gives the first column of the first row, or null when no row matches.
            // If several rows match, only the first one counts.
            _obj_aux = _sql_cmd.ExecuteScalar();
          }
        }
      }
      catch 
      {
        return false;
      }
     

      if (_obj_aux != null)
      {
        ApplicationId = Convert.ToInt32(_obj_aux);

        return true;
      }

      return false;

    } // GetApplicationId
  }

  #region NoteCounterInfo
  /// <summary>
  /// Base type of the model-specific info classes that GetScannerInfo creates. GetScannerInfo fills
  /// Model and Communication after construction but never sets ApplicationId.
  /// </summary>
  public class NoteCounterInfo
  {
    public NoteCounterModel Model;
    public NoteCounterCommunication Communication;
    public Int64 ApplicationId;
  }
  #endregion class NoteCounterInfo
    #region TicketReceived
  /// <summary>
  /// Event data for a scanned ticket. JetScan4091 fills it from a 30-character message.
  /// </summary>
  public class TicketReceived : EventArgs, IScanned
  {
    private Int64 m_validation_number;
    private Int64 m_amount;

    #region Properties

    public Int64 ValidationNumber
    {
      set
      {
        m_validation_number = value;
      }
      get
      {
        return m_validation_number;
      }
    }
    public Int64 Amount
    {
      get
      {
        return m_amount;
      }
      set
      {
        m_amount = value;
      }
    }
    #endregion

    #region IScanned Members

    /// <summary>
    /// Handlers of the scanner event can branch on this value to tell tickets, notes, information
    /// and errors apart.
    /// </summary>
    public ScannedType GetScannedType()
    {
      return ScannedType.Tickets;
    }

    #endregion
  } // TicketReceived
  #endregion class TicketReceived

  #region NotesReceived
  /// <summary>
  /// Event data for one counted batch: the configured currency code and one NoteReceived per
  /// accepted denomination with its count.
  /// </summary>
  public class NotesReceived : EventArgs, IScanned
  {
    private List<NoteReceived> m_notes;
    private String m_iso_code;

    #region Properties

    /// <summary>
    /// Received IsoCode
    /// </summary>
    public String IsoCode
    {
      get { return m_iso_code; }
      set { m_iso_code = value; }
    } // IsoCode

    public List<NoteReceived> Notes
    {
      get { return m_notes; }
      set { m_notes = value; }
    }

    #endregion

    #region IScanned Members

    public ScannedType GetScannedType()
    {
      return ScannedType.Currencies;
    }

    #endregion
  } // NotesReceived

  #endregion

  #region NoteReceived
  /// <summary>
  /// One denomination and how many notes of it were counted. JetScan4091 takes the denomination
  /// from the accepted currency whose Id matches the message letter.
  /// </summary>
  public class NoteReceived : EventArgs
  {
    private decimal m_denomination;
    private Int32 m_quantity;

    #region Properties

    /// <summary>
    /// Denomination of received note(s) 
    /// </summary>
    public decimal Denomination
    {
      get 
      { 
        return m_denomination; 
      }
      set 
      { 
        m_denomination = value; 
      }
    }
	  
    /// <summary>
    /// Note(s) quantity
    /// </summary>
    public int Quantity
    {
      get 
      { 
        return m_quantity; 
      }
      set 
      { 
        m_quantity = value; 
      }
    }

    #endregion

  } 
  #endregion class NoteReceived

  #region InformationReceived
  /// <summary>
  /// Event data for non-error notices, such as power-up, a received label or a letter with no
  /// accepted currency.
  /// </summary>
  public class InformationReceived : EventArgs, IScanned
  {
    private String m_message;
    private InformationType m_type;

    #region Properties

    /// <summary>
    /// Type of information received
    /// </summary>
    public InformationType InformationType
    {
      get { return m_type; }
      set { m_type = value; }
    } // InformationType

    /// <summary>
    /// Information Received
    /// </summary>
    public String Info
    {
      get { return m_message; }
      set { m_message = value; }
    } // Info

    #endregion

    #region IScanned Members

    public ScannedType GetScannedType()
    {
      return ScannedType.Information;
    }

    #endregion
  } // Information

  #endregion class InformationReceived

  #region ErrorReceived
  /// <summary>
  /// Event data for faults. JetScan4091 raises it for communication loss, unknown exceptions and
  /// device error codes.
  /// </summary>
  public class ErrorReceived : EventArgs, IScanned
  {
    private AlarmCode m_alarm_code;
    private AlarmSeverity m_severity;

    #region Properties
    
    public AlarmCode AlarmCode
    {
      get { return m_alarm_code; }
      set { m_alarm_code = value; }
    }

    public AlarmSeverity Severity
    {
      get { return m_severity; }
      set { m_severity = value; }
    }

    #endregion

    #region IScanned Members

    public ScannedType GetScannedType()
    {
      return ScannedType.Error;
    }

    #endregion
  } // ErrorReceived
  #endregion class ErrorReceived

  #region Class SerialConfigParams

  /// <summary>
  /// Serial line settings passed to the communication class. The five-argument constructor sets
  /// SubSerialConfigParams to null; the six-argument one chains to it and then stores the nested
  /// settings.
  /// </summary>
  public class SerialConfigParams
  {
    private String m_com_port;
    private Parity m_parity;
    private NoteCounterDatabits m_data_bits;
    private StopBits m_stop_bits;
    private NoteCounterBaudrate m_baud_rate;
    private SerialConfigParams m_sub_serial_config_params;

    public SerialConfigParams(String ComPort, Parity Parity, NoteCounterDatabits DataBits, StopBits StopBits, NoteCounterBaudrate BaudRate)
    {
      this.m_com_port = ComPort;
      this.m_parity = Parity;
      this.m_data_bits = DataBits;
      this.m_stop_bits = StopBits;
      this.m_baud_rate = BaudRate;
      this.m_sub_serial_config_params = null;
    }
    public SerialConfigParams(String ComPort, Parity Parity, NoteCounterDatabits DataBits, StopBits StopBits, NoteCounterBaudrate BaudRate, SerialConfigParams SubSerialConfigParams)
      : this(ComPort, Parity, DataBits, StopBits, BaudRate)
    {
      this.m_sub_serial_config_params = SubSerialConfigParams;
    }

    public string ComPort
    {
      get { return m_com_port; }
      set { m_com_port = value; }
    } // ComPort

    public Parity ParityCom
    {
      get { return m_parity; }
      set { m_parity = value; }
    } // Parity

    public NoteCounterDatabits DataBits
    {
      get { return m_data_bits; }
      set { m_data_bits = value; }
    } // Databits

    public StopBits StopBits
    {
      get { return m_stop_bits; }
      set { m_stop_bits = value; }
    }

    public NoteCounterBaudrate BaudRate
    {
      get { return m_baud_rate; }
      set { m_baud_rate = value; }
    }

    public SerialConfigParams SubSerialConfigParams
    {
      get { return m_sub_serial_config_params; }
      set { m_sub_serial_config_params = value; }
    }
  }//Class

  #endregion 

  #region Class AcceptedCurrencies

  /// <summary>
  /// JetScan4091 compares Id with the single letters that label counts in a note message.
  /// </summary>
  public class AcceptedCurrencies
  {
    private String m_id;      // Hexadecimal id of strap value
    private decimal m_denomination;
    private int m_limit;
    private String m_currency;

    public AcceptedCurrencies(String Id,  decimal Denomination, int Limit, String Currency)
    {
        m_id = Id;
        m_denomination = Denomination;
        m_limit = Limit;
        m_currency = Currency;
    }

    #region Properties

    public String Id
    {
      get { return m_id; }
      set { m_id = value; }
    }

    public decimal Denomination
    {
      get { return m_denomination; }
      set { m_denomination = value; }
    }
    
    public int Limit
    {
      get { return m_limit; }
      set { m_limit = value; }
    }

    public String Currency
    {
      get { return m_currency; }
      set { m_currency = value; }
    }

    #endregion
  }
    #endregion class AcceptedCurrencies

  #region Class CommunicationParams

  /// <summary>
  /// Limits passed to ICommunication.Initialize; JetScan4091 sets 250 and 1024.
  /// </summary>
  public class CommunicationParams
  {
    public Int32 ACK_TIMEOUT;
    public Int32 MAX_SIZE;
  }
  #endregion class CommunicationParams
}
