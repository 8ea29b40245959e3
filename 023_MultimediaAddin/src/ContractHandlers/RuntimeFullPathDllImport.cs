using System;
using System.Linq;
using System.Reflection.Emit;
using System.Reflection;
using System.Runtime.InteropServices;

namespace MultimediaAddin.ContractHandlers
{
    /// <summary>
    /// Helper class for DllImport of managed C# wrappers with full path,
    /// for COM interop with WinRT/.Net
    /// Reference: https://stackoverflow.com/a/37326036
    /// </summary>
    public class RuntimeFullPathDllImport<T> where T : class
    {
        /// <summary>
        /// Holds the emitted type so the generated P/Invoke method stays reachable for as long as
        /// this instance lives.
        /// </summary>
        private Type _dynamicType;

        /// <summary>
        /// Private full path dllimport of native method using a generic delegate type
        /// </summary>
        /// <param name="fullPath">The full path to the dll containing the native method</param>
        /// <param name="method">The native method</param>
        /// <returns>The native method as a "dynamic" .Net method</returns>
        private RuntimeFullPathDllImport(string fullPath, T method)
        {
            // T must be a delegate type because the result is built with Delegate.CreateDelegate;
            // any other reference type is rejected before any type is emitted.
            if (!typeof(T).IsSubclassOf(typeof(Delegate)))
                throw new InvalidOperationException(typeof(T).Name + " is not a delegate type");

            if (string.IsNullOrWhiteSpace(fullPath))
                throw new ArgumentNullException($"{nameof(fullPath)} cannot be null or empty");
            if (method == null)
                throw new ArgumentNullException($"{nameof(method)} cannot be null");

            // The passed delegate must point straight at an extern method; its signature,
            // attributes and impl flags are copied onto the emitted method.
            MethodInfo preDefinedMethod = (method as Delegate).GetMethodInfo();
            // Both flags are required: a static method whose body is a P/Invoke stub. A lambda or
            // instance method wrapped in T fails here.
            if ((preDefinedMethod.Attributes & MethodAttributes.Static) != MethodAttributes.Static ||
                (preDefinedMethod.Attributes & MethodAttributes.PinvokeImpl) != MethodAttributes.PinvokeImpl)
                throw new ArgumentException($"{nameof(method)} is not Static or PinvokeImpl");

            CustomAttributeData dllImportAttribute = null;
            if (preDefinedMethod.CustomAttributes == null)
                throw new ArgumentException($"{nameof(method)} doesn't have a {nameof(DllImportAttribute)} attribute");

            // Only the attribute's named arguments are read below. The library name in its
            // constructor argument is ignored, because fullPath replaces it.
            dllImportAttribute = preDefinedMethod.CustomAttributes.FirstOrDefault(x => x.AttributeType == typeof(DllImportAttribute));

            if (dllImportAttribute == null)
                throw new ArgumentException($"{nameof(method)} doesn't have a {nameof(DllImportAttribute)} attribute");

            //dynamically create a type to contain the dllimported method
            string guid = Guid.NewGuid().ToString();
            // A new GUID names the assembly, module and type on every call, so repeated imports
            // never clash. Each call also adds one more dynamic assembly, and a Run-only assembly
            // is not unloaded while the AppDomain lives.
            var assemblyName = new AssemblyName();
            assemblyName.Name = guid + "Assembly";
            //The dynamic type is only used in-process and will be collected on process exit - no need to save it.
            var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            var moduleBuilder = assemblyBuilder.DefineDynamicModule(guid + "Module");
            var typeBuilder = moduleBuilder.DefineType(guid + "Type", TypeAttributes.NotPublic);

            // Parameter types and attributes such as In, Out and Optional are copied in order, so
            // the emitted signature matches the extern method exactly.
            var parameterInfoArray = preDefinedMethod.GetParameters();
            int parameterCount = parameterInfoArray.GetLength(0);
            Type[] parameterTypeArray = new Type[parameterCount];
            ParameterAttributes[] parameterAttrArray = new ParameterAttributes[parameterCount];

            for (int i = 0; i < parameterCount; i++)
            {
                parameterTypeArray[i] = parameterInfoArray[i].ParameterType;
                parameterAttrArray[i] = parameterInfoArray[i].Attributes;
            }

            //default values - the .net defaults
            var callingConvention = CallingConvention.Winapi;
            // These match DllImportAttribute's own defaults, so an attribute that leaves a field
            // unset behaves as it would under a normal DllImport.
            var charSet = CharSet.Ansi;
            // Without an explicit EntryPoint, the export is looked up by the managed method name,
            // as DllImport does.
            var entryPoint = preDefinedMethod.Name;

            //we'll override those defaults with any custom values from the attribute
            if (dllImportAttribute.NamedArguments != null)
            {
                // CustomAttributeNamedArgument is a struct, so FirstOrDefault yields default(...)
                // when the argument is absent. The comparison below relies on that sentinel.
                var hasCallingConvention = dllImportAttribute.NamedArguments.FirstOrDefault(x => string.Equals(x.MemberName, "CallingConvention"));
                if (hasCallingConvention != default(CustomAttributeNamedArgument))
                    callingConvention = (CallingConvention)hasCallingConvention.TypedValue.Value;

                var hasCharSet = dllImportAttribute.NamedArguments.FirstOrDefault(x => string.Equals(x.MemberName, "CharSet"));
                if (hasCharSet != default(CustomAttributeNamedArgument))
                    charSet = (CharSet)hasCharSet.TypedValue.Value;

                var hasEntryPoint = dllImportAttribute.NamedArguments.FirstOrDefault(x => string.Equals(x.MemberName, "EntryPoint"));
                if (hasEntryPoint != default(CustomAttributeNamedArgument))
                    entryPoint = (string)hasEntryPoint.TypedValue.Value;
            }

            //define a method (but without the code for that method) - effectively this is the method signature
            MethodBuilder methodBuilder = typeBuilder.DefinePInvokeMethod(
                preDefinedMethod.Name,
                fullPath,
                entryPoint,
                preDefinedMethod.Attributes & ~MethodAttributes.MemberAccessMask | MethodAttributes.Public,
                preDefinedMethod.CallingConvention,
                preDefinedMethod.ReturnType,
                parameterTypeArray,
                callingConvention,
                charSet);

            //apply any attributes defined on the parameters of the partial method definition
            for (int i = 0; i < parameterCount; i++)
               methodBuilder.DefineParameter(i + 1, parameterAttrArray[i], parameterInfoArray[i].Name);

            // This copies flags such as PreserveSig from the extern method; without them, HRESULT
            // returns would be turned into exceptions differently than in the original
            // declaration.
            methodBuilder.SetImplementationFlags(preDefinedMethod.GetMethodImplementationFlags());

            // CreateType finalizes the type, so all parameters and flags must be defined before
            // this call.
            _dynamicType = typeBuilder.CreateType();
            if (_dynamicType != null)
                NativeMethod = Delegate.CreateDelegate(typeof(T), _dynamicType?.GetMethod(preDefinedMethod.Name)) as T;

            // This covers both a null type and a signature that CreateDelegate could not bind as
            // T.
            if (NativeMethod == null)
                throw new InvalidOperationException("Cannot create delegate instance of " + typeof(T).Name + ", are the native method signature compatible with the delegate type?");
        }

