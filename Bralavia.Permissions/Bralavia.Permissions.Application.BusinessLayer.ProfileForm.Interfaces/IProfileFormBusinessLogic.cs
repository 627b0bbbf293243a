// IProfileFormBusinessLogic: the work on the user profiles and their forms and buckets.
namespace Bralavia.Permissions.Application.BusinessLayer.ProfileForm.Interfaces
{
  public interface IProfileFormBusinessLogic
  {
  } // IProfileFormBusinessLogic
}
