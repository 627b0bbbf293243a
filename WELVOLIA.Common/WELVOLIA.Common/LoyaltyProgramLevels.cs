// LoyaltyProgramLevels: the levels of the loyalty program as the bucket expiration asks them (whether
// points are counted over a manual study period), answered by the loyalty program levels business logic.
using System;
using Bralavia.Logger;
using Bralavia.LoyaltyProgram.Application.Controllers;

namespace WELVOLIA.Common
{
  public class LoyaltyProgramLevels
  {
    public Boolean IsStudyPeriodManual()
    {
      return new LoyaltyProgramLevelsController(Log.GetLogger()).LoyaltyProgramLevelsBusinessLogic.IsStudyPeriodManual();
    } // IsStudyPeriodManual
  } // LoyaltyProgramLevels
}
