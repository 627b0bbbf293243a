namespace WELVOLIA.Common.NoteScanner
{
    /// <summary>
    /// The values are fixed codes and must not be renumbered. Each mode comes in plain, Face and
    /// Orient variants.
    /// </summary>
    public enum JetScanOperatingMode
    {
        // Default configuration
        Count = 72,
        // Stranger currency processing mode
        Stranger = 73,
        Stranger_Face = 74,
        Stranger_Orient = 75,
        // Mixed denomination processing mode
        Mixed = 76,
        Mixed_Face = 77,
        Mixed_Orient = 78,
        // Sorting modes
        Sort = 79,
        Sort_Face = 80,
        Sort_Orient = 81,
        // Off-Sort mode
        OffSort = 82
    }
}
