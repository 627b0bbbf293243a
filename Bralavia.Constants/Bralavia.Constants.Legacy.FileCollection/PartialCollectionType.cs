// Partial collection of a soft count (SC_PARTIAL_TYPE / MC_PARTIAL_TYPE): the whole count, only
// the tickets kept (bills collected) or only the bills kept (tickets collected), both parts
// collected separately, or everything collected.
namespace Bralavia.Constants.Legacy.FileCollection
{
  public enum PartialCollectionType
  {
    FullCollection = 0,
    KeepImporteTicketOnlyBills = 1,
    KeepImporteBillOnlyTickets = 2,
    Both = 3,
    BOTH = Both,
    AllCollected = 4
  } // PartialCollectionType
}
