/*
 * An empty subclass of NLS that adds nothing to the inherited Label.
 */
namespace WELVOLIA.Common.GenericReport
{
  public class NLS10 : NLS
  {
  }
}
