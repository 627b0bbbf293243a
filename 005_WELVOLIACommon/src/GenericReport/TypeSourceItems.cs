/*
 * Source of list items: fixed items, which is zero and the default, or a query.
 */
namespace WELVOLIA.Common.GenericReport
{
  public enum TypeSourceItems
  {
    Items = 0,
    Query = 1
  }
}
