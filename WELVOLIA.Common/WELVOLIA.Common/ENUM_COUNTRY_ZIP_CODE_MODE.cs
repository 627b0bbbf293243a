// ENUM_COUNTRY_ZIP_CODE_MODE: the mode of a country's zip code settings (COUNTRY_ZIP_CODE_SETTINGS.CZS_MODE);
// Zip.cs shows the active rows (MX, US) with mode 1.
namespace WELVOLIA.Common
{
  public enum ENUM_COUNTRY_ZIP_CODE_MODE
  {
    ZIP_ACTIVATE = 1
  } // ENUM_COUNTRY_ZIP_CODE_MODE
}
