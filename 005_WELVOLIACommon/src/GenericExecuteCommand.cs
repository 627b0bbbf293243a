/*
 * Queues a generic execute command for one terminal by wrapping a request type and a data string
 * in a small XML document and storing it as a WCP command row. Send opens its own DB_TRX, passes
 * that transaction to the private insert, and commits only when the insert reports success.
 * MakeXMLGenericExecuteCommand is also public, for callers that need only the XML.
 */
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System;

namespace WELVOLIA.Common
{
  public class GenericExecuteCommand
  {
    #region "Public Function"

    /// <summary>
    /// Insert Generic Execute Command in Wcp Commands
    /// </summary>
    private static Boolean InsertWCPGenericExecuteCommand(Int32 TerminalId, TYPE_GENERIC_REQUEST TypeRequest, String Data, SqlTransaction SqlTrx)
    {
      try
      {
        // UNKNOWN is rejected before any XML is built or any row is written.
        if (TypeRequest == TYPE_GENERIC_REQUEST.UNKNOWN)
        {
          Log.Error("InsertWCPGenericExecuteCommand. unknown command in WCP.");
          return false;
        }

        // The XML becomes the payload of the command row stored under the GenericExecuteCommand
        // code; any exception along the way is logged and turned into false.
        String _request_xml = MakeXMLGenericExecuteCommand(TypeRequest, Data);

        // insert command
        if (! WcpCommands.InsertWcpCommand(TerminalId, WCP_CommandCode.GenericExecuteCommand, _request_xml, SqlTrx))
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
    /// Make XML for the command.
    /// </summary>
    public static String MakeXMLGenericExecuteCommand (TYPE_GENERIC_REQUEST TypeRequest, String Data)
    {
      StringBuilder _doc;
            
      _doc = new StringBuilder();

      _doc.Append ("<GenericExecuteCommand>");       
      // TypeRequest is formatted by the enum's ToString, so its member name goes into the element.
      // Data is appended as given, so it must already be valid element content. Example: UNKNOWN
      // with Data "1" yields
      // <GenericExecuteCommand><TypeRequest>UNKNOWN</TypeRequest><Data>1</Data></GenericExecuteCommand>.
      _doc.Append(string.Format("<{0}>{1}</{0}>", "TypeRequest", TypeRequest));
      _doc.Append(string.Format("<{0}>{1}</{0}>", "Data", Data));
      _doc.Append("</GenericExecuteCommand>");

      return _doc.ToString();
    }

    /// <summary>
    /// Send Generic Request command.
    /// </summary>
    public static Boolean Send(Int32 TerminalId, TYPE_GENERIC_REQUEST TypeRequest, String Data)
    {
      Boolean _res;
      StringBuilder _sb = new StringBuilder();

      _res = false;
      
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          _res = InsertWCPGenericExecuteCommand(TerminalId, TypeRequest, Data, _db_trx.SqlTransaction);

          // A failed insert is never committed; only a warning with the terminal id is logged and
          // false is returned.
          if (_res)
          {
            _db_trx.Commit();
          }
          else
          {
            Log.Warning("BralaviaGenericRequestService.InsertWCPGenericRequest: Can't send request. TerminalId:" + TerminalId.ToString());
          }
        }

        return _res;
      }
      catch (Exception _ex)
      {
        Log.Exception (_ex);
        Log.Warning("BralaviaGenericRequestService.InsertWCPGenericRequest: Error to send WCP Command (Generic Request).");

        return _res;
      }
    }
    #endregion

 } // GenericExecuteCommand
}
