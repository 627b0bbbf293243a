// ILoyaltyProgramLevelsBusinessLogic: the work on the levels (tiers) of the loyalty program.
namespace Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.Interfaces
{
  public interface ILoyaltyProgramLevelsBusinessLogic
  {
  } // ILoyaltyProgramLevelsBusinessLogic
}
