/*
 * Reconciliation status between XML and database data: matching, present on only one side,
 * unbalanced, or deleted.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum STATUS_DATA_CENTRAL
  {
    STATUS_DATA_CENTRAL_OK = 0,
    STATUS_DATA_CENTRAL_NOT_IN_XML_IN_DB = 1,
    STATUS_DATA_CENTRAL_NOT_IN_DB_IN_XML = 2,
    STATUS_DATA_UNBALANCED = 3,
    STATUS_DELETED_ROW = 4,
  }
}
