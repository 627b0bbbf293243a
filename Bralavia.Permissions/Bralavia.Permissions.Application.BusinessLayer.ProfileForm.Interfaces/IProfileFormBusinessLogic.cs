// IProfileFormBusinessLogic: the forms of the user profiles and their permissions (GUI_PROFILE_FORMS).
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;

namespace Bralavia.Permissions.Application.BusinessLayer.ProfileForm.Interfaces
{
  /// <summary>
  /// All four lookups run on the SqlTransaction the caller passes. The lists can come back empty;
  /// FindPermissionUserCardValidateDealer gives a single ProfileFormDto, and in
  /// ProfileFormBusinessLogic it gives null for track data that matches no employee card.
  /// </summary>
  public interface IProfileFormBusinessLogic
  {
    IList<ProfileFormDto> FindByGuiIdProfileId(FindByGuiIdProfileIdRequestDto Request, SqlTransaction Trx);
    IList<UserInfoDto> FindUsersCollectors(FindUsersCollectorsRequestDto Request, SqlTransaction Trx);
    System.Boolean IsUsersCollector(System.Int32 UserId, SqlTransaction Trx);
    ProfileFormDto FindPermissionUserCardValidateDealer(System.String TrackData, SqlTransaction Trx);
  } // IProfileFormBusinessLogic
}
