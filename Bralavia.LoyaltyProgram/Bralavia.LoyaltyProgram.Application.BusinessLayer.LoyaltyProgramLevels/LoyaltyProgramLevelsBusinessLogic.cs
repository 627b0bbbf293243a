// LoyaltyProgramLevelsBusinessLogic: the work on the levels (tiers) of the loyalty program, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.Interfaces;

namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels
{
  public class LoyaltyProgramLevelsBusinessLogic : ILoyaltyProgramLevelsBusinessLogic
  {
    private readonly ILogger m_logger;

    public LoyaltyProgramLevelsBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // LoyaltyProgramLevelsBusinessLogic
  } // LoyaltyProgramLevelsBusinessLogic
}
