// UserInfoDto: a user as the login reads it.
using System;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class UserInfoDto
  {
    public String FullName { get; set; }
    // GamingHallBL.GetUsersCollectors renames this column to GU_PROFILE_ID
    public Int32 ProfileId { get; set; }
    public Int32 UserId { get; set; }
    public String UserName { get; set; }
  } // UserInfoDto
}
