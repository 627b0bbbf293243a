// UserLoginController: gives the business logic of the login of users.
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Interfaces;
using Bralavia.Permissions.Application.Controllers.Interfaces;

namespace Bralavia.Permissions.Application.Controllers
{
  /// <summary>
  /// Each controller builds one UserLoginBusinessLogic in its constructor and returns that same
  /// instance on every read of the property, so all callers of a controller share one logger.
  /// </summary>
  public class UserLoginController : IUserLoginController
  {
    private readonly IUserLoginBusinessLogic m_business_logic;

    public UserLoginController(ILogger Logger)
    {
      m_business_logic = new UserLoginBusinessLogic(Logger);
    } // UserLoginController

    public IUserLoginBusinessLogic UserLoginBusinessLogic
    {
      get { return m_business_logic; }
    } // UserLoginBusinessLogic
  } // UserLoginController
}
