/*
 * Filter control kinds numbered 1 to 5; zero is not a member.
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
  }
}
