/*
 * Represents one imported barred-list record and decides whether a player account matches it. The
 * record comes from the database by id, from a DataRow, or from a DataRow plus a separate types
 * table. In every case the values are read by fixed column ordinals through helpers that turn
 * nulls and errors into 0, an empty string or DateTime.MinValue. Matching first requires the
 * exclusion period to still run, then compares the document type and number against the account's
 * holder documents.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class BarredListItem
  {
    /// <summary>
    /// Column ordinals within a row. They follow the order of the SELECT list in
    /// LoadBarredListItem(Int64), so rows passed to the DataRow constructors must use the same
    /// column order.
    /// </summary>
    const int BLKF_ID = 0;
    const int BLKF_NAME = 1;
    const int BLKF_MIDDLE_NAME = 2;
    const int BLKF_LAST_NAME_1 = 3;
    const int BLKF_LAST_NAME_2 = 4;
    const int BLKF_DOCUMENT_TYPE = 5;
    const int BLKF_DOCUMENT = 6;
    const int BLKF_EXCLUSION_DATE = 7;
    const int BLKF_REASON_TYPE = 8;
    const int BLKF_REASON_DESCRIPTION = 9;
    const int BLKF_EXCLUSION_DURATION = 10;
    const int BLKF_ORIGIN = 11;
    const int BLKF_REFERENCE = 12;
    const int BLKF_ID_TYPE = 13;
    const int BLKF_METAPHONE_KEY_NAME = 14;
    const int BLKF_METAPHONE_KEY_MIDDLE_NAME = 15;
    const int BLKF_METAPHONE_KEY_LAST_NAME_1 = 16;
    const int BLKF_METAPHONE_KEY_LAST_NAME_2 = 17;
    const int BLKF_METAPHONE_KEY_LIST_TYPE_NAME = 18;
    const int BLKF_METAPHONE_KEY_LIST_MESSAGE = 19;
    const int BLKF_BIRTH_DATE = 20;

    /// <summary>
    /// Ordinals within a row of the separate types table, which has its own layout and does not
    /// follow the item's ordinals.
    /// </summary>
    const int BLKF_METAPHONE_KEY_LIST_TYPE_NAME_TABLETYPE = 1;
    const int BLKF_METAPHONE_KEY_LIST_MESSAGE_TABLETYPE = 2;

    public Int64 Id { get; set; }
    public String Name { get; set; }
    public String MiddleName { get; set; }
    public String LastName1 { get; set; }
    public String LastName2 { get; set; }
    public Int32 DocumentType { get; set; }
    public String Document { get; set; }
    public DateTime ExclusionDate { get; set; }
    public Int32 ReasonType { get; set; }
    public String ReasonDescription { get; set; }
    public Int32 ExclusionDuration { get; set; }
    public Int32 Origin { get; set; }
    public String Reference { get; set; }
    public Int32 id_Type { get; set; }
    public String MetaphoneKeyName { get; set; }
    public String MetaphoneKeyMiddleName { get; set; }
    public String MetaphoneKeyLastName1 { get; set; }
    public String MetaphoneKeyLastName2 { get; set; }
    public String ListTypeName { get; set; }
    public String ListMessage { get; set; }
    public DateTime BirthDate { get; set; }

    /// <summary>
    /// Leaves every property at its default: ExclusionDate is MinValue and ExclusionDuration is 0,
    /// so IsActive is false until these are set.
    /// </summary>
    public BarredListItem()
    {

    }

    /// <summary>
    /// When no row has this id, the properties keep their defaults and the item is inactive.
    /// </summary>
    public BarredListItem(Int64 BarredListId)
    {
      LoadBarredListItem(BarredListId);
    }

    public BarredListItem(DataRow RowData)
    {
      LoadBarredListItem(RowData);
    }

    public BarredListItem(DataRow RowData, DataTable Types)
    {
      LoadBarredListItem(RowData, Types);
    }

    private void LoadBarredListItem(Int64 BarredListId)
    {
      // Selects the single record with the id, inner-joined to its type row so the type name and
      // message sit at ordinals 18 and 19. A record without a matching type row is therefore not
      // returned, and nothing is loaded.
      DataTable _dt_data = new DataTable();

      using (DB_TRX _db_trx = new DB_TRX())
      {

        StringBuilder _sb = new StringBuilder();


        _sb.Append("     SELECT  BLKF_ID,                               ");
        _sb.Append("             BLKF_NAME,                             ");
        _sb.Append("             BLKF_MIDDLE_NAME,                      ");
        _sb.Append("             BLKF_LASTNAME_1,                       ");
        _sb.Append("             BLKF_LASTNAME_2,                       ");
        _sb.Append("             BLKF_DOCUMENT_TYPE,                    ");
        _sb.Append("             dbo.DecryptDocumentNumber(NULL, BLKF_DOCUMENT_TYPE, BLKF_DOCUMENT), ");
        _sb.Append("             BKLF_EXCLUSION_DATE,                   ");
        _sb.Append("             BKLF_REASON_TYPE,                      ");
        _sb.Append("             BKLF_REASON_DESCRIPTION,               ");
        // When the stored duration is null, it is computed as the number of day boundaries between
        // the exclusion date and the end date. For example, an end date 30 days after the start
        // gives 30.
        _sb.Append("             ISNULL(BKLF_EXCLUSION_DURATION, DATEDIFF(DAY, BKLF_EXCLUSION_DATE, BLKF_EXCLUSION_DATE_END)) BKLF_EXCLUSION_DURATION,");
        _sb.Append("             BKLF_ORIGIN,                           ");
        _sb.Append("             BLKF_REFERENCE,                        ");
        _sb.Append("             BLKF_ID_TYPE,                          ");
        _sb.Append("             BLKF_METAPHONE_KEY_NAME,               ");
        _sb.Append("             BLKF_METAPHONE_KEY_MIDDLE_NAME,        ");
        _sb.Append("             BLKF_METAPHONE_KEY_LASTNAME_1,         ");
        _sb.Append("             BLKF_METAPHONE_KEY_LASTNAME_2,         ");
        _sb.Append("             BKLT_NAME,                             ");
        _sb.Append("             BKLT_MESSAGE,                          ");
        _sb.Append("             BLKF_BIRTH_DATE                        ");
        _sb.Append("       FROM  BLACKLIST_FILE_IMPORTED                ");
        _sb.Append(" INNER JOIN  BLACKLIST_FILE_IMPORTED_TYPE           ");
        _sb.Append("         ON  BKLT_ID_TYPE = BLKF_ID_TYPE            ");
        _sb.Append("  WHERE BLKF_ID = {0}                               ");

        using (SqlDataAdapter _da = new SqlDataAdapter(String.Format(_sb.ToString(), BarredListId.ToString()),
                                                       _db_trx.SqlTransaction.Connection))
        {
          // The command must be enlisted in the open transaction, because SqlClient refuses to run
          // a command on a connection that has a pending local transaction unless the command is
          // given that transaction.
          _da.SelectCommand.Transaction = _db_trx.SqlTransaction;
          _da.Fill(_dt_data);
        }

        if (_dt_data.Rows.Count > 0)
        {
          // Only the first returned row is loaded.
          this.LoadBarredListItem(_dt_data.Rows[0]);
        }
      }

      return;
    }

    /// <summary>
    /// The type name and message are read at ordinals 1 and 2 from the row that the Select call
    /// finds in the types table.
    /// </summary>
    private void LoadBarredListItem(DataRow RowData, DataTable Types)
    {
      LoadBarredListItem(RowData, false);
      // id_Type is loaded by the call above, so this filter uses this row's own type. When no type
      // row matches, ListTypeName and ListMessage stay null rather than empty.
      DataRow[] _type_rows = Types.Select("BKLT_ID_TYPE = " + this.id_Type.ToString());
      if (_type_rows.Length > 0)
      {
        ListTypeName = GetString(_type_rows[0], BLKF_METAPHONE_KEY_LIST_TYPE_NAME_TABLETYPE);
        ListMessage = GetString(_type_rows[0], BLKF_METAPHONE_KEY_LIST_MESSAGE_TABLETYPE);
      }
    }

    private void LoadBarredListItem(DataRow RowData, Boolean IncludeTypes = true)
    {
      try
      {
        Id = GetInt(RowData, BLKF_ID);
        Name = GetString(RowData, BLKF_NAME);
        MiddleName = GetString(RowData, BLKF_MIDDLE_NAME);
        LastName1 = GetString(RowData, BLKF_LAST_NAME_1);
        LastName2 = GetString(RowData, BLKF_LAST_NAME_2);
        DocumentType = GetInt(RowData, BLKF_DOCUMENT_TYPE);
        Document = GetString(RowData, BLKF_DOCUMENT);
        ExclusionDate = GetDateTime(RowData, BLKF_EXCLUSION_DATE);
        ReasonType = GetInt(RowData, BLKF_REASON_TYPE);
        ReasonDescription = GetString(RowData, BLKF_REASON_DESCRIPTION);
        ExclusionDuration = GetInt(RowData, BLKF_EXCLUSION_DURATION);
        Origin = GetInt(RowData, BLKF_ORIGIN);
        Reference = GetString(RowData, BLKF_REFERENCE);
        id_Type = GetInt(RowData, BLKF_ID_TYPE);
        MetaphoneKeyName = GetString(RowData, BLKF_METAPHONE_KEY_NAME);
        MetaphoneKeyMiddleName = GetString(RowData, BLKF_METAPHONE_KEY_MIDDLE_NAME);
        MetaphoneKeyLastName1 = GetString(RowData, BLKF_METAPHONE_KEY_LAST_NAME_1);
        MetaphoneKeyLastName2 = GetString(RowData, BLKF_METAPHONE_KEY_LAST_NAME_2);
        // When IncludeTypes is false, the name and message are left for the caller to fill from a
        // separate table.
        if (IncludeTypes)
        {
          ListTypeName = GetString(RowData, BLKF_METAPHONE_KEY_LIST_TYPE_NAME);
          ListMessage = GetString(RowData, BLKF_METAPHONE_KEY_LIST_MESSAGE);
        }
        BirthDate = GetDateTime(RowData, BLKF_BIRTH_DATE);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

    }

    /// <summary>
    /// Returns true when the item is active and its document type and number match one of the
    /// account's three holder ids or any pair from GetAllHolderDocuments. Numbers are compared
    /// ignoring case and surrounding spaces. Any exception is logged and gives false.
    /// </summary>
    public Boolean CompareElement(CardData.PlayerTrackingData AccountData)
    {
      try
      {
        if ((IsActive()) &&
              (CompareDocuments((Int32)AccountData.HolderIdType, AccountData.HolderId) ||
               CompareDocuments((Int32)AccountData.HolderId1Type, AccountData.HolderId1) ||
               CompareDocuments((Int32)AccountData.HolderId2Type, AccountData.HolderId2) ||
               CompareAllDocuments(AccountData)))
        {

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    private Boolean CompareAllDocuments(CardData.PlayerTrackingData AccountData)
    {
      // Each pair's key is compared with DocumentType and its value with Document.
      foreach (var _doc in AccountData.GetAllHolderDocuments())
      {
        if (_doc.Key == this.DocumentType && _doc.Value.ToLower().Trim() == this.Document.ToLower().Trim())
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// A null Document never matches.
    /// </summary>
    private Boolean CompareDocuments(Int32 DocType, String Document)
    {
      if (DocType == this.DocumentType && Document != null && Document.ToLower().Trim() == this.Document.ToLower().Trim())
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Unlike the account overload, this compares the number exactly, so case and spaces matter. It
    /// rejects null or empty numbers, and the Int64 DocType is compared with the Int32 DocumentType
    /// by widening.
    /// </summary>
    public Boolean CompareElement(Int64 DocType, String Document)
    {
      try
      {

        if (IsActive())
        {
          if (!String.IsNullOrEmpty(Document) && DocType == this.DocumentType && Document == this.Document)
          {
            return true;
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return false;
    }

    /// <summary>
    /// Returns true only for an active item whose documents match the account, as decided by
    /// CompareElement.
    /// </summary>
    public Boolean IsBarred(CardData.PlayerTrackingData AccountData)
    {
      if (IsActive())
      {
        if (CompareElement(AccountData))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// The item is active while ExclusionDate plus ExclusionDuration days is later than the local
    /// current time. For example, an exclusion at midnight with a duration of 10 days stops being
    /// active at midnight ten days later. A duration of 0 ends the exclusion at the exclusion
    /// moment itself.
    /// </summary>
    private Boolean IsActive()
    {

      if (this.ExclusionDate.AddDays(this.ExclusionDuration) > DateTime.Now)
      {
        return true;
      }

      return false;
    }

    private Int32 GetInt(DataRow RowData, Int32 Field)
    {
      try
      {
        // If the row's id column is null, every field reads as 0, and the same holds for the
        // string and date helpers.
        if (!RowData.IsNull(BLKF_ID) && RowData.ItemArray[Field] != DBNull.Value)
        {
          Int32 _value;
          // The value is parsed through its string form. A text column holding "42" yields 42,
          // while non-numeric text or a number outside the Int32 range yields 0.
          if (Int32.TryParse(RowData.ItemArray[Field].ToString(), out _value))
          {
            return _value;
          }

          return 0;
        }

        return 0;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return 0;
      }
    }

    private String GetString(DataRow RowData, Int32 Field)
    {
      try
      {
        if (!RowData.IsNull(BLKF_ID) && !(DBNull.Value.Equals(RowData.ItemArray[Field])))
        {
          // A direct cast, so a non-string column throws. The exception is caught below and gives
          // an empty string.
          return (String)RowData.ItemArray[Field];
        }
        // Null columns give String.Empty, never null, so the later ToLower and Trim calls on
        // loaded fields have a value to work on.
        return String.Empty;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return string.Empty;
      }
    }

    private DateTime GetDateTime(DataRow RowData, Int32 Field)
    {
      try
      {
        if (!RowData.IsNull(BLKF_ID) && !(DBNull.Value.Equals(RowData.ItemArray[Field])))
        {
          return (DateTime)RowData.ItemArray[Field];
        }
        // A null date becomes MinValue.
        return DateTime.MinValue;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        return DateTime.MinValue;
      }
    }
  }
}
