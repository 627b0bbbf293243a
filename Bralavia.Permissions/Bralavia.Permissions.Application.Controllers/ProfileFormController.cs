// ProfileFormController: gives the business logic of the user profiles and their forms and buckets.
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.ProfileForm;
using Bralavia.Permissions.Application.BusinessLayer.ProfileForm.Interfaces;
using Bralavia.Permissions.Application.Controllers.Interfaces;

namespace Bralavia.Permissions.Application.Controllers
{
  public class ProfileFormController : IProfileFormController
  {
    private readonly IProfileFormBusinessLogic m_business_logic;

    public ProfileFormController(ILogger Logger)
    {
      m_business_logic = new ProfileFormBusinessLogic(Logger);
    } // ProfileFormController

    public IProfileFormBusinessLogic ProfileFormBusinessLogic
    {
      get { return m_business_logic; }
    } // ProfileFormBusinessLogic
  } // ProfileFormController
}
