// UserProfileDto: a user profile.
using System;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;

namespace Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos
{
  public class UserProfileDto
  {
  } // UserProfileDto
}
