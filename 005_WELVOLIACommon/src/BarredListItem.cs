/*
 * Holds one entry of the imported barred list, joined with its list type, and decides whether a
 * player's documents match it while it is still active. An entry is filled either from a DataRow
 * whose column order follows the BLKF_ constants, or by id, which runs the matching SELECT in its
 * own DB_TRX and maps the first row through the same DataRow loader. The Get helpers turn nulls
 * and bad values into 0, empty text or DateTime.MinValue, logging errors rather than throwing.
 * IsActive limits every comparison to the exclusion date plus its duration in days.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
public class BarredListItem
{
    #region Constants

    /// <summary>
    /// Column ordinals of the SELECT in LoadBarredListItem(Int64); a DataRow given to the
    /// constructor must use the same order, and a change to the query must move these with it.
    /// </summary>
    private const int BLKF_ID = 0;
    private const int BLKF_NAME = 1;
    private const int BLKF_MIDDLE_NAME = 2;
    private const int BLKF_LAST_NAME_1 = 3;
    private const int BLKF_LAST_NAME_2 = 4;
    private const int BLKF_DOCUMENT_TYPE = 5;
    private const int BLKF_DOCUMENT = 6;
    private const int BLKF_EXCLUSION_DATE = 7;
    private const int BLKF_REASON_TYPE = 8;
    private const int BLKF_REASON_DESCRIPTION = 9;
    private const int BLKF_EXCLUSION_DURATION = 10;
    private const int BLKF_ORIGIN = 11;
    private const int BLKF_REFERENCE = 12;
    private const int BLKF_ID_TYPE = 13;
    private const int BLKF_METAPHONE_KEY_NAME = 14;
    private const int BLKF_METAPHONE_KEY_MIDDLE_NAME = 15;
    private const int BLKF_METAPHONE_KEY_LAST_NAME_1 = 16;
    private const int BLKF_METAPHONE_KEY_LAST_NAME_2 = 17;
    private const int BLKF_METAPHONE_KEY_LIST_TYPE_NAME = 18;
    private const int BLKF_METAPHONE_KEY_LIST_MESSAGE = 19;
    private const int BLKF_BIRTH_DATE = 20;
    #endregion

    #region Attributes

    /// <summary>
    /// Id is filled through GetInt, so only values in the Int32 range survive even though the
    /// property is Int64.
    /// </summary>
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

    #endregion

    #region "Constructor"

    /// <summary>
    /// Leaves every property at its default: null strings, zero numbers and DateTime.MinValue,
    /// which makes IsActive false.
    /// </summary>
    public BarredListItem() { }

    /// <summary>
    /// If no row has this id nothing is mapped and the item keeps its defaults, so it is never
    /// active.
    /// </summary>
    public BarredListItem(Int64 BarredListId)
    {
      this.LoadBarredListItem(BarredListId);
    } 

    public BarredListItem(DataRow RowData)
    {
      this.LoadBarredListItem(RowData);
    } 
    #endregion

    #region Methods

    private void LoadBarredListItem(Int64 BarredListId)
    {
      DataTable _data_table;
      DB_TRX _trx;
      StringBuilder _sb;

      _data_table = new DataTable();

      // The transaction only scopes the read and is not committed.
      using (_trx = new DB_TRX())
      {
        _sb = new StringBuilder();

        _sb.Append("     SELECT  BLKF_ID,                               "); //0
        _sb.Append("             BLKF_NAME,                             "); //1
        _sb.Append("             BLKF_MIDDLE_NAME,                      "); //2
        _sb.Append("             BLKF_LASTNAME_1,                       "); //3
        _sb.Append("             BLKF_LASTNAME_2,                       "); //4
        _sb.Append("             BLKF_DOCUMENT_TYPE,                    "); //5
        // The document number is decrypted in the query, so Document holds the plain number that
        // CompareElement compares.
        _sb.Append("             dbo.DecryptDocumentNumber(NULL, BLKF_DOCUMENT_TYPE, BLKF_DOCUMENT), "); //6
        _sb.Append("             BKLF_EXCLUSION_DATE,                   "); //7
        _sb.Append("             BKLF_REASON_TYPE,                      "); //8
        _sb.Append("             BKLF_REASON_DESCRIPTION,               "); //9
        // When no duration is stored it becomes the number of days from the exclusion date to the
        // end date; an end 30 days after the start gives 30. If both are null the column is NULL
        // and GetInt turns it into 0.
        _sb.Append("             ISNULL(BKLF_EXCLUSION_DURATION, DATEDIFF(DAY, BKLF_EXCLUSION_DATE, BLKF_EXCLUSION_DATE_END)) BKLF_EXCLUSION_DURATION,");//10{IF DURATION IS NOT SET THEN USE ENDATE OR SET TO '0'} 
        _sb.Append("             BKLF_ORIGIN,                           "); //11
        _sb.Append("             BLKF_REFERENCE,                        "); //12
        _sb.Append("             BLKF_ID_TYPE,                          "); //13
        _sb.Append("             BLKF_METAPHONE_KEY_NAME,               "); //14
        _sb.Append("             BLKF_METAPHONE_KEY_MIDDLE_NAME,        "); //15
        _sb.Append("             BLKF_METAPHONE_KEY_LASTNAME_1,         "); //16
        _sb.Append("             BLKF_METAPHONE_KEY_LASTNAME_2,         "); //17
        _sb.Append("             BKLT_NAME,                             "); //18
        _sb.Append("             BKLT_MESSAGE,                          "); //19
        _sb.Append("             BLKF_BIRTH_DATE                        "); //20
        _sb.Append("       FROM  BLACKLIST_FILE_IMPORTED                ");
        _sb.Append(" INNER JOIN  BLACKLIST_FILE_IMPORTED_TYPE           ");
        _sb.Append("         ON  BKLT_ID_TYPE = BLKF_ID_TYPE            ");
        _sb.Append("  WHERE BLKF_ID = @pBarredListId                    ");

        using (SqlDataAdapter _sql_da = new SqlDataAdapter(_sb.ToString(), _trx.SqlTransaction.Connection))
        {
          _sql_da.SelectCommand.Transaction = _trx.SqlTransaction;
          _sql_da.SelectCommand.Parameters.Add("@pBarredListId", SqlDbType.BigInt).Value = BarredListId;
          _sql_da.Fill(_data_table);
        }

        // Only the first row is mapped.
        if (_data_table.Rows.Count > 0)
        {
          this.LoadBarredListItem(_data_table.Rows[0]);
        }
      }
    } // LoadBarredListItem

    // PURPOSE: Load the specified BarredListItem
    //          - INPUT:
    //              - Row with the item's data.
    // 
    private void LoadBarredListItem(DataRow RowData)
    {
      // Each Get helper catches its own errors, so a bad column yields a default value and the
      // remaining fields are still mapped.
      try
      {
        this.Id = this.GetInt(RowData, BLKF_ID);

        this.Name = this.GetString(RowData, BLKF_NAME);
        this.MiddleName = this.GetString(RowData, BLKF_MIDDLE_NAME);
        this.LastName1 = this.GetString(RowData, BLKF_LAST_NAME_1);
        this.LastName2 = this.GetString(RowData, BLKF_LAST_NAME_2);

        this.DocumentType = this.GetInt(RowData, BLKF_DOCUMENT_TYPE);
        this.Document = this.GetString(RowData, BLKF_DOCUMENT);

        this.ExclusionDate = this.GetDateTime(RowData, BLKF_EXCLUSION_DATE);
        this.ReasonType = this.GetInt(RowData, BLKF_REASON_TYPE);
        this.ReasonDescription = this.GetString(RowData, BLKF_REASON_DESCRIPTION);
        this.ExclusionDuration = this.GetInt(RowData, BLKF_EXCLUSION_DURATION);

        this.Origin = this.GetInt(RowData, BLKF_ORIGIN);
        this.Reference = this.GetString(RowData, BLKF_REFERENCE);

        this.id_Type = this.GetInt(RowData, BLKF_ID_TYPE);
        this.MetaphoneKeyName = this.GetString(RowData, BLKF_METAPHONE_KEY_NAME);
        this.MetaphoneKeyMiddleName = this.GetString(RowData, BLKF_METAPHONE_KEY_MIDDLE_NAME);
        this.MetaphoneKeyLastName1 = this.GetString(RowData, BLKF_METAPHONE_KEY_LAST_NAME_1);
        this.MetaphoneKeyLastName2 = this.GetString(RowData, BLKF_METAPHONE_KEY_LAST_NAME_2);

        // Columns 18 and 19 are BKLT_NAME and BKLT_MESSAGE from the joined list type table.
        this.ListTypeName = this.GetString(RowData, BLKF_METAPHONE_KEY_LIST_TYPE_NAME);
        this.ListMessage = this.GetString(RowData, BLKF_METAPHONE_KEY_LIST_MESSAGE);

        this.BirthDate = this.GetDateTime(RowData, BLKF_BIRTH_DATE);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    } // LoadBarredListItem 

    // PURPOSE: Compares DocumentType + Document with the parameters 
    //          - INPUT:
    //              - CardData.PlayerTrackingData: Player account to compare.
    //          - OUTPUT:
    //              - A Boolean value to identify if the record is blocked
    //              
    // RETURNS:
    //     - True: If the account is blocked
    //     - False: If the account is allowed.
    //   
    public Boolean CompareElement(CardData.PlayerTrackingData AccountData)
    {
      try
      {
        // Checks the three holder document slots first, then every document from
        // GetAllHolderDocuments; the || chain stops at the first match. Case and surrounding
        // spaces are ignored, so ' abc123' matches 'ABC123'. An exception, such as one from a null
        // document string, is logged and gives false.
        if (IsActive() 
          && (CompareDocuments ((int) AccountData.HolderIdType, AccountData.HolderId)
          || CompareDocuments((int) AccountData.HolderId1Type, AccountData.HolderId1)
          || CompareDocuments((int) AccountData.HolderId2Type, AccountData.HolderId2)
          || CompareAllDocuments(AccountData)))
        {
          return true;
        }

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;

    } // CompareElement

    /// <summary>
    /// A document matches only if its key equals DocumentType and its trimmed, lower-cased text
    /// equals Document treated the same way.
    /// </summary>
    private bool CompareAllDocuments(CardData.PlayerTrackingData AccountData)
    {
      foreach (KeyValuePair<int, string> document in AccountData.GetAllHolderDocuments())
      {
        if (document.Key == DocumentType && document.Value.ToLower().Trim() == Document.ToLower().Trim())
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The parameter Document hides the property, so this.Document is the barred entry's number and
    /// Document is the account's.
    /// </summary>
    private bool CompareDocuments(int DocType, string Document)
    {
      if (((int)DocType == DocumentType && Document.ToLower().Trim() == this.Document.ToLower().Trim()))
        {
          return true;
        }
      return false;
    }

    // PURPOSE: Compares DocumentType + Document with the parameters 
    //          - INPUT:
    //              - Long DocType: Document type to compare
    //              - String Document: Document to compare
    //          - OUTPUT:
    //              - A Boolean value to identify if the record is blocked
    //              
    // RETURNS:
    //     - True: If the account is blocked
    //     - False: If the account is allowed.
    //   
    public Boolean CompareElement(Int64 DocType, String Document)
    {
      try
      {
        // Unlike the overload above, this comparison is exact: case and spaces matter, so 'abc123'
        // does not match 'ABC123'. A null or empty document never matches, and the Int64 DocType
        // is compared with the Int32 DocumentType.
        if (IsActive() && String.IsNullOrEmpty(Document) == false)
        {          
          if (DocType == this.DocumentType && Document == this.Document)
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

    } // CompareElement

    // PURPOSE: Compares if the element is blocked 
    //          - INPUT:
    //              - CardData.PlayerTrackingData: Player tracking data with the general account data info
    //              
    // RETURNS:
    //     - True: If the account is blocked
    //     - False: If the account is allowed.
    //   
    public Boolean IsBarred (CardData.PlayerTrackingData AccountData)
    {
      // CompareElement checks IsActive again, so the result equals that of CompareElement alone.
      if (IsActive() && CompareElement(AccountData) )
      {
        return true;
      }

      return false;
    } // IsBarred

    // PURPOSE: Indicates if the element is active.
    //              
    // RETURNS:
    //     - True: If the element is active
    //     - False: If the element has expired.
    //   
    private Boolean IsActive()
    {
      // Active until ExclusionDate plus ExclusionDuration days, compared with local DateTime.Now
      // and exclusive at the end. Example: a 30-day duration that began 10 days ago is active;
      // with duration 0 the entry is active only while ExclusionDate is still in the future.
      if (ExclusionDate.AddDays(ExclusionDuration) > DateTime.Now) 
      {
        return true;
      }

      return false;
    } // IsActive

    #region "Private"

    /// <summary>
    /// Returns 0 when column BLKF_ID is null, the requested column is DBNull, or its text does not
    /// parse as an Int32; a bigint above Int32.MaxValue therefore gives 0. Parsing the ToString
    /// form lets smallint, int and bigint columns all be read.
    /// </summary>
    private Int32 GetInt(DataRow RowData, Int32 Field)
    {
      Int32 _Value = 0;

      try
      {
        if (!RowData.IsNull(BLKF_ID) && RowData.ItemArray[Field] != DBNull.Value)
        {
          if (Int32.TryParse(RowData.ItemArray[Field].ToString(), out _Value))
          {
            return _Value;
          }
        }

        return 0;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return 0;

    } // GetInt

    /// <summary>
    /// Returns empty text when column BLKF_ID or the requested column is null; a value that is not
    /// a string makes the cast throw, which is logged and also gives empty text.
    /// </summary>
    private String GetString(DataRow RowData, Int32 Field)
    {
      try
      {
        if (!RowData.IsNull(BLKF_ID))
        {
          if (!System.DBNull.Value.Equals(RowData.ItemArray[Field]))
          {
            return (String)RowData.ItemArray[Field];
          }
          else
          {
            return "";
          }
        }

        return "";

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return "";

    } // GetString

    /// <summary>
    /// Same pattern as GetString, with DateTime.MinValue as the result for null or non-date values.
    /// </summary>
    private DateTime GetDateTime(DataRow RowData, Int32 Field)
    {
      try
      {
        if (!RowData.IsNull(BLKF_ID))
        {
          if (!System.DBNull.Value.Equals(RowData.ItemArray[Field]))
          {
            return (DateTime)RowData.ItemArray[Field];
          }
          else
          {
            return DateTime.MinValue;
          }
        }

        return DateTime.MinValue;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return DateTime.MinValue;

    } // GetDateTime

    #endregion

    #endregion
}
}
