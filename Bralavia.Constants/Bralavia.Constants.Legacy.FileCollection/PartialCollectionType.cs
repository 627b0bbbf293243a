// Partial collection of a soft count (SC_PARTIAL_TYPE / MC_PARTIAL_TYPE): the whole count, only
// the tickets kept (bills collected) or only the bills kept (tickets collected), both parts
// collected separately, or everything collected. NONE is the full collection (no partial type);
// NoPartialCloseCashDesk is SetCollectedStatus's default when the cash desk closes without a part.
namespace Bralavia.Constants.Legacy.FileCollection
{
  public enum PartialCollectionType
  {
    FullCollection = 0,
    NONE = FullCollection,
    KeepImporteTicketOnlyBills = 1,
    KeepImporteBillOnlyTickets = 2,
    Both = 3,
    BOTH = Both,
    AllCollected = 4,
    NoPartialCloseCashDesk = 5
  } // PartialCollectionType
}