        /// <summary>
        /// Private dllimport of native method using a generic delegate method
        /// </summary>
        /// <param name="dllImport">A dllimport attribute applied to a delegate</param>
        /// <returns>The address of the native method as a "dynamic" .Net method</returns>
        private RuntimeFullPathDllImport(DllImportAttribute dllImport)
        {
            // This overload builds the signature from T's Invoke method alone, so the delegate
            // type itself describes the native function.
            if (!typeof(T).IsSubclassOf(typeof(Delegate)))
                throw new InvalidOperationException(typeof(T).Name + " is not a delegate type");

            if (dllImport == null)
                throw new ArgumentNullException($"{nameof(dllImport)} cannot be null");

            // Value is the DLL path or name handed to the loader; the export is resolved lazily on
            // the first call, not here.
            if (string.IsNullOrWhiteSpace(dllImport.Value))
                throw new ArgumentException("Value cannot be null or empty");

            // EntryPoint is required here because there is no managed method name to fall back on.
            // It also names the emitted method, which is looked up below by that name.
            if (string.IsNullOrWhiteSpace(dllImport.EntryPoint))
                throw new ArgumentException("EntryPoint cannot be null or empty");

            // Invoke carries the delegate's parameter and return types. It is an instance method,
            // hence the HasThis flags stripped below.
            MethodInfo preDefinedMethod = typeof(T).GetMethod("Invoke");

            //dynamically create a type to contain the dllimported method
            string guid = Guid.NewGuid().ToString();
            var assemblyName = new AssemblyName();
            assemblyName.Name = guid + "Assembly";
            //The dynamic type is only used in-process and will be collected on process exit - no need to save it.
            var assemblyBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            var moduleBuilder = assemblyBuilder.DefineDynamicModule(guid + "Module");
            var typeBuilder = moduleBuilder.DefineType(guid + "Type", TypeAttributes.NotPublic);

            var parameterInfoArray = preDefinedMethod.GetParameters();
            int parameterCount = parameterInfoArray.GetLength(0);
            Type[] parameterTypeArray = new Type[parameterCount];
            ParameterAttributes[] parameterAttrArray = new ParameterAttributes[parameterCount];

            for (int i = 0; i < parameterCount; i++)
            {
                parameterTypeArray[i] = parameterInfoArray[i].ParameterType;
                parameterAttrArray[i] = parameterInfoArray[i].Attributes;
            }

            //we're going to go ahead and include all the dllimport attributes that can be specified
            MethodBuilder methodBuilder = typeBuilder.DefinePInvokeMethod(
                dllImport.EntryPoint, 
                dllImport.Value, dllImport.EntryPoint,
                MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig | MethodAttributes.PinvokeImpl,
                //the generated method is static, so drop the instance flags of the delegate's Invoke method
                preDefinedMethod.CallingConvention & ~(CallingConventions.HasThis | CallingConventions.ExplicitThis), 
                typeof(T).GetMethod("Invoke").ReturnType,
                parameterTypeArray,
                dllImport.CallingConvention,
                dllImport.CharSet);

            //apply any attributes defined on the parameters of the partial method definition
            for (int i = 0; i < parameterCount; i++)
                methodBuilder.DefineParameter(i + 1, parameterAttrArray[i], parameterInfoArray[i].Name);

            // PreserveSig is forced, so native return values reach the caller unchanged and are
            // never converted into exceptions.
            methodBuilder.SetImplementationFlags(MethodImplAttributes.PreserveSig);

            _dynamicType = typeBuilder.CreateType();
            if (_dynamicType != null)
                NativeMethod = Delegate.CreateDelegate(typeof(T), _dynamicType.GetMethod(dllImport.EntryPoint)) as T;

            if (NativeMethod == null)
                throw new InvalidOperationException("Cannot create delegate instance of " + typeof(T).Name + ", does the native method signature compatible with the delegate type?");
        }

