/*
 * Six display formats for report values, numbered from one, so a default zero matches none of
 * them.
 */
namespace WELVOLIA.Common.GenericReport
{
    public enum ReportToolFormatType
    {
        Text = 1,
        Integer = 2,
        Currency = 3,
        CurrencyIso = 4,
        Percentage = 5,
        DateTime = 6
    }
}
