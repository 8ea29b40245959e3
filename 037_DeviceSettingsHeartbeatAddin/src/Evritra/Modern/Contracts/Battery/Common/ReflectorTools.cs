using System;
using System.Reflection;

namespace Evritra.Modern.Contracts.Battery.Common
{
    public static class ReflectorTools
    {

        public static void InitializeObjectStrings(object obj)
        {
            var fields = obj.GetType().GetRuntimeFields();

            foreach (var field in fields)
            {
                // Initialize fields of type string
                if (field.IsStatic == false && field.IsLiteral == false && field.FieldType == typeof(string))
                    field.SetValue(obj, string.Empty);
            }
        }

        public static void IntializeObjectProperties(object obj)
        {
            /// initialize all properties in a class
            /// key : otherwise the getters are triggered when msgpack creates a reply, causing null reference
            Type type = obj.GetType();
            var properties = type.GetRuntimeProperties();


            foreach (var property in properties)
            {
                if (property.SetMethod!=null)
                {
                    var newObject = Activator.CreateInstance(property.PropertyType);
                    property.SetValue(obj, newObject, null);
                }

            }
        }

        public static void IntializeObjectFields(object obj)
        {
            /// initialize all fields in a class
            /// key : otherwise the getters are triggered when msgpack creates a reply, causing null reference
            Type type = obj.GetType();
            var fields = type.GetRuntimeFields();


            foreach (var field in fields)
            {
                // Initialize non-literals that are non static
                if (field.IsLiteral == false && field.IsStatic == false)
                {
                    var newObject = Activator.CreateInstance(field.FieldType);
                    field.SetValue(obj, newObject);
                }
            }
        }
    }
}
