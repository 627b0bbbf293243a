/*
 * Serializes a single DataRow to XML for logging or messages, and reads finished multisite
 * requests, keeping only the ELP01 query-points ones. Both methods catch every exception, log it
 * and report failure with a false return instead of throwing. GetResponsesQueryPoints runs on the
 * caller's SqlTransaction and its connection. It decodes each row's MR_INPUT_DATA with
 * Elp01InputData.LoadXml to decide which rows survive.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Clase principal del modulo ELP01
  /// </summary>
  public static class Elp01Requests
  {
    /// <summary>
    /// Convirte un row en xml utilizado para log o enviar datos en mensajes.
    /// </summary>
    /// <param name="Dr"></param>
    /// <param name="isError"></param>
    /// <param name="XmlString"></param>
    /// <returns></returns>
    public static Boolean ConvertRowToXml(DataRow Dr, Boolean isError, out String XmlString)
    {
      DataSet _ds_row;
      DataTable _dt_row;
      String _node_dataset;

      const String _ROWERROR = "RowError";
      const String _ROW = "Row";

      // The DataSet name becomes the XML root element, so an error row serializes under Error and
      // any other row under SPACE.
      if (isError)
        _node_dataset = "Error";
      else
        _node_dataset = "SPACE";

      _ds_row = new DataSet();
      _dt_row = new DataTable();
      XmlString = "";
      try
      {

        // Clone copies only the schema, so the new table starts empty, with the source table's
        // columns in the same order.
        _dt_row = Dr.Table.Clone();

        _ds_row.DataSetName = _node_dataset;
        _dt_row.TableName = _ROW;

        // The values are added before the extra RowError column exists, so the array positions
        // match the cloned columns exactly.
        _dt_row.Rows.Add(Dr.ItemArray);

        // With a row whose column Id is 5, isError true and RowError "text", the output is an
        // Error root holding a Row element with Id 5 and RowError text.
        _dt_row.Columns.Add(_ROWERROR, typeof(string));
        _dt_row.Rows[0][_ROWERROR] = Dr.RowError;

        _ds_row.Tables.Add(_dt_row);

        XmlString = _ds_row.GetXml();
      }
      catch (Exception _ex)
      {
        // On any failure, including a null Dr, XmlString stays empty and the caller gets false.
        Log.Exception(_ex);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Obtiene la Peticion Consultar Puntos de la solicitas de Respuesta
    /// </summary>
    /// <param name="RequestResponse"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public static Boolean GetResponsesQueryPoints(out DataTable RequestResponse, SqlTransaction SqlTrx)
    {
      Int32 _num_rows_readed;
      Int32 _initial_time;
      Elp01InputData _elp01_data;

      _initial_time = Environment.TickCount;

      // Read processed request messages
      RequestResponse = new DataTable();
      _num_rows_readed = 0;

      try
      {
        StringBuilder _sb;
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT    MR_UNIQUE_ID                                 ");
        _sb.AppendLine("         , MR_REQUEST_TYPE                              ");
        _sb.AppendLine("         , MR_INPUT_DATA                                ");
        _sb.AppendLine("         , MR_OUTPUT_DATA                               ");
        _sb.AppendLine("         , MR_STATUS                                    ");
        _sb.AppendLine("         , MR_STATUS_CHANGED                            ");
        _sb.AppendLine("   FROM    MULTISITE_REQUESTS                           ");
        // Requests still pending or in progress are skipped; every other status is read, whatever
        // its request type.
        _sb.AppendLine("  WHERE    MR_STATUS NOT IN (@pMrStatus1, @pMrStatus2)  ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
        {
          _cmd.Parameters.Add("@pMrStatus1", SqlDbType.Int).Value = WWP_MSRequestStatus.MS_REQUEST_STATUS_PENDING;
          _cmd.Parameters.Add("@pMrStatus2", SqlDbType.Int).Value = WWP_MSRequestStatus.MS_REQUEST_STATUS_INPROGRESS;

          using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
          {
            _num_rows_readed = _da.Fill(RequestResponse);
          }

        }

        if (RequestResponse.Rows.Count > 0)
        {
          // One parser instance is reused, and LoadXml overwrites RequestType on each row, which
          // is the only field checked here.
          _elp01_data = new Elp01InputData();
          // Keep only query points requests.
          foreach (DataRow _row in RequestResponse.Rows)
          {
            _elp01_data.LoadXml(_row["MR_INPUT_DATA"].ToString());
            if (_elp01_data.RequestType != ELP01_Requests.ELP01_REQUEST_QUERY_POINTS)
            {
              // Fill leaves rows Unchanged, so Delete only marks them and the foreach keeps
              // enumerating; AcceptChanges then removes the marked rows.
              _row.Delete();
            }
          }
          RequestResponse.AcceptChanges();
        }

        return true;
      }
      catch (Exception _ex)
      {
        // A malformed MR_INPUT_DATA makes LoadXml rethrow, which fails the whole read, not just
        // that row.
        Log.Exception(_ex);
      }
      finally
      {
        // Runs after both the successful return and a caught exception, logging with the row count
        // and the start tick.
        Log.Warning(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, 10000, _num_rows_readed, _initial_time);

      }

      // Reached only on failure; the partly filled table is emptied so callers get no partial
      // result.
      RequestResponse.Clear();

      return false;
    } // GetResponsesQueryPoints

  }
}
