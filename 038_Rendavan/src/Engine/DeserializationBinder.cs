using System;
using System.Runtime.Serialization;

namespace Rendavan.Engine
{
    /// <summary>
    /// Binds the type names stored in the legacy .ser databases to the types of this assembly,
    /// whatever assembly name and version wrote them.
    /// </summary>
    public sealed class DeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return typeof(DeserializationBinder).Assembly.GetType(typeName)
                ?? Type.GetType(typeName + ", " + assemblyName)
                ?? Type.GetType(typeName);
        }
    }
}
