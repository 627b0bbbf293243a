/*
 * Finds the first item in a BindingList whose named property equals a value, using Object.Equals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class BindingListExtensions
  {
    public static T Find<T>(this BindingList<T> List, String PropertyName, Object ValueToFind)
    {
      // A null search value, an unknown property or no match all return default(T).
      if (ValueToFind == null)
      {
        return default(T);
      } // if

      Type type = typeof(T);

      // The name is matched without regard to case; the descriptor's own spelling is then used for
      // the reflection lookup.
      PropertyDescriptor property = TypeDescriptor.GetProperties(type).Find(PropertyName, true);
      if (property == null)
      {
        return default(T);
      } // if

      var targetProperty = type.GetProperty(property.Name);

      for (int i = 0; i < List.Count; i++)
      {
        T Item = List[i];
        if (Object.Equals(targetProperty.GetValue(Item, null), ValueToFind))
        {
          return Item;
        } // if
      } // for

      return default(T);
    } // Find
  } // BindingListExtensions
} // WELVOLIA.Common.Utilities.Extensions
