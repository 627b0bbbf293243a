// ILoyaltyProgramLevelsController: gives the business logic of the levels (tiers) of the loyalty program.
using Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.Interfaces;

namespace Bralavia.LoyaltyProgram.Application.Controllers.Interfaces
{
  public interface ILoyaltyProgramLevelsController
  {
    ILoyaltyProgramLevelsBusinessLogic LoyaltyProgramLevelsBusinessLogic { get; }
  } // ILoyaltyProgramLevelsController
}