        /// <summary>
        /// The native method as a "dynamic" .Net method
        /// </summary>
        private T NativeMethod { get; set; }

        /// <summary>
        /// Create a new .Net method dynamically from a native method with the specified full path, so that it can be called through DllImport.
        /// Useful for creating a COM interop with drivers (e.g. drivers with WinRT wrappers).
        /// </summary>
        /// <param name="fullPath">The full path to the dll containing the native method</param>
        /// <param name="method">The native method</param>
        /// <returns>The native method as a "dynamic" .Net method</returns>
        public static T CreatePInvokeMethod(string fullPath, T method)
        {
            // The instance is thrown away; only the delegate is returned, and that delegate keeps
            // the emitted method alive.
            var runtimeFullPathDllImport = new RuntimeFullPathDllImport<T>(fullPath, method);
            return runtimeFullPathDllImport.NativeMethod;
        }


        /// <summary>
        /// Create a new .Net method dynamically from a delegate bound to a dll to the constructor dllimport attribute properties, so that it can be called through DllImport.
        /// Useful for creating a COM interop with drivers (e.g. drivers with WinRT wrappers).
        /// </summary>
        /// <param name="dllImport">A dllimport attribute applied to a delegate</param>
        /// <returns>The address of the native method as a "dynamic" .Net method</returns>
        public static T CreatePInvokeMethod(DllImportAttribute dllImport)
        {
            var runtimeFullPathDllImport = new RuntimeFullPathDllImport<T>(dllImport);
            return runtimeFullPathDllImport.NativeMethod;
        }
    }
}
