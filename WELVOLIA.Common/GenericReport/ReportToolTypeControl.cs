/*
 * Six input control kinds for report parameters, numbered one to six; zero matches none of them.
 */
namespace WELVOLIA.Common.GenericReport
{
    public enum ReportToolTypeControl
    {
        uc_combo = 1,
        uc_date_picker = 2,
        uc_entry_field = 3,
        CheckBox = 4,
        RadioButton = 5,
        uc_sites_sel = 6
    }
}
