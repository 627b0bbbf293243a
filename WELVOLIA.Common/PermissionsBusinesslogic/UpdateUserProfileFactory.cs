using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos;
using System.Collections.Generic;

namespace WELVOLIA.Common.PermissionsBusinesslogic
{
  /// <summary>
  /// Class to update user profile
  /// </summary>
  public static class UpdateUserProfileFactory
  {
    /// <summary>
    /// This method has the responsabity to create a update user profile.
    /// </summary>
    /// <param name="UserProfile">User Prrofile</param>
    /// <param name="BucketProfile">Bucket Profile</param>
    /// <param name="ProfileForms">Profile Forms</param>
    public static UpdateUserProfileRequestDto Create(UserProfileDto UserProfile, IList<BucketProfileRequestDto> BucketProfile, IList<ProfileFormDto> ProfileForms)
    {
      // Same as the add request, but with no master identifier option.
      var request = new UpdateUserProfileRequestDto
      {
        IsMultisiteCenter = WELVOLIA.CommonA.Misc.IsMultisiteCenter(),
        BucketProfile = BucketProfile,
        ProfileForms = ProfileForms,
        UserProfile = UserProfile,
        UpdateBucketByProfile = UpdateBucketByProfileFactory.UpdateBucketByProfile
      };

      return request;
    }
  }
}
