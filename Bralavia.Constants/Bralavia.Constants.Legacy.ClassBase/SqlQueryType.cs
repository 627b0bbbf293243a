// SqlQueryType: which statement a ClassBase (or BIBase) object builds for its table: the select that reads
// it or the update that writes it.
namespace Bralavia.Constants.Legacy.ClassBase
{
  public enum SqlQueryType
  {
    Select = 0,
    Update = 1
  } // SqlQueryType
}
