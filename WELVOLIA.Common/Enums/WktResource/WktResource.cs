/*
 * Identifiers for the draws table and its resource columns; the members carry no explicit values.
 */
namespace WELVOLIA.Common.Enums.WktResource
{
  public enum ResourceColumn
  {
    dr_small_resource_id_55,
    dr_small_resource_id,
    dr_large_resource_id,
  }
  public enum ResourceTable
  {
    draws
  }
}
