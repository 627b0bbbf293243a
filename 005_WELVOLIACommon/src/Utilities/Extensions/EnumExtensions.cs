/*
 * Turns enum values into text: ToValueString gives the number ("D" format, e.g. 3 → "3"), and
 * GetDescriptionResource gives the DescriptionResourceAttribute text or falls back to that number.
 */
using System;
using System.Reflection;
using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Utilities.Extensions
{
  public static class EnumExtensions
  {

    public static String ToValueString(this Enum value)
    {
      return value.ToString("D");
    }

    public static String GetDescriptionResource(this Enum value)
    {
      Attribute attribute = null;
      try
      {
        // For a value with no defined name, such as a flag combination, GetName returns null and
        // GetField throws; the catch then leads to the numeric fallback.
        attribute = Attribute.GetCustomAttribute(GetMemberInfo(value), typeof(DescriptionResourceAttribute));
      }
      catch
      {
        attribute = null;
      }

      if (attribute == null)
      {
        return value.ToValueString();
      }

      return ((DescriptionResourceAttribute)attribute).Description;
    }

    #region Helpers

    private static MemberInfo GetMemberInfo(Enum value)
    {
      return value.GetType().GetField(Enum.GetName(value.GetType(), value));
    }

    #endregion

  }
}
