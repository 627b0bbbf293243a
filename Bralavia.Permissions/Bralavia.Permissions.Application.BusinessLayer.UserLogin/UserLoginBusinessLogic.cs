// UserLoginBusinessLogic: the users (GUI_USERS) a login reads and blocks, with the SQL of the 005
// UserLogin (a disabled user gets block reason bit 2 and its login failures reset).
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Interfaces;

namespace Bralavia.Permissions.Application.BusinessLayer.UserLogin
{
  /// <summary>
  /// Every query runs on Trx.Connection inside Trx, so the caller owns the transaction and decides
  /// whether to commit or roll back. The read methods share ReadUser, and two of them also wrap it
  /// in ToResponse.
  /// </summary>
  public class UserLoginBusinessLogic : IUserLoginBusinessLogic
  {
    /// <summary>
    /// This value is OR-ed into GU_BLOCK_REASON, so other reason bits survive: a reason of 1
    /// becomes 3, and a reason that already holds 2 stays 2.
    /// </summary>
    public const Int32 BLOCK_REASON_DISABLED = 2;

    private readonly ILogger m_logger;

    public UserLoginBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // UserLoginBusinessLogic

    public void DisableUser(Int32 UserId, SqlTransaction Trx)
    {
      // An unknown UserId updates no row and raises no error, since the affected-row count is not
      // checked.
      using (SqlCommand _cmd = new SqlCommand("UPDATE GUI_USERS SET GU_BLOCK_REASON = GU_BLOCK_REASON | @pDisabled, GU_LOGIN_FAILURES = 0 WHERE GU_USER_ID = @pUserId", Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pDisabled", SqlDbType.Int).Value = BLOCK_REASON_DISABLED;
        _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
        _cmd.ExecuteNonQuery();
      }
    } // DisableUser

    // The user (id, user name and full name) the query finds for the value given, or null.
    private static UserInfoDto ReadUser(String Sql, String Parameter, SqlDbType Type, Object Value, SqlTransaction Trx)
    {
      using (SqlCommand _cmd = new SqlCommand(Sql, Trx.Connection, Trx))
      {
        _cmd.Parameters.Add(Parameter, Type).Value = Value;
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          // Only the first row is read; if the query matches several, the rest are ignored.
          if (!_reader.Read())
          {
            return null;
          }

          // A NULL user name or full name comes back as an empty string, so callers never get null
          // strings here.
          return new UserInfoDto
          {
            UserId = Convert.ToInt32(_reader["GU_USER_ID"]),
            UserName = _reader["GU_USERNAME"] == DBNull.Value ? String.Empty : (String)_reader["GU_USERNAME"],
            FullName = _reader["GU_FULL_NAME"] == DBNull.Value ? String.Empty : (String)_reader["GU_FULL_NAME"],
          };
        }
      }
    } // ReadUser

    public GetUserIfExistInDbResponseDto GetUserIfExistInDb(Int32 UserId, SqlTransaction Trx)
    {
      GetUserIfExistInDbResponseDto _response;

      _response = new GetUserIfExistInDbResponseDto();
      try
      {
        _response.UserInfo = ReadUser("SELECT GU_USER_ID, GU_USERNAME, GU_FULL_NAME FROM GUI_USERS WHERE GU_USER_ID = @pUserId",
                                      "@pUserId", SqlDbType.Int, UserId, Trx);
        // A failed query leaves Success false and UserInfo null, the same as a missing user, since
        // the catch only logs.
        _response.Success = _response.UserInfo != null;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _response;
    } // GetUserIfExistInDb

    public ResponseDto<UserInfoDto> GetUserIfExistInDbByMobileBankId(Int64 MobileBankId, SqlTransaction Trx)
    {
      // The inner join drops users that have no bank row; when several users share the account,
      // the first row the server returns wins.
      return ToResponse("SELECT GU_USER_ID, GU_USERNAME, GU_FULL_NAME FROM GUI_USERS INNER JOIN MOBILE_BANKS MB ON MB_USER_ID = GU_USER_ID WHERE MB.MB_ACCOUNT_ID = @pBankId",
                        "@pBankId", SqlDbType.BigInt, MobileBankId, Trx);
    } // GetUserIfExistInDbByMobileBankId

    public ResponseDto<UserInfoDto> GetUserInfoInDb(String UserName, SqlTransaction Trx)
    {
      // A null name is sent as an empty string, so the parameter always carries a value.
      return ToResponse("SELECT GU_USER_ID, GU_USERNAME, GU_FULL_NAME FROM GUI_USERS WHERE GU_USERNAME = @pUserName",
                        "@pUserName", SqlDbType.NVarChar, UserName ?? String.Empty, Trx);
    } // GetUserInfoInDb

    /// <summary>
    /// Success is false in two cases: Message is "User not found." when the query returns no row,
    /// or holds the exception text when it throws.
    /// </summary>
    private static ResponseDto<UserInfoDto> ToResponse(String Sql, String Parameter, SqlDbType Type, Object Value, SqlTransaction Trx)
    {
      ResponseDto<UserInfoDto> _response;

      _response = new ResponseDto<UserInfoDto>();
      try
      {
        _response.DataOut = ReadUser(Sql, Parameter, Type, Value, Trx);
        _response.Success = _response.DataOut != null;
        if (!_response.Success)
        {
          _response.Message = "User not found.";
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // ToResponse
  } // UserLoginBusinessLogic
}
