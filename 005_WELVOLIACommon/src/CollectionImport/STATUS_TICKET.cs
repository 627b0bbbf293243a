/*
 * Ticket status during import: OK is 0, error is 1, pending is 2.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum STATUS_TICKET
  {
    TICKET_STATUS_OK = 0,
    TICKET_STATUS_ERROR = 1,
    TICKET_STATUS_PENDING = 2
  }
}
