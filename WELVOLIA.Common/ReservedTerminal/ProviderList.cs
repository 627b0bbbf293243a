/*
 * Wrapper holding terminal IDs as an array so they can be serialized.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  public class ProviderList
  {
    public int[] Terminals { get; set; }
  }
}
