using System;
using System.Collections.Generic;

namespace WELVOLIA.Common.Entities.General
{
  /// <summary>
  /// Helper of Selectable Options
  /// </summary>
  public static class SelectableOptionHelper
  {
    /// <summary>
    /// Find an instance with id = ItemId in List.
    /// If the instance does not exist, create a new instance of type TU and set with ItemId and BlankValue.
    /// </summary>
    /// <typeparam name="TU">List Type</typeparam>
    /// <param name="List">List</param>
    /// <param name="ItemId">ItemId</param>
    /// <param name="BlankValue">Name of new instance.</param>
    /// <returns></returns>
    public static TU GetSelectableOption<TU>(List<TU> List, Int32 ItemId, String BlankValue) where TU : ISelectableOption, new()
    {
      var selectOption = new TU
      {
        Id = ItemId,
        Name = BlankValue
      };

      if (List == null || List.Count == 0)
      {
        return selectOption;
      }

      // The first item works as the default entry: any id not greater than its id returns it.
      if (ItemId > List[0].Id)
      {
        List<TU> items = List.FindAll(x => x.Id == ItemId);
        // When the id is missing or appears more than once, a new option is built from ItemId and
        // BlankValue.
        if (items.Count == 1)
        {
          return items[0];
        }

        return selectOption;
      }

      return List[0];
    }
  }
}
