// ProfileFormDto: a form of a user profile with its permissions.
using System;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class ProfileFormDto
  {
    public Boolean ReadPermission { get; set; }
    public Int32? UserId { get; set; }
  } // ProfileFormDto
}
