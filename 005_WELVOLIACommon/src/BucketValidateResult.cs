/*
 * The outcome of one level check: its failure type and the reported level index.
 */
namespace WELVOLIA.Common
{
  public class BucketValidateResult
  {
    public BucketValidateType ValidateType { get; set; }

    public int Position { get; set; }
  }
}
