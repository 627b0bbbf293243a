/*
 * Builds a BucketValidateResult from a position and a validation type; every level check uses it.
 */
namespace WELVOLIA.Common
{
  public class BucketValidateResultFactory
  {
    public static BucketValidateResult Create(int position, BucketValidateType validateType)
    {
      return new BucketValidateResult
      {
        Position = position,
        ValidateType = validateType
      };
    }
  }
}
