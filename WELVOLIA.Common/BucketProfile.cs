/*
 * Holds one profile's permissions and limits for one bucket. The two-argument constructor reads
 * the bucket's name, enabled flag and type from the database, then sets every permission to true
 * and both limits to zero. Equals compares all ten fields, and Audit turns the permissions and
 * limits into a localized audit text.
 */
using System;
using Bralavia.Constants.Legacy.Buckets;
using Bralavia.Database;

namespace WELVOLIA.Common
{

  public class BucketProfile
  {
    public BucketId BucketId;
    public String BucketName;
    public BucketType BucketType;
    public Boolean Enabled;
    public Int64 ProfileId;
    public Boolean PermissionAdd;
    public Boolean PermissionSet;
    public Boolean PermissionSubtract;
    public Decimal LimitByDay;
    public Decimal LimitByPlayer;

    /// <summary>
    /// Only the id and type are set here, so BucketName stays null, the flags false and the limits
    /// zero until a caller fills them.
    /// </summary>
    public BucketProfile()
    {
      BucketId = BucketId.None;
      BucketType = default(BucketType);
    }

    public BucketProfile(BucketId IdBucket, Int64 IdProfile)
    {
      BucketId = IdBucket;
      // The transaction exists only for this lookup and is disposed before the defaults below are
      // assigned.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        Buckets.GetBucketInfo(IdBucket, out BucketName, out Enabled, out BucketType, _db_trx.SqlTransaction);
      }
      ProfileId = IdProfile;
      PermissionAdd = true;
      PermissionSet = true;
      PermissionSubtract = true;
      // A limit of zero is what Audit reports as unlimited.
      LimitByDay = 0;
      LimitByPlayer = 0;
    }

    #region Equals

    /// <summary>
    /// Equal method
    /// </summary>
    /// <param name="bp"></param>
    /// <returns></returns>
    public Boolean Equals(BucketProfile bp)
    {
      // If parameter is null return false.
      if ((Object)bp == null || !this.GetType().Equals(bp.GetType()))
      {
        // The GetType check means an instance of a derived class never equals a plain
        // BucketProfile, even when every field matches.
        return false;
      }

      return (this.BucketId == bp.BucketId
        && this.BucketName == bp.BucketName
        && this.BucketType == bp.BucketType
        && this.Enabled == bp.Enabled
        && this.ProfileId == bp.ProfileId
        && this.PermissionAdd == bp.PermissionAdd
        && this.PermissionSet == bp.PermissionSet
        && this.PermissionSubtract == bp.PermissionSubtract
        && this.LimitByDay == bp.LimitByDay
        && this.LimitByPlayer == bp.LimitByPlayer);
    }
    #endregion

    /// <summary>
    /// Audit for bucket profile configuration
    /// </summary>
    /// <returns></returns>
    public String Audit()
    {
      // The arguments fill the resource template in this order: add, set, subtract, daily limit,
      // per-player limit. For example, a points bucket with LimitByDay 0 and LimitByPlayer 12.7
      // gives the unlimited text and then "12", because the Int64 cast truncates; currency buckets
      // are formatted through Currency instead.
      return String.Format(Resource.String("STR_AUDIT_BUCKET_PROFILE"),
        PermissionAdd ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"),
        PermissionSet ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"),
        PermissionSubtract ? Resource.String("STR_FORMAT_GENERAL_BUTTONS_YES") : Resource.String("STR_FORMAT_GENERAL_BUTTONS_NO"),
        (LimitByDay == 0) ? Resource.String("STR_AUDIT_BUCKET_PROFILE_UNLIMITED") : (Buckets.GetBucketUnits(BucketType) == BucketUnits.Currency) ? ((Currency)LimitByDay).ToString() : ((Int64)LimitByDay).ToString(),
        (LimitByPlayer == 0) ? Resource.String("STR_AUDIT_BUCKET_PROFILE_UNLIMITED") : (Buckets.GetBucketUnits(BucketType) == BucketUnits.Currency) ? ((Currency)LimitByPlayer).ToString() : ((Int64)LimitByPlayer).ToString()
        );
    } // Audit
  }//BucketProfile
}
