/*
 * Extension method that returns the text of an enum value's Description attribute, falls back to
 * the value's ToString, and returns an empty string for null.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace GestureMuteAlert.Utils
{
    public static class EnumExtensions
    {
        public static string GetDescription(this Enum value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            Type type = value.GetType();
            string name = Enum.GetName(type, value);
            // GetName returns null for a value that matches no defined member, such as a number
            // cast to the enum or combined flags, so ToString is used instead.
            if (name == null)
            {
                return value.ToString();
            }

            FieldInfo field = type.GetField(name);
            if (field == null)
            {
                return value.ToString();
            }

            DescriptionAttribute attr = field.GetCustomAttribute<DescriptionAttribute>();
            return attr?.Description ?? value.ToString();
        }
    }
}
