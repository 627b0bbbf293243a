/*
 * Two modes for collection import: collect is 0, cancel is 1.
 */
namespace WELVOLIA.Common.CollectionImport
{
  public enum COLLECTION_MODE { MODE_COLLECT = 0, MODE_CANCEL = 1 };
}
