// Description: Get the Computer Alias from DB

using System;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;

namespace WELVOLIA.Common
{
  public static class Computer
  {
    //------------------------------------------------------------------------------
    // PURPOSE: Get the Computer Alias from the DB or the ComputerName passed becomes
    //          the Computer Alias in the Cashier
    //
    //  PARAMS:
    //      - INPUT:
    //          - ComputerName
    //
    // RETURNS:
    //      - NewAlias

    public static string ShortAlias(String ComputerName)
    {
      String _new_alias;

      // If ComputerName is empty, return ComputerName
      if (String.IsNullOrEmpty(ComputerName))
      {
        // Null or empty input is returned as it came, without a parameter lookup.
        return ComputerName;
      }

      // The lookup key is the upper-cased computer name within the "$$ALIAS$$" group.
      _new_alias = GeneralParam.Value("$$ALIAS$$.CASHIER", ComputerName.ToUpper());
      // A missing alias, or one equal to the name apart from case, falls back to the original
      // name.
      if (String.IsNullOrEmpty(_new_alias) || String.Compare(_new_alias, ComputerName, StringComparison.InvariantCultureIgnoreCase) == 0)
      {
        _new_alias = ComputerName;
      }

      return _new_alias;
    } // ShortAlias

    /// <summary>
    /// Appends the real name when an alias exists, for example "CAJA1 [PC-042]".
    /// </summary>
    public static string Alias(String computerName)
    {
      String _alias = ShortAlias(computerName);
      if (_alias != computerName)
      {
        _alias += " [" + computerName + "]";
      }

      return _alias;
    } // Alias
  } // Computer
}
