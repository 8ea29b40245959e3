using System;
using System.Collections.Concurrent;

namespace GenericMessagingAddin.Shared.Utilities.Patterns.Ioc
{
    /// <summary>
    /// Process-wide registry of service instances keyed by the interface they are asked for.
    /// A later registration of the same interface replaces the earlier one.
    /// </summary>
    public class InstanceContainer
    {
        private static readonly Lazy<InstanceContainer> Instance = new Lazy<InstanceContainer>(() => new InstanceContainer());

        private readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();

        private InstanceContainer()
        {
        }

        public static InstanceContainer GetInstance()
        {
            return Instance.Value;
        }

        public void RegisterInstance<T>(T instance)
        {
            _instances[typeof(T)] = instance;
        }

        public T Resolve<T>()
        {
            if (_instances.TryGetValue(typeof(T), out object instance))
            {
                return (T)instance;
            }
            throw new InvalidOperationException($"No instance registered for {typeof(T).FullName}");
        }
    }
}
