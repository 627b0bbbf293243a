/*
 * Callback signature that reports the current site data operation and site name.
 */
using WELVOLIA.Common.SCLM.Enums;

namespace WELVOLIA.Common.SCLM
{
  public delegate void ProgressGenerateData(SCLMGenerateSitesDataOperation operation, string siteName);
}
