// ProfileFormBusinessLogic: the work on the user profiles and their forms and buckets, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.ProfileForm.Interfaces;

namespace Bralavia.Permissions.Application.BusinessLayer.ProfileForm
{
  public class ProfileFormBusinessLogic : IProfileFormBusinessLogic
  {
    private readonly ILogger m_logger;

    public ProfileFormBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // ProfileFormBusinessLogic
  } // ProfileFormBusinessLogic
}
