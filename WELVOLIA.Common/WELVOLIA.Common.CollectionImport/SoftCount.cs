// One machine's soft count read from the collection files: its tickets (ValidatedTickets keeps the
// totals), its bills by denomination and the money collection it is matched to. ImportedSoftCounts
// stores a list of them as XML (/ArrayOfSoftCount/SoftCount, m_soft_count_machine_id,
// m_target_collection_id, ...); SoftCountDetails gives them as the detail rows SofCountData reads.
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml.Serialization;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.CollectionImport
{
  /// <summary>
  /// Every field is public and the class has a parameterless constructor, which is what
  /// XmlSerializer needs to read and write it; each field name is also its XML element name, so
  /// renaming one, m_soft_sount_machine_id_type included, stops stored lists from reading back into
  /// it.
  /// </summary>
  [Serializable]
  public class SoftCount
  {
    public String m_soft_count_machine_id;
    public Bralavia.Constants.Legacy.FileCollection.ImportId m_soft_sount_machine_id_type;

    public Int64 m_target_collection_id;
    public Int64 m_target_terminal_id;
    public Int64 m_target_stacker_id;
    public String m_target_floor_id;

    /// <summary>
    /// Tickets should go in through AddTicket, which keeps this list and TicketList in step; the
    /// detail rows are built from this list only.
    /// </summary>
    public List<ImportedTicketNumber> m_tickets_list;
    public List<DenominationCount> m_bills_list;

    /// <summary>
    /// Only AddTicket fills this, so a ticket added straight to m_tickets_list shows in
    /// SoftCountDetails but not here.
    /// </summary>
    public ValidatedTickets TicketList;

    /// <summary>
    /// These totals are kept only by AddBillDenomination; a denomination added straight to
    /// m_bills_list leaves them behind the list.
    /// </summary>
    public Decimal TotalBillsAmount;
    public Int64 TotalBillsCount;

    /// <summary>
    /// Lists and TicketList start empty rather than null, so the Add methods and SoftCountDetails
    /// can run on a new object; the m_target_* ids start at 0 and m_target_floor_id at null.
    /// </summary>
    public SoftCount()
    {
      m_soft_count_machine_id = String.Empty;
      m_tickets_list = new List<ImportedTicketNumber>();
      m_bills_list = new List<DenominationCount>();
      TicketList = new ValidatedTickets();
      TotalBillsAmount = 0;
      TotalBillsCount = 0;
    } // SoftCount

    /// <summary>
    /// Each ticket goes to both the detail list and the validated totals, in that order.
    /// </summary>
    public void AddTicket(ImportedTicketNumber Ticket)
    {
      m_tickets_list.Add(Ticket);
      TicketList.AddTicket(Ticket);
    } // AddTicket

    // One denomination column of the currency file: Count bills of Denomination.
    public void AddBillDenomination(DenominationCount Denomination)
    {
      m_bills_list.Add(Denomination);
      TotalBillsCount += Denomination.Count;
      // For example, 15 bills of 20 add 15 to TotalBillsCount and 300 to TotalBillsAmount.
      TotalBillsAmount += Denomination.Denomination * Denomination.Count;
    } // AddBillDenomination

    // The empty detail table: one row per ticket (TYPE = TICKET) or bill denomination (TYPE = BILL).
    public DataTable CreateSoftCountDetailsDatatable()
    {
      DataTable _table;

      // This only declares the columns; a row leaves DBNull in every column it doesn't set, such
      // as ticket status, validation type, expected quantity and amount, and cage movement id.
      _table = new DataTable("SOFT_COUNT_DETAILS");
      _table.Columns.Add(SofCountData.SQL_COLUMN_COLLECTION_ID, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_STACKER_ID, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TYPE, typeof(Int32));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TICKET_ID, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TICKET_NUMBER, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TICKET_AMOUNT, typeof(Decimal));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TICKET_COLLECTED, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TICKET_STATUS, typeof(Int32));
      _table.Columns.Add(SofCountData.SQL_COLUMN_TICKET_VALIDATION_TYPE, typeof(Int32));
      _table.Columns.Add(SofCountData.SQL_COLUMN_DENOMINATION, typeof(Decimal));
      _table.Columns.Add(SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC, typeof(Decimal));
      _table.Columns.Add(SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL, typeof(Decimal));
      _table.Columns.Add(SofCountData.SQL_COLUMN_COLLECTED_MODIFIED, typeof(Boolean));
      _table.Columns.Add(SofCountData.SQL_COLUMN_EXPECTED_BILLS_QUANTITY, typeof(Int64));
      _table.Columns.Add(SofCountData.SQL_COLUMN_EXPECTED_BILLS_TOTAL_AMOUNT, typeof(Decimal));
      _table.Columns.Add(SofCountData.SQL_COLUMN_CAGE_MOVEMENT_ID, typeof(Int64));

      return _table;
    } // CreateSoftCountDetailsDatatable

    // The tickets and bills of this soft count as detail rows, tickets first.
    [XmlIgnore]
    public DataTable SoftCountDetails
    {
      // Each read builds a new table from the two lists, so edits to the returned rows are not
      // kept here; XmlIgnore keeps this built table out of the XML.
      get
      {
        DataTable _table;
        DataRow _row;

        _table = CreateSoftCountDetailsDatatable();
        foreach (ImportedTicketNumber _ticket in m_tickets_list)
        {
          _row = _table.NewRow();
          _row[SofCountData.SQL_COLUMN_COLLECTION_ID] = m_target_collection_id;
          _row[SofCountData.SQL_COLUMN_STACKER_ID] = m_target_stacker_id;
          // Ticket rows leave the denomination and bill columns DBNull.
          _row[SofCountData.SQL_COLUMN_TYPE] = (Int32)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.TICKET;
          _row[SofCountData.SQL_COLUMN_TICKET_ID] = _ticket.TicketId;
          _row[SofCountData.SQL_COLUMN_TICKET_NUMBER] = _ticket.Number;
          _row[SofCountData.SQL_COLUMN_TICKET_AMOUNT] = _ticket.Amount;
          _row[SofCountData.SQL_COLUMN_TICKET_COLLECTED] = _ticket.Ticket_Collected;
          // Rows start as not modified.
          _row[SofCountData.SQL_COLUMN_COLLECTED_MODIFIED] = false;
          _table.Rows.Add(_row);
        }
        foreach (DenominationCount _bill in m_bills_list)
        {
          _row = _table.NewRow();
          _row[SofCountData.SQL_COLUMN_COLLECTION_ID] = m_target_collection_id;
          _row[SofCountData.SQL_COLUMN_STACKER_ID] = m_target_stacker_id;
          _row[SofCountData.SQL_COLUMN_TYPE] = (Int32)SoftCountDefinitions.TYPE_ROW_TICKET_BILL.BILL;
          _row[SofCountData.SQL_COLUMN_DENOMINATION] = _bill.Denomination;
          // The same value goes to both denomination columns.
          _row[SofCountData.SQL_COLUMN_DENOMINATION_NUMERIC] = _bill.Denomination;
          _row[SofCountData.SQL_COLUMN_COLLECTED_BILLS_QUANTITY] = _bill.Count;
          // For example, 4 bills of 50 give a total of 200, the same amount AddBillDenomination
          // added to TotalBillsAmount for that entry.
          _row[SofCountData.SQL_COLUMN_COLLECTED_BILLS_TOTAL] = _bill.Denomination * _bill.Count;
          _row[SofCountData.SQL_COLUMN_COLLECTED_MODIFIED] = false;
          _table.Rows.Add(_row);
        }

        return _table;
      }
    }
  } // SoftCount
}
