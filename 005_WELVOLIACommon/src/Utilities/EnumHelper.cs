/*
 * Builds lookup tables for an enum type from each member's resource description, which
 * GetDescriptionResource gives and which falls back to the member's number when the member has no
 * attribute. ToList returns KeyValuePair items as a non-generic IList. The ToDictionary overloads
 * key by the upper-cased description for reverse lookup, and ToDictionary2 keys by the value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Utilities
{
  public static class EnumHelper
  {
    public static IList ToList<T>() where T : IConvertible
    {
      List<KeyValuePair<Enum, String>> list = new List<KeyValuePair<Enum, String>>();

      foreach (Enum item in Enum.GetValues(typeof(T)))
      {
        list.Add(new KeyValuePair<Enum, string>(item, item.GetDescriptionResource()));
      }
      return list;
    }

    public static Dictionary<String, Enum> ToDictionary<T>() where T : IConvertible
    {
      Dictionary<String, Enum> dictionary = new Dictionary<String, Enum>();

      foreach (Enum item in Enum.GetValues(typeof(T)))
      {
        // Dictionary.Add throws when two members end up with the same upper-cased description,
        // including enum values that alias the same number.
        dictionary.Add(item.GetDescriptionResource().ToUpperInvariant(), item);
      }
      return dictionary;
    }

    public static Dictionary<String, Enum> ToDictionary(Type targetType)
    {
      Dictionary<String, Enum> dictionary = new Dictionary<String, Enum>();

      foreach (Enum item in Enum.GetValues(targetType))
      {
        dictionary.Add(item.GetDescriptionResource().ToUpperInvariant(), item);
      }
      return dictionary;
    }

    public static Dictionary<Enum, String> ToDictionary2<T>() where T : IConvertible
    {
      Dictionary<Enum, String> dictionary = new Dictionary<Enum, String>();

      foreach (Enum item in Enum.GetValues(typeof(T)))
      {
        dictionary.Add(item, item.GetDescriptionResource());
      }
      return dictionary;
    }
  }
}
