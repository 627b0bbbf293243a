/*
 * Horizontal alignment choices for a report column, numbered one to three; zero is not a member.
 */
namespace WELVOLIA.Common.GenericReport
{
    public enum ReportToolFormatAlignment
    {
        Left = 1,
        Center = 2,
        Right = 3
    }
}
