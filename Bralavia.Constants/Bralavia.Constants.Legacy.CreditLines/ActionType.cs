namespace Bralavia.Constants.Legacy.CreditLines
{
  // ActionType: what a credit line operation does (CreditLinesBusinessLogic.CreateMovements)
  public enum ActionType
  {
    CreationCreditLine = 0,
    UpdateCreditLine = 1,
    ApproveCreditLine = 2,
    NotApproveCreditLine = 3,
    SuspendCreditLine = 4,
    ExpireCreditLine = 5,
    GetMarker = 6,
    PaybackCreditLine = 7,
    CardReplacement = 8,
    GetMarker2GO = 9
  } // ActionType
}
