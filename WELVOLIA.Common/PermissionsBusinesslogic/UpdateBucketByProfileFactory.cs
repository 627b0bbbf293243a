/*
 * Converts a permissions-layer bucket update request into the buckets-layer request of the same
 * name and passes it, with the caller's transaction, to the buckets business logic. The add and
 * update user profile factories use this method as their UpdateBucketByProfile callback.
 */
using System.Collections.Generic;
using Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos;
using Bralavia.Buckets.Application.Controllers;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos;

namespace WELVOLIA.Common.PermissionsBusinesslogic
{
  /// <summary>
  /// This class has the reponsability to create update bucket by profile factory
  /// </summary>
  public static class UpdateBucketByProfileFactory
  {
    /// <summary>
    /// Method to update bucket by profile
    /// </summary>
    /// <param name="request">Resquest from bralavia basic</param>
    /// <param name="transaction">Database transaction</param>
    public static bool UpdateBucketByProfile(Bralavia.Permissions.Application.BusinessLayer.Manager.Dtos.UpdateBucketByProfileRequestDto request, System.Data.IDbTransaction transaction)
    {
      var controller = new BucketsController(Log.GetLogger());

      // The two request types share a name but live in different namespaces, so full names are
      // used.
      var convertedData = new Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos.UpdateBucketByProfileRequestDto
      {
        ProfileId = request.ProfileId,
        ListBucketProfile = new List<Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos.BucketProfileRequestDto>()
      };

      // A null ListBucketProfile throws here; an empty one sends an update with no buckets.
      foreach (var dataOld in request.ListBucketProfile)
      {
        // Each converted entry gets the request's ProfileId, so all buckets are tied to the one
        // profile being updated.
        convertedData.ListBucketProfile.Add(new Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos.BucketProfileRequestDto
        {
          BucketId = dataOld.BucketId,
          BucketName = dataOld.BucketName,
          BucketType = dataOld.BucketType,
          Enabled = dataOld.Enabled,
          LimitByDay = dataOld.LimitByDay,
          LimitByPlayer = dataOld.LimitByPlayer,
          PermissionAdd = dataOld.PermissionAdd,
          PermissionSet = dataOld.PermissionSet,
          PermissionSubtract = dataOld.PermissionSubtract,
          ProfileId = request.ProfileId
        });
      }

      // Returns the buckets layer's result unchanged.
      return controller.BucketsBusinessLogic.UpdateBucketByProfile(convertedData, transaction);
    }
  }
}
