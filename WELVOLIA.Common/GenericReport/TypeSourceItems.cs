/*
 * Chooses whether a list's items come from fixed entries or from a query; Items is zero, so it is
 * the default.
 */
namespace WELVOLIA.Common.GenericReport
{
    public enum TypeSourceItems {
        Items = 0,
        Query = 1
    }
}
