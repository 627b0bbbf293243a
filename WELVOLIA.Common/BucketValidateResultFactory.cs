/*
 * Pairs a level position with a validation outcome for both pass and failure results.
 */
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  public class BucketValidateResultFactory
  {
    public static BucketValidateResult Create(int position, Bralavia.Constants.Legacy.Buckets.BucketValidateType validateType)
    {
      return new BucketValidateResult()
      {
        Position = position,
        ValidateType = validateType
      };
    }
  }
}
