/*
 * Enums for soft count import: file and import types, the Cummins formats CD3, CD8 and CD11, soft
 * count status, and row kinds for tickets, bills and ticket totals.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum TypeSoftCounts
  {
    ImportedFiles = 1,
  }

  public enum SoftCountImportType
  {
    // NEW MACHINE SOFT TYPES
    Cummins = 1,
  }

  public enum SoftCountImportFormat
  {
    // Only for Cummins
    FORMAT_CD3 = 1,
    FORMAT_CD8 = 2,
    FORMAT_CD11 = 3
  }

  public enum SoftCountStatus
  {
    PendingCollection = 1,
    Collected = 2,
    Deleted = 3,
  }

  public enum TYPE_ROW_TICKET_BILL
  {
    TICKET = 0,
    BILL = 1,
    TOTAL_TICKET = 2
  }

  public enum TypeImportedFiles
  {
    SoftCount = 1,
  }
}
