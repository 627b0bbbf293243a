// IAccountsBusinessLogic: the checks on an account (ACCOUNTS): its PIN, whether it is blocked, which
// account a card's track data belongs to.
using System;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.Accounts.Interfaces
{
  public interface IAccountsBusinessLogic
  {
    ResponseDto<PinCheckStatus> CheckAccountPin(Int64 AccountId, String Pin, Boolean CheckPin, Boolean LockOnMaxFailures, SqlTransaction Trx);
    ResponseDto<Boolean> IsAccountBlocked(Int64 AccountId, SqlTransaction Trx);
    ResponseDto<Int64> GetAccountIdFromExternalTrackData(String ExternalTrackData, SqlTransaction Trx);
  } // IAccountsBusinessLogic
}
