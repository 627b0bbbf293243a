// Partial collection of a soft count (SC_PARTIAL_TYPE / MC_PARTIAL_TYPE): the whole count, only
// the first file's part (bills) or only the second file's part (tickets) collected and the other
// kept, both parts collected separately, or everything collected. The two families of names the
// code uses (SofCountData: FullCollection/KeepImporte.../Both, ImportedSoftCounts:
// NoPartialCloseCashDesk/PartialCloseCashDesk_File1/...) share their numbers; NONE is the full
// collection.
namespace Bralavia.Constants.Legacy.FileCollection
{
  public enum PartialCollectionType
  {
    FullCollection = 0,
    NONE = FullCollection,
    NoPartialCloseCashDesk = FullCollection,
    KeepImporteTicketOnlyBills = 1,
    PartialCloseCashDesk_File1 = KeepImporteTicketOnlyBills,
    KeepImporteBillOnlyTickets = 2,
    PartialCloseCashDesk_File2 = KeepImporteBillOnlyTickets,
    Both = 3,
    BOTH = Both,
    PartialCloseCashDesk_Both_File = Both,
    AllCollected = 4
  } // PartialCollectionType
}
