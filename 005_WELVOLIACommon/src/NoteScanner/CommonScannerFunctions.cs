/*
 * Loads an application's bill counter settings from the database and turns them into a typed
 * configuration object. GetScannerInfo reads one NOTE_COUNTERS row through GetScannerInfoDataTable
 * and takes its columns by position. Null columns fall back to defaults. The denominations XML is
 * parsed through CurrenciesFromXml and GetDataSetCurrenciesFromXml, and the info object is created
 * by reflection. GetApplicationId finds the identifier for the current machine, which callers can
 * pass to GetScannerInfo.
 */
using System;

using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Xml;

using System.Net.Sockets;
using WELVOLIA.Common;

namespace WELVOLIA.Common.NoteScanner
{
  public class CommonScannerFunctions
  {
    /// <summary>
    /// Builds the bill counter configuration of the application.
    /// </summary>
    /// <param name="ApplicationId">Application identifier.</param>
    /// <returns>The configuration, or null if there is no supported bill counter.</returns>
    public static NoteCounterInfo GetScannerInfo(Int32 ApplicationId)
    {
      NoteCounterModel _model;
      String _info_class_name;
      NoteCounterCommunication _communication;
      String _com_port;
      Parity _parity;
      NoteCounterDatabits _data_bits;
      StopBits _stop_bits;
      NoteCounterBaudrate _baud_rate;
      String _denominations;
      String _iso_code;
      DataTable _table;
      SerialConfigParams _serial_config;
      List<AcceptedCurrencies> _currencies;
      Type _info_type;
      NoteCounterInfo _info;

      // Defaults used for any column that is null in the row; an empty denominations string then
      // yields an empty currency list.
      _communication = NoteCounterCommunication.Serial;
      _com_port = "";
      _parity = Parity.None;
      _data_bits = NoteCounterDatabits.DATABITS_5;
      _stop_bits = StopBits.None;
      _baud_rate = NoteCounterBaudrate.BAUDRATE_75;
      _denominations = "";
      _iso_code = "";

      _table = GetScannerInfoDataTable(ApplicationId);

      // No configured counter for the application gives null, the same result as an unsupported
      // model.
      if (_table.Rows.Count == 0)
      {
        return null;
      }

      // Only the first row is read, and columns are addressed by position, so the SELECT order in
      // GetScannerInfoDataTable must stay in step with the indexes below.
      _model = (NoteCounterModel)_table.Rows[0][0];

      // Only JetScan4091 passes; None, VirtualMachine and any other stored value return null.
      if (_model != NoteCounterModel.JetScan4091)
      {
        return null;
      }

      _info_class_name = "NoteCounterJetScan4091Info";
      // A name without an assembly qualifier is looked up only in the executing assembly and
      // mscorlib; if not found, GetType returns null.
      _info_type = Type.GetType("WELVOLIA.Common.NoteScanner." + _info_class_name);

      if (_table.Rows[0][1] != DBNull.Value)
      {
        _communication = (NoteCounterCommunication)_table.Rows[0][1];
      }
      if (_table.Rows[0][2] != DBNull.Value)
      {
        // The port is stored as a number and converted to its enum name, e.g. 0 becomes "COM1" and
        // 1 becomes "COM2".
        _com_port = ((NoteCounterPort)_table.Rows[0][2]).ToString();
      }
      if (_table.Rows[0][3] != DBNull.Value)
      {
        _parity = (Parity)_table.Rows[0][3];
      }
      if (_table.Rows[0][5] != DBNull.Value)
      {
        _stop_bits = (StopBits)_table.Rows[0][5];
      }
      if (_table.Rows[0][4] != DBNull.Value)
      {
        _data_bits = (NoteCounterDatabits)_table.Rows[0][4];
      }
      if (_table.Rows[0][6] != DBNull.Value)
      {
        _baud_rate = (NoteCounterBaudrate)_table.Rows[0][6];
      }
      if (_table.Rows[0][7] != DBNull.Value)
      {
        _denominations = _table.Rows[0][7].ToString();
      }
      if (_table.Rows[0][8] != DBNull.Value)
      {
        _iso_code = _table.Rows[0][8].ToString();
      }

      _serial_config = new SerialConfigParams(_com_port, _parity, _data_bits, _stop_bits, _baud_rate);
      _currencies = CurrenciesFromXml(_denominations);

      // Calls the info type's constructor that takes the serial settings, currency list and ISO
      // code in that order; Communication and Model are set afterward because that constructor
      // does not receive them.
      _info = (NoteCounterInfo)Activator.CreateInstance(_info_type, new object[] { _serial_config, _currencies, _iso_code });
      _info.Communication = _communication;
      _info.Model = _model;

      return _info;
    }

    /// <summary>
    /// Reads the bill counter configuration of the application from the database.
    /// </summary>
    /// <param name="ApplicationId">Application identifier.</param>
    /// <returns>Table with the bill counter configuration.</returns>
    public static DataTable GetScannerInfoDataTable(Int32 ApplicationId)
    {
      DataTable _table;
      StringBuilder _sb;

      // Columns come back in the order GetScannerInfo indexes them (0 model through 8 ISO code),
      // so reordering this list changes what each index reads.
      _table = new DataTable();
      _sb = new StringBuilder();

      _sb.AppendLine("   SELECT   NC_MODEL                            ");
      _sb.AppendLine("          , NC_COMMUNICATION_TYPE               ");
      _sb.AppendLine("          , NC_PORT                             ");
      _sb.AppendLine("          , NC_PARITY                           ");
      _sb.AppendLine("          , NC_DATA_BITS                        ");
      _sb.AppendLine("          , NC_STOP_BITS                        ");
      _sb.AppendLine("          , NC_BAUD_RATE                        ");
      _sb.AppendLine("          , NC_DENOMINATIONS                    ");
      _sb.AppendLine("          , NC_CURRENCY_ISO_CODE                ");
      _sb.AppendLine("     FROM   NOTE_COUNTERS                       ");
      _sb.AppendLine("    WHERE   NC_APPLICATION_ID = @pApplicationId ");

      using (DB_TRX _db_trx = new DB_TRX())
      {
        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
        {
          _cmd.Parameters.Add("@pApplicationId", SqlDbType.BigInt).Value = ApplicationId;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _db_trx.Fill(_da, _table);
          }
        }
      }

