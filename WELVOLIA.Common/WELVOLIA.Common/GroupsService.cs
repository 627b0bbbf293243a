using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  // GroupsService: the terminals a terminal list (the providers, zones, areas, banks, groups and terminals
  // an element such as a draw or a hot seat is offered on) stands for, and whether one of them is included.
  // The last list read is kept until RefreshTerminals asks for it again.
  public static class GroupsService
  {
    private static DataTableTerminalsGroups m_terminals;
    private static String m_terminals_key;

    public static Boolean RefreshTerminals { get; set; }

    //------------------------------------------------------------------------------
    // PURPOSE: The terminals of the list written in Xml.
    //
    public static Boolean GetTerminalListFromXml(String Xml, out DataTableTerminalsGroups Terminals, EXPLOIT_ELEMENT_TYPE ElementType)
    {
      TerminalList _list;

      _list = new TerminalList();
      _list.FromXml(Xml);

      return GetTerminals(_list, ElementType, out Terminals);
    } // GetTerminalListFromXml

    //------------------------------------------------------------------------------
    // PURPOSE: Loads the list written in Xml into List and returns its terminals.
    //
    public static Boolean GetCompleteTerminalListFromXml(String Xml, TerminalList List, EXPLOIT_ELEMENT_TYPE ElementType, out DataTableTerminalsGroups Terminals)
    {
      List.FromXml(Xml);

      return GetTerminals(List, ElementType, out Terminals);
    } // GetCompleteTerminalListFromXml

    //------------------------------------------------------------------------------
    // PURPOSE: True when a terminal of the list has FieldId in its FieldName column (ID, TERMINAL_ID,
    //          GT_TYPE_ID, ...). The terminals are read again when RefreshTerminals is set or the list changes.
    //
    public static Boolean IsTerminalIncluded(TerminalList List, EXPLOIT_ELEMENT_TYPE ElementType, String FieldName, String FieldId)
    {
      String _key;
      DataTableTerminalsGroups _terminals;

      _key = ((Int32)ElementType).ToString() + "|" + List.ToXml();

      if (RefreshTerminals || m_terminals == null || m_terminals_key != _key)
      {
        if (!GetTerminals(List, ElementType, out _terminals))
        {
          return false;
        }

        m_terminals = _terminals;
        m_terminals_key = _key;
      }

      return Contains(m_terminals, FieldName, FieldId);
    } // IsTerminalIncluded

    //------------------------------------------------------------------------------
    // PURPOSE: True when a row has the value in the column (compared as text); false when there is no such column.
    //
    public static Boolean Contains(DataTable Terminals, String FieldName, String FieldId)
    {
      if (Terminals == null || !Terminals.Columns.Contains(FieldName))
      {
        return false;
      }

      foreach (DataRow _row in Terminals.Rows)
      {
        if (_row[FieldName] != DBNull.Value && _row[FieldName].ToString() == FieldId)
        {
          return true;
        }
      }

      return false;
    } // Contains

    //------------------------------------------------------------------------------
    // PURPOSE: The WHERE condition a terminal list stands for on TERMINALS (TE), BANKS (BK) and AREAS (AR):
    //          all terminals, those listed (by provider, bank, area, zone, group or terminal), or those not listed.
    //
    public static String ListCondition(TerminalList List)
    {
      List<String> _parts;

      _parts = new List<String>();
      AddIn(_parts, "TE.TE_PROV_ID", List.GetElementsList(GROUP_ELEMENT_TYPE.PROV));
      AddIn(_parts, "TE.TE_BANK_ID", List.GetElementsList(GROUP_ELEMENT_TYPE.BANK));
      AddIn(_parts, "BK.BK_AREA_ID", List.GetElementsList(GROUP_ELEMENT_TYPE.AREA));
      AddIn(_parts, "AR.AR_SMOKING", List.GetElementsList(GROUP_ELEMENT_TYPE.ZONE));
      AddIn(_parts, "TE.TE_TERMINAL_ID", List.GetElementsList(GROUP_ELEMENT_TYPE.TERM));
      AddIn(_parts, "TG.TG_ELEMENT_ID", List.GetElementsList(GROUP_ELEMENT_TYPE.GROUP));

      switch (List.ListType)
      {
        case TerminalList.TerminalListType.Listed:
          return _parts.Count == 0 ? "1 = 0" : "(" + String.Join(" OR ", _parts.ToArray()) + ")";

        case TerminalList.TerminalListType.NotListed:
          return _parts.Count == 0 ? "1 = 1" : "NOT (" + String.Join(" OR ", _parts.ToArray()) + ")";

        default:
          return "1 = 1";
      }
    } // ListCondition

    private static void AddIn(List<String> Parts, String Column, DataTable Elements)
    {
      List<String> _ids;

      if (Elements == null || Elements.Rows.Count == 0)
      {
        return;
      }

      _ids = new List<String>();
      foreach (DataRow _row in Elements.Rows)
      {
        _ids.Add(Convert.ToInt64(_row[TerminalList.COLUMN_ID]).ToString());
      }

      Parts.Add(Column + " IN (" + String.Join(",", _ids.ToArray()) + ")");
    } // AddIn

    private static Boolean GetTerminals(TerminalList List, EXPLOIT_ELEMENT_TYPE ElementType, out DataTableTerminalsGroups Terminals)
    {
      StringBuilder _sb;
      DataTable _table;

      Terminals = new DataTableTerminalsGroups();

      _sb = new StringBuilder();
      if (List.ListType != TerminalList.TerminalListType.OnlyGTs)
      {
        _sb.AppendLine("  SELECT   DISTINCT ISNULL(TE.TE_MASTER_ID, TE.TE_TERMINAL_ID) AS MASTER_ID                ");
        _sb.AppendLine("         , TE.TE_TERMINAL_ID AS ID, TE.TE_TERMINAL_TYPE AS TYPE, TE.TE_NAME AS NAME       ");
        _sb.AppendLine("         , TE.TE_TERMINAL_ID AS TERMINAL_ID, CAST(NULL AS INT) AS GT_TYPE_ID              ");
        _sb.AppendLine("    FROM   TERMINALS AS TE                                                                ");
        _sb.AppendLine("   INNER   JOIN BANKS AS BK ON BK.BK_BANK_ID = TE.TE_BANK_ID                              ");
        _sb.AppendLine("   INNER   JOIN AREAS AS AR ON AR.AR_AREA_ID = BK.BK_AREA_ID                              ");
        _sb.AppendLine("    LEFT   JOIN TERMINAL_GROUPS AS TG ON TG.TG_TERMINAL_ID = TE.TE_TERMINAL_ID            ");
        _sb.AppendLine("                                     AND TG.TG_ELEMENT_TYPE = @pElementType              ");
        _sb.AppendLine("   WHERE   TE.TE_TYPE = 1                                                                 ");
        _sb.AppendLine("     AND   " + ListCondition(List));
      }
      if (List.ListType == TerminalList.TerminalListType.All || List.ListType == TerminalList.TerminalListType.OnlyGTs)
      {
        if (_sb.Length > 0)
        {
          _sb.AppendLine("   UNION ALL                                                                             ");
        }
        _sb.AppendLine("  SELECT   GT_GAMING_TABLE_ID AS MASTER_ID, GT_GAMING_TABLE_ID AS ID, 0 AS TYPE, GT_NAME AS NAME ");
        _sb.AppendLine("         , CAST(NULL AS INT) AS TERMINAL_ID, GT_TYPE_ID AS GT_TYPE_ID                     ");
        _sb.AppendLine("    FROM   GAMING_TABLES                                                                  ");
      }

      try
      {
        _table = new DataTable();

        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pElementType", SqlDbType.Int).Value = (Int32)ElementType;

            using (SqlDataAdapter _da = new SqlDataAdapter(_cmd))
            {
              _da.Fill(_table);
            }
          }
        }

        foreach (DataRow _row in _table.Rows)
        {
          DataRow _new;

          _new = Terminals.NewRow();
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_MASTER_ID] = Convert.ToInt64(_row["MASTER_ID"]);
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_ID] = Convert.ToInt64(_row["ID"]);
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_TYPE] = Convert.ToInt32(_row["TYPE"]);
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_NAME] = _row["NAME"];
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_PARENT_ID] = 0L;
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_TERMINAL_ID] = _row["TERMINAL_ID"];
          _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_GAMING_TABLE_TYPE_ID] = _row["GT_TYPE_ID"];

          if (Terminals.Rows.Find(new Object[] { _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_ID], _new[DataTableTerminalsGroups.ELEMENTS_COLUMN_TYPE], 0L }) == null)
          {
            Terminals.Rows.Add(_new);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    } // GetTerminals
  } // GroupsService
}
