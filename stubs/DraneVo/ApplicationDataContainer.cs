// Stand-in for the Windows Runtime type Windows.Storage.ApplicationDataContainer (Windows only), used by 028_DraneVo.
// A tree of named containers of values, kept in memory and saved as JSON to the app's settings file after each change.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Windows.Storage
{
    public sealed class ApplicationDataContainer
    {
        private readonly Action _save;
        private readonly Dictionary<string, ApplicationDataContainer> _containers = new Dictionary<string, ApplicationDataContainer>();

        internal ApplicationDataContainer(string name, Action save)
        {
            Name = name;
            _save = save;
            Values = new SavedValues(save);
        }

        public string Name { get; }

        public IDictionary<string, object> Values { get; }

        public IReadOnlyDictionary<string, ApplicationDataContainer> Containers => _containers;

        public ApplicationDataContainer CreateContainer(string name, ApplicationDataCreateDisposition disposition)
        {
            if (_containers.TryGetValue(name, out var container))
            {
                return container;
            }
            if (disposition == ApplicationDataCreateDisposition.Existing)
            {
                throw new KeyNotFoundException("No container named " + name);
            }
            container = new ApplicationDataContainer(name, _save);
            _containers[name] = container;
            _save();
            return container;
        }

        public void DeleteContainer(string name)
        {
            _containers.Remove(name);
            _save();
        }

        internal JObject ToJson()
        {
            var values = new JObject();
            foreach (var pair in Values)
            {
                values[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            }
            var containers = new JObject();
            foreach (var pair in _containers)
            {
                containers[pair.Key] = pair.Value.ToJson();
            }
            return new JObject { ["values"] = values, ["containers"] = containers };
        }

        internal void Load(JObject json)
        {
            foreach (var property in (json["values"] as JObject)?.Properties() ?? new JProperty[0])
            {
                ((SavedValues)Values).Load(property.Name, (property.Value as JValue)?.Value);
            }
            foreach (var property in (json["containers"] as JObject)?.Properties() ?? new JProperty[0])
            {
                var container = new ApplicationDataContainer(property.Name, _save);
                container.Load((JObject)property.Value);
                _containers[property.Name] = container;
            }
        }

        private sealed class SavedValues : Dictionary<string, object>, IDictionary<string, object>
        {
            private readonly Action _save;

            public SavedValues(Action save) { _save = save; }

            public void Load(string key, object value) => base[key] = value;

            object IDictionary<string, object>.this[string key]
            {
                get => base[key];
                set { base[key] = value; _save(); }
            }

            bool IDictionary<string, object>.Remove(string key)
            {
                bool removed = Remove(key);
                _save();
                return removed;
            }
        }
    }
}
