// UserInfoDto: a user as the login reads it.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Permissions.Application.BusinessLayer.Dtos
{
  public class UserInfoDto
  {
    public String FullName { get; set; }
    public Int32 UserId { get; set; }
    public String UserName { get; set; }
  } // UserInfoDto
}
