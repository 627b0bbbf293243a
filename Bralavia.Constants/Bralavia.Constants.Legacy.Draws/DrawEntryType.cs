// DrawEntryType: how the entries of a draw are given (DR_AUTO_PRINT). The numbers of the older copy
// (005 WELVOLIA.Common.Enums.cs: PAPER_MANUAL_PRINT 0, PAPER_AUTO_PRINT 1, ELECTRONIC_NO_PRINT 2) are kept.
namespace Bralavia.Constants.Legacy.Draws
{
  public enum DrawEntryType
  {
    DrawTicket = 0,
    AutoPrint = 1,
    Electronic = 2,
    ELECTRONIC = 2,
    PosDraw = 4,
  } // DrawEntryType
}
