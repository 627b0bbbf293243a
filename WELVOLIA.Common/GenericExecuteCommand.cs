/*
 * Queues a generic execute command for one terminal by wrapping the request type and data in a
 * small XML message and inserting it as a WCP command row. Send opens its own DB_TRX, runs the
 * private insert helper inside it, and commits only when that insert reports success; otherwise it
 * logs a warning and leaves the transaction uncommitted. SendCommand casts a raw integer to
 * TYPE_GENERIC_REQUEST and passes it to Send. Exceptions are caught, logged and turned into a
 * false result.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using System.Text;
  using Bralavia.Logger;
  using Bralavia.Database;

  public class GenericExecuteCommand
  {
    private static Boolean InsertWCPGenericExecuteCommand(Int32 TerminalId, TYPE_GENERIC_REQUEST TypeRequest, String Data, SqlTransaction SqlTrx)
    {     
      try
      {
        // NONE is rejected before any XML is built, so no command row is written for it.
        if (TypeRequest == TYPE_GENERIC_REQUEST.NONE)
        {
          Log.Error("InsertWCPGenericExecuteCommand. unknown command in WCP.");
          return false;
        }

        String _xml_string;
        
        _xml_string = MakeXMLGenericExecuteCommand(TypeRequest, Data);

        // The insert runs on the caller's SqlTrx and nothing is committed here, so the row
        // persists only if the caller commits.
        if ( !WcpCommands.InsertWcpCommand( TerminalId
                                          , WCP_CommandCode.WCP_CommandGenericExecuteCommand
                                          , _xml_string
                                          , SqlTrx ) )
        {
          Log.Error("InsertWCPGenericExecuteCommand. Can´t insert GenericExecuteCommand command in WCP.");
          return false;
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Data is XML-escaped before insertion, and TypeRequest is written by its enum name. For
    /// example, Data "a&lt;b" is written as escaped text, keeping the message well-formed XML.
    /// </summary>
    public static String MakeXMLGenericExecuteCommand(TYPE_GENERIC_REQUEST TypeRequest, String Data)
    {
      StringBuilder _sb;
      _sb = new StringBuilder();

      _sb.Append("<GenericExecuteCommand>");
      _sb.Append(String.Format("<{0}>{1}</{0}>", "TypeRequest", TypeRequest));
      _sb.Append(String.Format("<{0}>{1}</{0}>", "Data", System.Security.SecurityElement.Escape(Data)));
      _sb.Append("</GenericExecuteCommand>");

      return _sb.ToString();
    }

    public static Boolean SendCommand(Int32 TerminalId, Int32 TypeRequest, String Data)
    {
      // The cast does not check the integer, so any value reaches Send; one with no named enum
      // member is written as its number by String.Format.
      return Send(TerminalId, (TYPE_GENERIC_REQUEST)TypeRequest, Data);
    }

    public static Boolean Send(Int32 TerminalId, TYPE_GENERIC_REQUEST TypeRequest, String Data)
    {
      Boolean _ok;

      _ok = false;

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _ok = InsertWCPGenericExecuteCommand(TerminalId, TypeRequest, Data, _db_trx.SqlTransaction);

          // If the insert fails, the using block disposes the transaction without committing, so
          // no partial row is kept.
          if (_ok)
          {
            _db_trx.Commit();
          }
          else
          {
            Log.Warning("BralaviaGenericRequestService.InsertWCPGenericRequest: Can't send request. TerminalId:" + TerminalId);
          }
        }

        return _ok;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        Log.Warning("BralaviaGenericRequestService.InsertWCPGenericRequest: Error to send WCP Command (Generic Request).");
        return _ok;
      }
    }
  }
}
