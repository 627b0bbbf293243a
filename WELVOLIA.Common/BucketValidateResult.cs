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

    public const Int32 OK = 0; // the Position of a result whose levels all passed
  }
}
