// Auditor: one audit entry of a GUI (a name and its detail fields, each a text id with up to five
// parameters) written to GUI_AUDIT as one row with its audit code and date (the only GUI_AUDIT columns
// the first commit's SQL names besides the id).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class Auditor
  {
    // One line of the audit: a text id and its parameters
    private class AuditItem
    {
      public Int32 NlsId;
      public String[] Params;
    } // AuditItem

    private Int32 m_audit_code;
    private AuditItem m_name;
    private List<AuditItem> m_fields;

    public Auditor(Int32 AuditCode)
    {
      m_audit_code = AuditCode;
      m_name = null;
      m_fields = new List<AuditItem>();
    } // Auditor

    //------------------------------------------------------------------------------
    // PURPOSE : Sets the name (title) of the audit entry; a later call replaces it.
    //
    public void SetName(Int32 NlsId, String Param1, String Param2, String Param3, String Param4, String Param5)
    {
      m_name = NewItem(NlsId, Param1, Param2, Param3, Param4, Param5);
    } // SetName

    //------------------------------------------------------------------------------
    // PURPOSE : Adds one detail field to the audit entry, in call order.
    //
    public void SetField(Int32 NlsId, String Param1, String Param2, String Param3, String Param4, String Param5)
    {
      m_fields.Add(NewItem(NlsId, Param1, Param2, Param3, Param4, Param5));
    } // SetField

    //------------------------------------------------------------------------------
    // PURPOSE : Writes the audit entry in its own transaction.
    //
    // RETURNS : False when no name was set or the rows can't be written.
    //
    public Boolean Notify(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName)
    {
      return Notify(GuiId, UserId, UserName, ComputerName, null, null);
    } // Notify

    //------------------------------------------------------------------------------
    // PURPOSE : Writes the audit entry.
    //
    //  PARAMS :
    //      - Trx: the transaction to write in; null writes and commits in a transaction of its own.
    //      - AuditDateTime: the date of the entry; null takes the database time now.
    //
    // RETURNS : False when no name was set or the rows can't be written.
    //
    public Boolean Notify(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName,
                          SqlTransaction Trx, Nullable<DateTime> AuditDateTime)
    {
      if (m_name == null)
      {
        return false;
      }

      if (Trx != null)
      {
        return DB_Insert(GuiId, UserId, UserName, ComputerName, AuditDateTime, Trx);
      }

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          if (!DB_Insert(GuiId, UserId, UserName, ComputerName, AuditDateTime, _db_trx.SqlTransaction))
          {
            return false;
          }

          return _db_trx.Commit();
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // Notify

    //------------------------------------------------------------------------------
    // PURPOSE : Audits one entry made only of a name.
    //
    public static Boolean Audit(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName,
                                Int32 AuditCode, Int32 NlsId,
                                String Param1, String Param2, String Param3, String Param4, String Param5)
    {
      Auditor _auditor;

      _auditor = new Auditor(AuditCode);
      _auditor.SetName(NlsId, Param1, Param2, Param3, Param4, Param5);

      return _auditor.Notify(GuiId, UserId, UserName, ComputerName);
    } // Audit

    private static AuditItem NewItem(Int32 NlsId, String Param1, String Param2, String Param3, String Param4, String Param5)
    {
      AuditItem _item;

      _item = new AuditItem();
      _item.NlsId = NlsId;
      _item.Params = new String[] { Param1, Param2, Param3, Param4, Param5 };

      return _item;
    } // NewItem

    // GUI_AUDIT: the first commit's SQL names only GA_AUDIT_ID, GA_AUDIT_CODE and GA_DATETIME (OperationsScheduleService
    // reads whether a login or a GUI operation was audited in a time window), so one row with the audit code and
    // the date is written. The GUI, the user, the computer and the name and field texts have no column there and
    // are not stored.
    private Boolean DB_Insert(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName,
                              Nullable<DateTime> AuditDateTime, SqlTransaction Trx)
    {
      StringBuilder _sb;
      DateTime _date_time;

      _date_time = AuditDateTime.HasValue ? AuditDateTime.Value : WGDB.Now;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" INSERT INTO   GUI_AUDIT            ");
        _sb.AppendLine("             ( GA_AUDIT_CODE        ");
        _sb.AppendLine("             , GA_DATETIME )        ");
        _sb.AppendLine("      VALUES ( @pAuditCode          ");
        _sb.AppendLine("             , @pDateTime )         ");

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pAuditCode", SqlDbType.Int).Value = m_audit_code;
          _sql_cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = _date_time;

          if (_sql_cmd.ExecuteNonQuery() != 1)
          {
            Log.Error(String.Format("Auditor.DB_Insert: audit code {0}, GUI {1}, user {2}: row not written.", m_audit_code, GuiId, UserId));

            return false;
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // DB_Insert
  } // Auditor
}
