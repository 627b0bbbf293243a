using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos;
using System.Collections.Generic;

namespace WELVOLIA.Common.PermissionsBusinesslogic
{
  /// <summary>
  /// This class has the reponsability to add user profile.
  /// </summary>
  public static class AddUserProfileFactory
  {
    /// <summary>
    /// Create the Add user profile resquest.
    /// </summary>
    /// <param name="userProfile">User profile.</param>
    /// <param name="bucketProfile">Bucket profile.</param>
    /// <param name="profileForms">Profile forms.</param>
    /// <param name="generateMasterId">Generate a master identifier or not.</param>
    public static AddUserProfileRequestDto Create(UserProfileDto userProfile, IList<BucketProfileRequestDto> bucketProfile, IList<ProfileFormDto> profileForms, bool generateMasterId)
    {
      // The multisite flag is read at build time, so a request built earlier does not follow a
      // later change.
      var request = new AddUserProfileRequestDto
      {
        GenerateMasterId = generateMasterId,
        IsMultisiteCenter = WELVOLIA.CommonA.Misc.IsMultisiteCenter(),
        BucketProfile = bucketProfile,
        ProfileForms = profileForms,
        UserProfile = userProfile,
        UpdateBucketByProfile = UpdateBucketByProfileFactory.UpdateBucketByProfile
      };

      return request;
    }
  }
}