      return _table;
    }

    /// <summary>
    /// Gets the accepted currencies from the denominations xml.
    /// </summary>
    /// <param name="Xml">Denominations xml.</param>
    /// <returns>List of accepted currencies.</returns>
    public static List<AcceptedCurrencies> CurrenciesFromXml(String Xml)
    {
      DataSet _ds;
      String _id;
      Decimal _denomination;
      Int32 _limit;
      String _iso_code;
      List<AcceptedCurrencies> _currencies;

      _currencies = new List<AcceptedCurrencies>();

      // An empty string skips parsing and returns an empty list; rows with missing values are
      // dropped, so the list can be shorter than the XML.
      if (Xml != "")
      {
        _ds = GetDataSetCurrenciesFromXml(Xml);

        if (_ds.Tables.Count > 0)
        {
          foreach (DataRow _row in _ds.Tables[0].Rows)
          {
            // Columns are read as ISO code, id, denomination and limit; a DataRow returns DBNull
            // rather than null for a missing value, so a row missing any of them is skipped.
            if (!_row.IsNull(0) && !_row.IsNull(1) && !_row.IsNull(2) && !_row.IsNull(3))
            {
              // These casts rely on the typed columns created in GetDataSetCurrenciesFromXml:
              // index 0 is ISO_CODE, 1 CurrencyId, 2 Denomination as Decimal and 3 Limit as Int32.
              _iso_code = (String)_row[0];
              _id = (String)_row[1];
              _denomination = (Decimal)_row[2];
              _limit = (Int32)_row[3];

              // The constructor takes the values in the order id, denomination, limit, ISO code,
              // which differs from the column order.
              _currencies.Add(new AcceptedCurrencies(_id, _denomination, _limit, _iso_code));
            }
          }
        }
      }

      return _currencies;
    }

    /// <summary>
    /// Loads the denominations xml into a dataset.
    /// </summary>
    /// <param name="Xml">Denominations xml.</param>
    /// <returns>Dataset with the currencies table.</returns>
    public static DataSet GetDataSetCurrenciesFromXml(String Xml)
    {
      DataSet _ds;
      DataTable _table;

      _ds = new DataSet("CurrenciesList");
      // The table and its typed columns are defined before reading so that, with the XML schema
      // ignored, values load into this layout as String, Decimal and Int32 for the casts in
      // CurrenciesFromXml.
      _table = new DataTable("Currencies");

      _table.Columns.Add("ISO_CODE", Type.GetType("System.String"));
      _table.Columns.Add("CurrencyId", Type.GetType("System.String"));
      _table.Columns.Add("Denomination", Type.GetType("System.Decimal"));
      _table.Columns.Add("Limit", Type.GetType("System.Int32"));
      _ds.Tables.Add(_table);

      Misc.DataSetFromXml(_ds, Xml, XmlReadMode.IgnoreSchema);

      return _ds;
    }

    /// <summary>
    /// Returns the numeric text of a baud rate.
    /// </summary>
    public static String ReturnStringBaudrate(NoteCounterBaudrate BaudRate)
    {
      // Takes the text after the underscore of the member name, e.g. BAUDRATE_9600 gives "9600". A
      // value with no named member formats as digits only, so indexing [1] then throws.
      return BaudRate.ToString().Split(new char[] { '_' })[1];
    }

    /// <summary>
    /// Returns the numeric text of the data bits.
    /// </summary>
    public static String ReturnStringDatabits(NoteCounterDatabits DataBits)
    {
      return DataBits.ToString().Split(new char[] { '_' })[1];
    }

    /// <summary>
    /// Gets the identifier of the GUI application running in this machine.
    /// </summary>
    /// <param name="ApplicationId">Application identifier.</param>
    /// <returns>Returns true if the application has been found.</returns>
    public static Boolean GetApplicationId(out Int32 ApplicationId)
    {
      Object _obj;
      StringBuilder _sb;

      _obj = null;
      ApplicationId = 0;

      // Any exception while opening the transaction or running the query is swallowed and reported
      // only as false, with ApplicationId left at 0.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _sb = new StringBuilder();
          _sb.AppendLine(" SELECT   APP_ID                 ");
          _sb.AppendLine("   FROM   APPLICATIONS           ");
          _sb.AppendLine("  WHERE   APP_NAME =    @pName   ");
          _sb.AppendLine("    AND   APP_MACHINE = @pMachine");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Matches a fixed application name together with this computer's name, so each machine
            // resolves its own row.
            _cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = "BralaviaGUI";
            _cmd.Parameters.Add("@pMachine", SqlDbType.NVarChar).Value = Environment.MachineName;

            // ExecuteScalar returns the first column of the first row, or null when nothing
            // matches.
            _obj = _cmd.ExecuteScalar();
          }
        }
      }
      catch
      {
        return false;
      }

      if (_obj != null)
      {
        ApplicationId = Convert.ToInt32(_obj);

        return true;
      }

      return false;
    }
  }
}
