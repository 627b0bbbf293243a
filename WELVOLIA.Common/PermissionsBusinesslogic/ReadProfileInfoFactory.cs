/*
 * Builds the request for reading a profile's information. It attaches the multisite flag and a
 * callback that fetches the profile's buckets through the buckets controller and copies them into
 * permission DTOs.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.PermissionsBusinesslogic
{
  /// <summary>
  /// Factory to create request to read profile information.
  /// </summary>
  public static class ReadProfileInfoFactory
  {
    public static ReadProfileInfoRequestDto Create(int profileId)
    {
      var request = new ReadProfileInfoRequestDto
      {
        ProfileId = profileId,
        IsMultisiteCenter = WELVOLIA.CommonA.Misc.IsMultisiteCenter(),
        GetBucketsByProfile = GetBucketsByProfile
      };

      return request;
    }

    /// <summary>
    /// Passes the caller's transaction straight to the buckets query. A new controller is created
    /// on each call, and a profile with no buckets gives an empty list.
    /// </summary>
    private static IList<BucketProfileDto> GetBucketsByProfile(int profileId, System.Data.IDbTransaction transaction)
    {
      var controller = new BucketsController(Log.GetLogger());

      var buckets = controller.BucketsBusinessLogic.GetBucketsByProfile(profileId, transaction);

      var convertedData = new List<BucketProfileDto>();

      foreach (var data in buckets)
      {
        // Copies the ten fields one by one, so a field added to either DTO must be added here too.
        convertedData.Add(new BucketProfileDto
        {
          BucketId = data.BucketId,
          BucketName = data.BucketName,
          BucketType = data.BucketType,
          Enabled = data.Enabled,
          LimitByDay = data.LimitByDay,
          LimitByPlayer = data.LimitByPlayer,
          PermissionAdd = data.PermissionAdd,
          PermissionSet = data.PermissionSet,
          PermissionSubtract = data.PermissionSubtract,
          ProfileId = data.ProfileId
        });
      }

      return convertedData;
    }
  }
}
