// Master tables mode of a multisite center (SqlStatistics: on a center whose mode is not Site the
// game names are matched by site). The number is SqlStatistics.cs's "MasterTablesMode != 1".
namespace WELVOLIA.Common
{
  public enum GroupBy
  {
    Site = 1
  } // GroupBy
}
