// Collection type EGMsImport gives a new terminal whose TE_COLLECTION_TYPE is empty: the default
// collection (0, as Bralavia.Enums.TerminalConfiguration.Entities.CollectionType's first member).
namespace WELVOLIA.Common
{
  public enum TerminalCollectionType
  {
    ALL_MACHINES_HAVE_ONE_COUNTER_PER_HOST = 0
  } // TerminalCollectionType
}
