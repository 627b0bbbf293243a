using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.Jackpot
{
  // JackpotListExtensions: Clone of the item lists that the jackpot lists copy (each item cloned, as
  // ExtensionMethods.Clone copies a list of player level icons).
  public static class JackpotListExtensions
  {
    public static List<JackpotAwardFilterFlag> Clone(this List<JackpotAwardFilterFlag> Items)
    {
      return Items.ConvertAll(_item => _item.Clone());
    } // Clone

    public static List<JackpotViewerItem> Clone(this List<JackpotViewerItem> Items)
    {
      return Items.ConvertAll(_item => _item.Clone());
    } // Clone

    public static List<JackpotViewerTerminalItem> Clone(this List<JackpotViewerTerminalItem> Items)
    {
      return Items.ConvertAll(_item => _item.Clone());
    } // Clone
  } // JackpotListExtensions
}
