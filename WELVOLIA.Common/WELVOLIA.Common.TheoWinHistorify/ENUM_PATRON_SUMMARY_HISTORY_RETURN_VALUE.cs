// Return value of the stored procedure SP_patron_summary_history: PatronSummaryHistorify repeats
// the call (after a one-second rest when the value is positive) until it answers SUCCESS.
namespace WELVOLIA.Common.TheoWinHistorify
{
  public enum ENUM_PATRON_SUMMARY_HISTORY_RETURN_VALUE
  {
    SUCCESS = 0
  } // ENUM_PATRON_SUMMARY_HISTORY_RETURN_VALUE
}
