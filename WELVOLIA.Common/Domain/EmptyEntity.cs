/*
 * Concrete BaseEntity adding no members; instances start with Id -1.
 */
namespace WELVOLIA.Common.Domain
{
  public class EmptyEntity : BaseEntity
  {
  }
}
