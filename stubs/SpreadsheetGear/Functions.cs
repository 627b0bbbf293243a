// Replacement for the namespace SpreadsheetGear.Formulas.Functions: GamingHallBL imports it but
// calls none of its members, so the namespace holds only this marker of the library's name.
namespace SpreadsheetGear.Formulas.Functions
{
  public static class Functions
  {
    public const string Library = "SpreadsheetGear replacement (NPOI)";
  } // Functions
}
