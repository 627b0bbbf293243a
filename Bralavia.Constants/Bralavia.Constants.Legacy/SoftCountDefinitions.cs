// Enums of the soft count (collection file) import: row types of a count, reconciliation status
// against the central data, ticket status, collection mode, edit result and import events.
// Numbers of the 005 CollectionImport enums where they have one; the rest in order.
namespace Bralavia.Constants.Legacy
{
  public static class SoftCountDefinitions
  {
    public enum TYPE_ROW_TICKET_BILL
    {
      TICKET = 0,
      BILL = 1,
      TOTAL = 2
    } // TYPE_ROW_TICKET_BILL

    public enum STATUS_DATA_CENTRAL
    {
      UPDATE_EQUAL = 0,
      NO_IMPORTED = 1,
      UPDATE_NOTEQUAL = 3,
      DELETED = 4
    } // STATUS_DATA_CENTRAL

    public enum STATUS_TICKET
    {
      OK = 0,
      ALREADY_COLLECTED = 1,
      INFO_NOT_AVAILABLE = 2
    } // STATUS_TICKET

    public enum COLLECTION_MODE
    {
      COLLECTION_CONSOLIDATED = 0,
      COLLECTION_SEPARATED = 1
    } // COLLECTION_MODE

    public enum SOFTCOUNT_EDIT_RESULT
    {
      OK = 0,
      COLUMN_EMPTY = 1,
      ERROR = 2
    } // SOFTCOUNT_EDIT_RESULT

    public enum ImportEvent
    {
      ReadingTicketsFile = 0,
      TicketsFileReadingError = 1,
      TicketsFileValidated = 2,
      ImportingTickets = 3,
      TicketsFileImported = 4,
      ReadingCurrencyFile = 5,
      CurrencyFileReadingError = 6,
      CurrencyFileValidated = 7,
      ImportingCurrencies = 8,
      CurrencyFileImported = 9
    } // ImportEvent
  } // SoftCountDefinitions
}
