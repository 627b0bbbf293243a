/*
 * Status codes for retrieving, generating, authorizing, encrypting and sending a report, with None
 * as zero.
 */
namespace WELVOLIA.Common.SCLM.Enums
{
  public enum SCLMStatus
  {
    None = 0,
    DataRetrievalError = 1,
    ReportGenerationError = 2,
    DataRetrieved = 3,
    ReportGenerated = 4,
    ReportAuthorizationError = 5,
    ReportEncryptionError = 6,
    ReportSentWithError = 7,
    NetworkError = 8,
    ReportSentSuccesfully = 9
  }
}
