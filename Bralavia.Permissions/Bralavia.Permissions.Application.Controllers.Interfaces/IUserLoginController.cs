// IUserLoginController: gives the business logic of the login of users.
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Interfaces;

namespace Bralavia.Permissions.Application.Controllers.Interfaces
{
  public interface IUserLoginController
  {
    IUserLoginBusinessLogic UserLoginBusinessLogic { get; }
  } // IUserLoginController
}
