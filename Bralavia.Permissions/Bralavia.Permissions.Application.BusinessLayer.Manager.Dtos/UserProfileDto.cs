// UserProfileDto: a user profile.

namespace Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos
{
  public class UserProfileDto
  {
  } // UserProfileDto
}
