/*
 * Reads the DescriptionResource text of an enum member, falling back to the member's numeric value
 * as a string.
 */
using System;
using System.Reflection;
using WELVOLIA.Common.Utilities.Attributes.Enums;
using WELVOLIA.Common.Utilities.Extensions;

namespace WELVOLIA.Common.Utilities.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// The "D" format gives the underlying number, for example "2" for a member with value 2.
        /// </summary>
        public static String ToValueString(this Enum value)
        {
            return value.ToString("D");
        }

        public static String GetDescriptionResource(this Enum value)
        {
            Attribute _description_attr;
            try
            {
                // Enum.GetName returns null for a value with no named member, such as an
                // out-of-range cast, and GetField then throws. The catch turns that into the
                // numeric fallback, so (SomeEnum)99 yields "99".
                _description_attr = Attribute.GetCustomAttribute(GetMemberInfo(value), typeof(DescriptionResourceAttribute));
            }
            catch
            {
                _description_attr = null;
            }

            if (_description_attr == null)
            {
                return value.ToValueString();
            }

            return ((DescriptionResourceAttribute)_description_attr).Description;
        }

        private static MemberInfo GetMemberInfo(Enum value)
        {
            Type _type;

            _type = value.GetType();

            return _type.GetField(Enum.GetName(_type, value));
        }
    }
}
