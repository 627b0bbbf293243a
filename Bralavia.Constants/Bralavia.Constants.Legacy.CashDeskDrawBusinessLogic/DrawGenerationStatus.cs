// DrawGenerationStatus: why a cash desk draw could not be generated.
namespace Bralavia.Constants.Legacy.CashDeskDrawBusinessLogic
{
  public enum DrawGenerationStatus
  {
    DatabaseError = 1,
    RemotingError = 2,
    ServerOffLine = 3,
  } // DrawGenerationStatus
}
