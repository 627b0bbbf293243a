// UserLoginBusinessLogic: the work on the login of users, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Interfaces;

namespace Bralavia.Permissions.Application.BusinessLayer.UserLogin
{
  public class UserLoginBusinessLogic : IUserLoginBusinessLogic
  {
    private readonly ILogger m_logger;

    public UserLoginBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // UserLoginBusinessLogic
  } // UserLoginBusinessLogic
}
