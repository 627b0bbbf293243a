/*
 * Copies an integer list into a new ProviderList's array, keeping order; a null list yields a
 * ProviderList whose Terminals stays null, and an empty list yields an empty array.
 */
using System.Collections.Generic;

namespace WELVOLIA.Common.ReservedTerminal
{
  internal class ProviderListFactory
  {
    internal static ProviderList Create(IList<int> list)
    {
      ProviderList _result;

      _result = new ProviderList();

      if (list != null)
      {
        _result.Terminals = new int[list.Count];

        for (int i = 0; i < _result.Terminals.Length; i++)
        {
          _result.Terminals[i] = list[i];
        }
      }

      return _result;
    }
  }
}
