/*
 * Operation values passed as the first argument of ProgressGenerateData.
 */
namespace WELVOLIA.Common.SCLM.Enums
{
  public enum SCLMGenerateSitesDataOperation
  {
    Verifying = 0,
    Querying = 1,
    Saving = 2
  }
}
