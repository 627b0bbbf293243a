/*
 * Note counter models; None is zero, so it is the default.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public enum NoteCounterModel
    {
        None = 0,
        JetScan4091 = 1,
        GloryUW = 2,
        KisanNewton30 = 3
    }
}
