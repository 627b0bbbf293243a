/*
 * Error codes a note counter can report. The values run from 65 to 78 with 77 skipped, and then
 * UndefinedElements stands at 88.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum JetScanErrorCode
    {
        No_Call = 65,
        Stranger_Detected = 66,
        Strap_Limit = 67,
        Denomination_Change = 68,
        Suspect_Document = 69,
        Chain_Detected = 70,
        Double_Detected = 71,
        Jam_Detected = 72,
        Facing_Error = 73,
        Orientation_Error = 74,
        Combined_Denom_And_Strap = 75,
        No_Count = 76,
        Stacker_Full = 78,
        UndefinedElements = 88
    }
}
