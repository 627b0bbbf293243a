/*
 * Builds the mobile bank card information printed on a voucher. It looks up the card's user
 * through the user login logic, passing the caller's SQL transaction. It adds the user's id, name
 * and full name only when that lookup reports success. Track data is derived from the card data.
 */
using System.Data.SqlClient;
using Bralavia.Logger;
using Bralavia.Permissions.Application;
using Bralavia.Permissions.Application.BusinessLayer.UserLogin.Dtos;
using Bralavia.Permissions.Application.Controllers;
using Bralavia.Permissions.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application;

namespace WELVOLIA.Common
{
  public sealed class MobileBankCardDataInformationFactory
  {
    public MobileBankCardDataInformation Create(MBCardData MbCardData, SqlTransaction sqlTransaction)
    {
      IUserLoginController _userControllerCustomer = new UserLoginController(Log.GetLogger());
      // The caller's transaction is handed to the lookup, so the caller must supply it.
      GetUserIfExistInDbResponseDto _getUserIfExistDbResponseDto = _userControllerCustomer.UserLoginBusinessLogic.GetUserIfExistInDb(MbCardData.UserId, sqlTransaction);
      UserInfo _userInfo = null;

      // On a failed lookup UserInfo stays null, and HasUserInfo is then false.
      if (_getUserIfExistDbResponseDto.Success)
      {
        _userInfo = new UserInfo(_getUserIfExistDbResponseDto.UserInfo.UserId, _getUserIfExistDbResponseDto.UserInfo.UserName)
        {
          FullName = _getUserIfExistDbResponseDto.UserInfo.FullName
        };
      }

      return new MobileBankCardDataInformation(MbCardData.CardId)
      {
        TrackData = MobileBank.GetCardTrackDataForVoucher(MbCardData),
        UserInfo = _userInfo,
        HolderName = MbCardData.HolderName,
        HasUserInfo = _userInfo != null
      };
    }
  }
}
