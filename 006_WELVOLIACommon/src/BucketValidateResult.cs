using System;

using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  /// <summary>
  /// A ValidateType of IsValid means all levels passed, and Position is then 0.
  /// </summary>
  public class BucketValidateResult
  {
    public Bralavia.Constants.Legacy.Buckets.BucketValidateType ValidateType { get; set; }

    public Int32 Position { get; set; }
  }
}
