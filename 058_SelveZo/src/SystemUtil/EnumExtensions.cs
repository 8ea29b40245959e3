/*
 * Turns an enum value into display text: the EnumDisplayAttribute text on its member if present,
 * otherwise the member name, otherwise "Unknown".
 */
using System;
using System.Linq;

namespace SelveZo.SystemUtil
{
    public static class EnumExtensions
    {
        public const string UnknownExtension = "Unknown";

        public static string Display(this Enum t)
        {
            Type type = t.GetType();
            string name = Enum.GetName(type, t);

            if (name != null)
            {
                System.Reflection.FieldInfo fieldInfo = type.GetField(name);

                return (fieldInfo?.GetCustomAttributes(false)?.FirstOrDefault(p => p is EnumDisplayAttribute) as EnumDisplayAttribute)?.Display ?? name;
            }

            // Reached for numeric values cast to an enum that match no member, such as a two-byte
            // code that CheckImageExt reads but FileExtension does not define.
            return UnknownExtension;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EnumDisplayAttribute : Attribute
    {
        public EnumDisplayAttribute(string displayStr)
        {
            Display = displayStr;
        }

        public string Display { get; private set; }
    }
}
