// IUserLoginBusinessLogic: the users (GUI_USERS) a login reads and blocks.
using System;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Dtos;

namespace Bralavia.Permissions.Application.BusinessLayer.UserLogin.Interfaces
{
  /// <summary>
  /// Implemented by UserLoginBusinessLogic, where every call runs on the given transaction's
  /// connection, so Trx must be open and non-null.
  /// </summary>
  public interface IUserLoginBusinessLogic
  {
    void DisableUser(Int32 UserId, SqlTransaction Trx);
    /// <summary>
    /// Success is true only when the id matches a row; otherwise UserInfo is null.
    /// </summary>
    GetUserIfExistInDbResponseDto GetUserIfExistInDb(Int32 UserId, SqlTransaction Trx);
    ResponseDto<UserInfoDto> GetUserIfExistInDbByMobileBankId(Int64 MobileBankId, SqlTransaction Trx);
    ResponseDto<UserInfoDto> GetUserInfoInDb(String UserName, SqlTransaction Trx);
  } // IUserLoginBusinessLogic
}
