/*
 * Keeps frames of table WXP_001_MESSAGES in a DataTable, where each row's state decides what Save
 * writes: added rows become INSERTs and modified rows become status UPDATEs. ReadPendingToSend
 * loads pending frames of one type, AddNewFrame queues new frames, and ChangeStatus queues a
 * status change for a known id without reading that row. Save pushes all changes inside the
 * caller's transaction, then marks terminals as reported for each inserted frame of type 1.
 * PeruFrameRow wraps one row to give typed access to its status and data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace Bralavia.Database
{
  /// <summary>
  /// Reads and writes go straight to the wrapped DataRow. Setting a property therefore marks an
  /// unchanged row Modified, and Save will then send it.
  /// </summary>
  public class PeruFrameRow
  {
    private DataRow m_row;

    public PeruFrameRow (DataRow Row)
    {
      this.m_row = Row;
    }

    public PERU_FRAME_STATUS Status
    {
      get
      {
        // The cast needs a non-null Int32 in the column. The table factory forbids nulls here and
        // defaults the column to 0.
        return (PERU_FRAME_STATUS)this.m_row["WXM_STATUS"];
      }
      set
      {
        this.m_row["WXM_STATUS"] = value;
      }
    }

    public Byte[] Data
    {
      get
      {
        // The data column allows DBNull, and reading a row without data throws an
        // InvalidCastException at this cast.
        return (Byte[])this.m_row["WXM_DATA"];
      }
      set
      {
        this.m_row["WXM_DATA"] = value;
      }
    }
  }

  public class PeruFramesTable : DataTable
  {

    /// <summary>
    /// These positions match the column order only in tables built by CreatePeruFrameTable. A table
    /// filled without that schema would take the SELECT order, where index 2 is WXM_DATETIME.
    /// </summary>
    private const Int32 COLUMN_ID = 0;
    private const Int32 COLUMN_DATETIME = 1;
    private const Int32 COLUMN_TYPE = 2;
    private const Int32 COLUMN_STATUS = 3;
    private const Int32 COLUMN_TERMINAL_ID = 4;
    private const Int32 COLUMN_DATA = 5;

    public static PeruFramesTable CreatePeruFrameTable()
    {
      // The array is used only for its type, so the data column holds byte[].
      Byte[] _data = new Byte[128];

      PeruFramesTable _table = new PeruFramesTable();

      _table.Columns.Add("WXM_ID", Type.GetType("System.Int64")).AllowDBNull = true;
      _table.Columns.Add("WXM_DATETIME", Type.GetType("System.DateTime")).AllowDBNull = true;
      _table.Columns.Add("WXM_TYPE", Type.GetType("System.Int32")).AllowDBNull = true;
      DataColumn _status_column = _table.Columns.Add("WXM_STATUS", Type.GetType("System.Int32"));
      _status_column.AllowDBNull = false;
      // Frames added without a status get 0 here, which the INSERT writes into WXM_STATUS.
      _status_column.DefaultValue = 0;
      _table.Columns.Add("WXM_TERMINAL_ID", Type.GetType("System.Int32")).AllowDBNull = true;
      _table.Columns.Add("WXM_DATA", _data.GetType()).AllowDBNull = true;

      return _table;
    }

    /// <summary>
    /// Adds up to 2000 pending frames of one type, lowest id first, to whatever rows the table
    /// already holds. Rows filled this way are Unchanged, so Save ignores them unless a caller
    /// edits them. On an exception it logs and returns false.
    /// </summary>
    public Boolean ReadPendingToSend (PERU_FRAME_TYPE FrameType, SqlTransaction Trx)
    {
      try{

        StringBuilder _sql_str;

        _sql_str = new StringBuilder ();
        _sql_str.AppendLine ("SELECT   TOP 2000              ");
        _sql_str.AppendLine ("         WXM_ID                ");
        _sql_str.AppendLine ("       , WXM_STATUS            ");
        _sql_str.AppendLine ("       , WXM_DATETIME          ");
        _sql_str.AppendLine ("       , WXM_TYPE              ");
        _sql_str.AppendLine ("       , WXM_TERMINAL_ID       ");
        _sql_str.AppendLine ("       , WXM_DATA              ");
        _sql_str.AppendLine ("       , WXM_STATUS_CHANGED    ");
        // The hint names the index explicitly, so the query fails if IX_WXM_TYPE_STATUS does not
        // exist.
        _sql_str.AppendLine ("  FROM   WXP_001_MESSAGES WITH (INDEX (IX_WXM_TYPE_STATUS)) ");
        _sql_str.AppendLine (" WHERE   WXM_TYPE   = @pType   ");
        _sql_str.AppendLine ("   AND   WXM_STATUS = @pStatus ");
        _sql_str.AppendLine ("ORDER BY WXM_ID ASC            ");

        using (SqlCommand _sql_command = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pStatus", SqlDbType.Int).Value = PERU_FRAME_STATUS.STATUS_PENDING;
          _sql_command.Parameters.Add("@pType", SqlDbType.Int).Value = FrameType;
          using (SqlDataAdapter _sql_adap = new SqlDataAdapter(_sql_command))
          {
             // WXM_STATUS_CHANGED has no column in the factory schema, so Fill appends one after
             // the existing columns by default, and the COLUMN_ positions stay valid.
             _sql_adap.Fill(this);
          }
        }
        return true;
      }
      catch(Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false; 
    }

    /// <summary>
    /// Fuel New Row and add in Table. Status = Pending.
    /// </summary>
    public Boolean AddNewFrame (Int32 TerminalId, PERU_FRAME_TYPE Type, Byte[] FrameData, DateTime When)
    {
      try
      {
        DataRow _new_row = this.NewRow ();
        _new_row[COLUMN_TERMINAL_ID] = TerminalId;
        _new_row[COLUMN_TYPE] = Type;
        _new_row[COLUMN_DATA] = FrameData;
        // DateTime.MinValue means "no time given": the column stays DBNull, and the INSERT's
        // ISNULL stores the server's GETDATE().
        if (When != DateTime.MinValue)
        {
          _new_row[COLUMN_DATETIME] = When;
        }
        // The row is in the Added state, so Save sends it as an INSERT.
        this.Rows.Add (_new_row);

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    }

    /// <summary>
    /// Fuel New Row and add Row in table. Status = Pending. Datetime = Default.
    /// </summary>
    public Boolean AddNewFrame (Int32 TerminalId, PERU_FRAME_TYPE Type, Byte[] FrameData)
    {
      return this.AddNewFrame (TerminalId, Type, FrameData, DateTime.MinValue);
    }

    /// <summary>
    /// Fuel New Row and Add in Table (new status).
    /// </summary>
    public Boolean ChangeStatus (Int64 FrameId, PERU_FRAME_STATUS NewStatus)
    {
      try
      {
        // This builds a stub row holding only the id and new status. Other columns stay null,
        // which is harmless because the UPDATE reads only WXM_ID and WXM_STATUS.
        DataRow _new_row = this.NewRow ();
        _new_row["WXM_ID"] = FrameId;
        _new_row["WXM_STATUS"] = NewStatus;
        this.Rows.Add (_new_row);

        _new_row.AcceptChanges ();
        // AcceptChanges followed by SetModified turns the row from Added into Modified. Without
        // these calls the adapter would INSERT the stub instead of updating the existing message.
        _new_row.SetModified ();

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }
      return false;
    }

    public Boolean Save (SqlTransaction SqlTrx)
    {
      try
      {
        StringBuilder _sb;
        SqlCommand _command;
        StringBuilder _sb_update;
        Int32 _count_update;
        Int32 _count_insert;
        Int32 _save_result;
        DataRow[] _datarow_type1; 
        DataRow[] _changed_data;

        _changed_data = Select ("", "", System.Data.DataViewRowState.Added);
        // Type-1 added rows are captured before Update, because a successful Update accepts
        // changes and the rows would no longer show as Added.
        _datarow_type1 = Select ("WXM_TYPE = 1", "", System.Data.DataViewRowState.Added);

        _count_insert = _changed_data.Length;
        // Example: 3 added rows and 2 modified rows give an expected count of 5, which is checked
        // against the rows the adapter reports as affected.
        _count_update = Select ("", "", System.Data.DataViewRowState.ModifiedCurrent).Length;

        _sb = new StringBuilder ();
        _sb.AppendLine ("INSERT INTO   WXP_001_MESSAGES                     ");
        _sb.AppendLine ("            ( WXM_DATETIME                     ");
        _sb.AppendLine ("            , WXM_TYPE                         ");
        _sb.AppendLine ("            , WXM_TERMINAL_ID                  ");
        _sb.AppendLine ("            , WXM_DATA                         ");
        _sb.AppendLine ("            , WXM_STATUS                       ");
        _sb.AppendLine ("            , WXM_STATUS_CHANGED             ) ");
        _sb.AppendLine (" VALUES     ( ISNULL(@pDatetime, GETDATE())   ");
        _sb.AppendLine ("            , @pType                          ");
        _sb.AppendLine ("            , @pTerminalId                    ");
        _sb.AppendLine ("            , @pData                          ");
        _sb.AppendLine ("            , @pStatus                        ");
        _sb.AppendLine ("            , GETDATE ()                    ) ");

        SqlCommand _insert_command = new SqlCommand (_sb.ToString (), SqlTrx.Connection, SqlTrx);
        _insert_command.Parameters.Add ("@pDatetime", SqlDbType.DateTime).SourceColumn = "WXM_DATETIME";
        _insert_command.Parameters.Add ("@pType", SqlDbType.Int).SourceColumn = "WXM_TYPE";
        _insert_command.Parameters.Add ("@pTerminalId", SqlDbType.Int).SourceColumn = "WXM_TERMINAL_ID";
        // The parameter size is unbounded so frames are sent whole.
        _insert_command.Parameters.Add ("@pData", SqlDbType.VarBinary, -1).SourceColumn = "WXM_DATA";
        _insert_command.Parameters.Add ("@pStatus", SqlDbType.Int).SourceColumn = "WXM_STATUS";

        _sb_update = new StringBuilder ();
        _sb_update.AppendLine (" UPDATE   WXP_001_MESSAGES ");
        _sb_update.AppendLine ("    SET   WXM_STATUS         = @pNewstatus ");
        // WXM_STATUS_CHANGED keeps its old time when the status does not actually change, and gets
        // GETDATE() otherwise.
        _sb_update.AppendLine ("        , WXM_STATUS_CHANGED = CASE WHEN WXM_STATUS = @pNewStatus THEN WXM_STATUS_CHANGED ELSE GETDATE() END ");
        _sb_update.AppendLine ("  WHERE   WXM_ID = @pUniqueId ");
        _command = new SqlCommand (_sb_update.ToString (), SqlTrx.Connection, SqlTrx);
        _command.Parameters.Add ("@pUniqueId", SqlDbType.BigInt).SourceColumn = "WXM_ID";
        _command.Parameters.Add ("@pNewstatus", SqlDbType.Int).SourceColumn = "WXM_STATUS";

        using (SqlDataAdapter _sql_adapt = new SqlDataAdapter())
        {
          _sql_adapt.UpdateCommand = _command;
          _sql_adapt.InsertCommand = _insert_command;

          // Runs the INSERT for each Added row and the UPDATE for each Modified row, accepting
          // each row as it succeeds.
          _save_result = _sql_adapt.Update (this);

          // On a count mismatch the method returns false, but the writes already made stay inside
          // the caller's transaction for the caller to resolve.
          if (_save_result == _count_insert + _count_update)
          { 
            try
            {
              if (_datarow_type1.Length > 0)
              {
                foreach (DataRow _dr in _datarow_type1)
                {
                  // The type-1 rows are Unchanged after the first Update. Marking them Modified
                  // routes only them through the TERMINALS update, keyed by their terminal id.
                  _dr.SetModified ();
                }

                StringBuilder _sb_update2;
                _sb_update2 = new StringBuilder ();
                _sb_update2.AppendLine (" UPDATE   TERMINALS ");
                _sb_update2.AppendLine ("    SET   TE_WXP_REPORTED = 1 ");
                _sb_update2.AppendLine ("  WHERE   TE_TERMINAL_ID  = @pTerminalId");
                _command = new SqlCommand (_sb_update2.ToString (), SqlTrx.Connection, SqlTrx);
                _command.Parameters.Add ("@pTerminalId", SqlDbType.Int).SourceColumn = "WXM_TERMINAL_ID";

                _sql_adapt.UpdateCommand = _command;
                // No Added rows remain at this point, so no insert command is needed.
                _sql_adapt.InsertCommand = null;

                _sql_adapt.Update (this);
              }
            }
            catch (Exception _ex)
            {
              // A failure while marking terminals is only logged, and Save still reports success
              // because the messages were saved.
              Log.Exception(_ex);
            }
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
      }

      return false;
    } // Save
  }
}
