/*
 * Selects which cage a report covers: general, gaming tables or EGM.
 */
namespace WELVOLIA.Common.Enums.CommonDefinitions
{
  public enum ReportCageTypeEnum
  {
    GENERAL_CAGE = 0,
    GAMING_TABLES_CAGE = 1,
    EGM_CAGE = 2
  }
}
