// UpdateUserProfileRequestDto: a user profile to change.
using System;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using System.Collections.Generic;
using System.Data;

namespace Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos
{
  /// <summary>
  /// Has the members of AddUserProfileRequestDto without GenerateMasterId. Its callback takes an
  /// UpdateBucketByProfileRequestDto, whose ListBucketProfile is a List, while BucketProfile here
  /// is an IList.
  /// </summary>
  public class UpdateUserProfileRequestDto
  {
    public IList<BucketProfileRequestDto> BucketProfile { get; set; }
    public Boolean IsMultisiteCenter { get; set; }
    public IList<ProfileFormDto> ProfileForms { get; set; }
    public System.Func<UpdateBucketByProfileRequestDto, IDbTransaction, Boolean> UpdateBucketByProfile { get; set; }
    public UserProfileDto UserProfile { get; set; }
  } // UpdateUserProfileRequestDto
}
