// Auditor: one audit entry of a GUI (a name and its detail fields, each a text id with up to five
// parameters) written to GUI_AUDIT, one row per line, with its audit code, date, GUI, user and computer.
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

    // GUI_AUDIT: one row per line of the entry, the name first (GA_ITEM_ORDER 0) and then the fields in call
    // order, each with its text id and parameters; all rows of the entry share its GA_AUDIT_ID (the next one,
    // taken under lock in the transaction), audit code, date, GUI, user and computer. The library's other SQL
    // names GA_AUDIT_ID, GA_AUDIT_CODE and GA_DATETIME; the other columns are named as those.
    private Boolean DB_Insert(ENUM_GUI GuiId, Int32 UserId, String UserName, String ComputerName,
                              Nullable<DateTime> AuditDateTime, SqlTransaction Trx)
    {
      StringBuilder _sb;
      DateTime _date_time;
      List<AuditItem> _items;
      Int32 _idx;
      Int32 _param;

      _date_time = AuditDateTime.HasValue ? AuditDateTime.Value : WGDB.Now;

      _items = new List<AuditItem>();
      _items.Add(m_name);
      _items.AddRange(m_fields);

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" DECLARE @_audit_id AS BIGINT ; ");
        _sb.AppendLine(" SELECT   @_audit_id = ISNULL(MAX(GA_AUDIT_ID), 0) + 1 FROM GUI_AUDIT WITH (UPDLOCK, HOLDLOCK) ; ");

        for (_idx = 0; _idx < _items.Count; _idx++)
        {
          _sb.AppendLine(" INSERT INTO   GUI_AUDIT                                                   ");
          _sb.AppendLine("             ( GA_AUDIT_ID, GA_GUI_ID, GA_GUI_USER_ID, GA_GUI_USERNAME       ");
          _sb.AppendLine("             , GA_COMPUTER_NAME, GA_DATETIME, GA_AUDIT_CODE, GA_ITEM_ORDER   ");
          _sb.AppendLine("             , GA_NLS_ID, GA_NLS_PARAM01, GA_NLS_PARAM02, GA_NLS_PARAM03     ");
          _sb.AppendLine("             , GA_NLS_PARAM04, GA_NLS_PARAM05 )                              ");
          _sb.AppendLine(String.Format("      VALUES ( @_audit_id, @pGuiId, @pUserId, @pUserName, @pComputerName, @pDateTime, @pAuditCode, {0} ", _idx));
          _sb.AppendLine(String.Format("             , @pNlsId{0}, @pParam{0}_1, @pParam{0}_2, @pParam{0}_3, @pParam{0}_4, @pParam{0}_5 ) ; ", _idx));
        }

        using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _sql_cmd.Parameters.Add("@pGuiId", SqlDbType.Int).Value = (Int32)GuiId;
          _sql_cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
          _sql_cmd.Parameters.Add("@pUserName", SqlDbType.NVarChar).Value = (Object)UserName ?? DBNull.Value;
          _sql_cmd.Parameters.Add("@pComputerName", SqlDbType.NVarChar).Value = (Object)ComputerName ?? DBNull.Value;
          _sql_cmd.Parameters.Add("@pDateTime", SqlDbType.DateTime).Value = _date_time;
          _sql_cmd.Parameters.Add("@pAuditCode", SqlDbType.Int).Value = m_audit_code;

          for (_idx = 0; _idx < _items.Count; _idx++)
          {
            _sql_cmd.Parameters.Add("@pNlsId" + _idx, SqlDbType.Int).Value = _items[_idx].NlsId;

            for (_param = 0; _param < _items[_idx].Params.Length; _param++)
            {
              _sql_cmd.Parameters.Add("@pParam" + _idx + "_" + (_param + 1), SqlDbType.NVarChar).Value = (Object)_items[_idx].Params[_param] ?? DBNull.Value;
            }
          }

          if (_sql_cmd.ExecuteNonQuery() != _items.Count)
          {
            Log.Error(String.Format("Auditor.DB_Insert: audit code {0}, GUI {1}, user {2}: rows not written.", m_audit_code, GuiId, UserId));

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
