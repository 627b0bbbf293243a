/*
 * Copies an int list element by element into the Terminals array of a new ProviderList. A null
 * list leaves Terminals unassigned, and an empty list gives a zero-length array.
 */
using System.Collections.Generic;
namespace WELVOLIA.Common.ReservedTerminal
{
  internal class ProviderListFactory : object
  {
    internal static ProviderList Create(IList<int> list)
    {
      ProviderList result = new ProviderList();

      if (list != null)
      {
        result.Terminals = new int[list.Count];

        for (int i = 0; i < result.Terminals.Length; i++)
        {
          result.Terminals[i] = list[i];
        }
      }

      return result;
    }
  }
}
