// The two files of a soft count import (Cummins.ValidateFile): the tickets file and the currency
// (bills) file.
namespace WELVOLIA.Common.CollectionImport
{
  public enum FileType
  {
    TICKETS_FILE = 0,
    CURRENCY_FILE = 1
  } // FileType
}
