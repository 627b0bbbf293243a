// IUserLoginBusinessLogic: the work on the login of users.
namespace Bralavia.Permissions.Application.BusinessLayer.UserLogin.Interfaces
{
  public interface IUserLoginBusinessLogic
  {
  } // IUserLoginBusinessLogic
}
