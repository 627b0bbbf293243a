// IProfileFormController: gives the business logic of the user profiles and their forms and buckets.
using Bralavia.Permissions.Application.BusinessLayer.ProfileForm.Interfaces;

namespace Bralavia.Permissions.Application.Controllers.Interfaces
{
  public interface IProfileFormController
  {
    IProfileFormBusinessLogic ProfileFormBusinessLogic { get; }
  } // IProfileFormController
}
