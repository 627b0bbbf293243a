// GetUserIfExistInDbResponseDto: whether a user exists, with its data.
using System;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;

namespace Bralavia.Permissions.Application.BusinessLayer.UserLogin.Dtos
{
  public class GetUserIfExistInDbResponseDto
  {
    public Boolean Success { get; set; }
    public UserInfoDto UserInfo { get; set; }
  } // GetUserIfExistInDbResponseDto
}
