// LoyaltyProgramLevelsController: gives the business logic of the levels (tiers) of the loyalty program.
using Bralavia.Logger;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels;
using Bralavia.LoyaltyProgram.Application.BusinessLayer.LoyaltyProgramLevels.Interfaces;
using Bralavia.LoyaltyProgram.Application.Controllers.Interfaces;

namespace Bralavia.LoyaltyProgram.Application.Controllers
{
  /// <summary>
  /// Each controller builds its own business-logic instance from the logger it receives, so two
  /// controllers never share one; the property below only hands it out.
  /// </summary>
  public class LoyaltyProgramLevelsController : ILoyaltyProgramLevelsController
  {
    private readonly ILoyaltyProgramLevelsBusinessLogic m_business_logic;

    public LoyaltyProgramLevelsController(ILogger Logger)
    {
      // Built here rather than passed in, so callers can't substitute a different business logic;
      // the logger is passed on as received.
      m_business_logic = new LoyaltyProgramLevelsBusinessLogic(Logger);
    } // LoyaltyProgramLevelsController

    public ILoyaltyProgramLevelsBusinessLogic LoyaltyProgramLevelsBusinessLogic
    {
      // Returns the same instance on every call, because the field is readonly and set only in the
      // constructor.
      get { return m_business_logic; }
    } // LoyaltyProgramLevelsBusinessLogic
  } // LoyaltyProgramLevelsController
}
