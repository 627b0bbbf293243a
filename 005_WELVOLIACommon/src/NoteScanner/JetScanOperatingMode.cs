/*
 * Operating modes with explicit values 72 to 82, grouped as a base mode followed by its face and
 * orient variants.
 */
namespace WELVOLIA.Common.NoteScanner
{
  public enum JetScanOperatingMode
  {
    Count = 72,

    Stranger = 73,
    Stranger_Face = 74,
    Stranger_Orient = 75,

    Mixed = 76,
    Mixed_Face = 77,
    Mixed_Orient = 78,

    Sort = 79,
    Sort_Face = 80,
    Sort_Orient = 81,
    OffSort = 82,
  }
}
