/*
 * Enums for amount input kinds and for soft count collection import: import type and format, row
 * outcomes, data comparison and edit statuses, collect or cancel mode, and ticket or bill rows.
 * Values are explicit except in COLLECTION_MODE, which C# numbers from 0.
 */
namespace WELVOLIA.Common
{
  public enum GENERIC_AMOUNT_INPUT_TYPE
  {
    VISITS = 0,
    AMOUNT = 1,
    METER = 2,
    CURRENCY = 3,
    HOUR = 4,
    CURRENCY_2 = 5,
    TICKET_NUM = 6
  }
}

namespace WELVOLIA.Common.CollectionImport
{
  public enum SoftCountImportType
  {
    Cummins = 1
  }

  public enum SoftCountImportFormat
  {
    FORMAT_CD3 = 1,
    FORMAT_CD8 = 2,
    FORMAT_CD11 = 3,
    // Short names Cummins.cs uses.
    CD3 = FORMAT_CD3,
    CD8 = FORMAT_CD8,
    CD11 = FORMAT_CD11
  } //Currency Denomination
  
  public enum ImportedType 
  {
    Error = 0,
    SoftCount = 1,
    Event = 2
  }

  public enum STATUS_DATA_CENTRAL 
  {
    STATUS_DATA_CENTRAL_OK = 0,
    STATUS_DATA_CENTRAL_NOT_IN_XML_IN_DB = 1,
    STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML = 2,
    STATUS_DATA_UNBALANCED = 3,
    STATUS_DELETED_ROW = 4
  }

  public enum SOFTCOUNT_EDIT_RESULT
  {
    EDIT_STATUS_OK = 0,
    EDIT_STATUS_ID_NOT_EXISTS = 1,
    EDIT_STATUS_ERROR = 2
  }

  public enum COLLECTION_MODE
  {
    MODE_COLLECT,
    MODE_CANCEL
  }

  public enum STATUS_TICKET
  {
    TICKET_STATUS_OK = 0,
    TICKET_STATUS_ERROR = 1,
    TICKET_STATUS_PENDING = 2
  }

  public enum TYPE_ROW_TICKET_BILL
  {
    TICKET = 0,
    BILL = 1,
    TOTAL_TICKET = 2
  }
}
