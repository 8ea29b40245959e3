/*
 * Stores plain objects as instances of a WMI class named after the entity type, in one fixed
 * namespace, and reads them back. Reflection decides which properties become class properties: the
 * one marked [Key] becomes the WMI key and any marked [Ignore] are skipped. One lazy scan finds
 * both, shared by the key and ignore lookups. Saving needs the class to exist, which CreateClass
 * ensures; saves build an instance from the class and Put it, and queries use WQL and convert each
 * returned object into a new T. Array properties are stored as embedded objects of the element
 * type's class and converted recursively through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using Evritra.VantageService.Utilities.LogUtil;

namespace Rendavan.WMI
{
    /// <summary>
    /// Generic repository mapping public properties of T onto a management class of the same name
    /// in the root\Evritra namespace; T needs a public parameterless constructor because reads build
    /// entities with new T().
    /// </summary>
    public class CrudWMIRepository<T> where T : new()
    {
        /// <summary>
        /// wmi class location
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Empty until InitPropertyAttribute runs. If T has no [Key] property it stays empty, and
        /// every read of KeyPropertyName scans the properties again.
        /// </summary>
        private string _keyPropertyName = string.Empty;
        private string KeyPropertyName
        {
            get
            {
                if (string.IsNullOrEmpty(_keyPropertyName))
                {
                    InitPropertyAttribute();
                }
                return _keyPropertyName;
            }
        }
        /// <summary>
        /// Null until the first scan. The scan allocates a fresh set before filling it, so the set
        /// is non-null afterwards even when no property is ignored.
        /// </summary>
        private HashSet<string> _ignorePropertyNames;
        private HashSet<string> IgnorePropertyNames
        {
            get
            {
                if (_ignorePropertyNames == null)
                {
                    InitPropertyAttribute();
                }
                return _ignorePropertyNames;
            }
        }
        public CrudWMIRepository()
        {
            // Only T's simple name is appended to the namespace, without its own namespace; a type
            // Ns.DockInfo maps to the class DockInfo.
            _path = @"root\Evritra:" + typeof(T).Name;
        }

        /// <summary>
        /// create wmi class
        /// </summary>
        public bool CreateClass()
        {
            // Only a missing class is built. An existing class is left as it is, even if T has
            // gained or lost properties, and that case also returns true.
            if (!ExistClass())
            {
                // An empty class path with null options gives a new, unsaved class in the
                // namespace. Setting __CLASS names it, and the Put at the end writes the
                // definition.
                using (ManagementClass classes = new ManagementClass(@"root\Evritra", string.Empty, null))
                try
                {
                    classes["__CLASS"] = typeof(T).Name;
                    // The group name and class id qualifiers both reuse the type name. Each stored
                    // property also gets the SMS_Report qualifier below.
                    classes.Qualifiers.Add("SMS_Report", true);
                    classes.Qualifiers.Add("SMS_Group_Name", typeof(T).Name);
                    classes.Qualifiers.Add("SMS_Class_Id", typeof(T).Name);

                    var properties = from property in typeof(T).GetRuntimeProperties()
                                     select property;
                    foreach (var property in properties)
                    {
                        if (IgnorePropertyNames.Contains(property.Name))
                        {
                            continue;
                        }
                        // Only three CIM types are used: exact bool becomes Boolean, any array
                        // type becomes an array of embedded objects, and everything else,
                        // including bool? and numbers, becomes String. The two converters below
                        // depend on this mapping; for example, bool? is written as text and read
                        // back with bool.Parse.
                        if (property.PropertyType == typeof(bool))
                        {
                            classes.Properties.Add(property.Name, CimType.Boolean, false);
                        }
                        else if (property.PropertyType.BaseType == typeof(Array))
                        {
                            classes.Properties.Add(property.Name, CimType.Object, true);
                        }
                        else
                        {
                            classes.Properties.Add(property.Name, CimType.String, false);
                        }
                        // The attribute scan has already run through IgnorePropertyNames above, so
                        // this only compares names. The Key qualifier is what SearchById's filter
                        // relies on.
                        if (property.Name.Equals(KeyPropertyName))
                        {
                            classes.Properties[property.Name].Qualifiers.Add("Key", true);
                        }
                        classes.Properties[property.Name].Qualifiers.Add("SMS_Report", true);
                    }
                    classes.Put();
                }
                catch (Exception e)
                {
                    // Put is the last step, so a failure anywhere earlier leaves no partly built
                    // class in WMI. The failure is logged and reported as false.
                    LogUtil.Logger.Info($"Fail to create wmi class {typeof(T).Name}");
                    LogUtil.Logger.Info(e.Message);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// delete wmi class
        /// </summary>
        public bool DeleteClass()
        {
            // Instances are removed before the class. DeleteAll logs and swallows its own errors,
            // so a failure there does not stop the class delete attempt.
            DeleteAll();
            using (ManagementClass classes = new ManagementClass(_path))
            try
            {
                classes.Delete();
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to delete wmi class {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return false;
            }
        }

        public bool Save(T t)
        {
            try
            {
                // A fresh class object is bound for each call. Put writes the instance under its
                // key value, so saving an entity whose key already exists overwrites that record;
                // DockWMIManager's update methods rely on this.
                using (ManagementClass classes = new ManagementClass(_path))
                this.ConvertEntityToWMIObject(t, classes).Put();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to save record in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// save list into wmi class in batch
        /// </summary>
        public bool Save(List<T> list)
        {
            try
            {
                // Items are written one at a time with a single class object. An exception stops
                // the loop, leaves the earlier items saved, and returns false; an empty list
                // writes nothing and returns true.
                using (ManagementClass classes = new ManagementClass(_path))
                list.ForEach(t => { this.ConvertEntityToWMIObject(t, classes).Put(); });
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to save records in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// find all records where property = value
        /// </summary>
        public List<T> FindByProperty(string propertyName, string propertyValue)
        {
            // propertyName goes into the WQL text unescaped, so it has to be an existing property
            // name; only the value is escaped. If the search fails, SearchByProperty returns null,
            // GetEnumerator throws, and the catch returns the empty list. An error partway through
            // returns the entities converted so far.
            List<T> list = new List<T>();
            try
            {
                var mos = SearchByProperty(propertyName, propertyValue);
                var e = mos.GetEnumerator();
                ManagementObject mo = null;
                while (e.MoveNext())
                {
                    mo = (ManagementObject)e.Current;
                    T t = ConvertWMIObjectToEntity(mo);
                    list.Add(t);
                }
                return list;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to find {propertyName}={propertyValue} in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return list;
            }
        }

        /// <summary>
        /// find by id(precise match)
        /// </summary>
        public T FindById(string id)
        {
            try
            {
                // SearchById yields null on no match or error, and ConvertWMIObjectToEntity turns
                // null into new T(). This method therefore never returns null: callers detect a
                // miss by an empty key, as DockWMIManager does with DockId.
                var mo = SearchById(id);
                return ConvertWMIObjectToEntity(mo);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to find id={id} in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return new T();
            }
        }
        /// <summary>
        /// find all
        /// </summary>
        public List<T> FindAll()
        {
            List<T> list = new List<T>();
            // If the class does not exist, the query error lands in the catch and an empty list
            // comes back.
            string sql = string.Format("select * from {0}", typeof(T).Name);
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\Evritra", sql))
                {
                    var mos = searcher.Get();
                    if (mos.Count > 0)
                    {
                        var enumerator = mos.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            ManagementObject mo = (ManagementObject)enumerator.Current;
                            T t = ConvertWMIObjectToEntity(mo);
                            list.Add(t);
                        }
                    }
                }
                return list;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to find all records in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return list;
            }
        }
        /// <summary>
        /// delete all records 
        /// </summary>
        public void DeleteAll()
        {
            string sql = string.Format("select * from {0}", typeof(T).Name);
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\Evritra", sql))
                {
                    var mos = searcher.Get();
                    if (mos.Count > 0)
                    {
                        var enumerator = mos.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            ManagementObject mo = (ManagementObject)enumerator.Current;
                            // Each instance is deleted separately. A failure on one stops the rest
                            // and is only logged, and the caller gets no result to check.
                            mo.Delete();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to delete all records in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
            }
        }


        /// <summary>
        /// delete by id
        /// </summary>
        public void DeleteById(string id)
        {
            try
            {
                // A missing id is a no-op, because SearchById logs its own errors and returns
                // null.
                var mos = SearchById(id);
                if (mos != null)
                {
                    mos.Delete();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to delete by id = {id} in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
            }
        }

        public bool ExistsById(string id)
        {
            try
            {
                // True only when a row with this key came back. A query error reads as false, the
                // same as a missing row.
                var mos = SearchById(id);
                if (mos == null)
                {
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to detect if record with id = {id} in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return false;
            }
        }

        /// <summary>
        /// if exists wmi class
        /// </summary>
        private bool ExistClass()
        {
            // Get fetches the class definition. Any exception, not only a missing class, counts as
            // not existing, so CreateClass will then try to build the class.
            using (ManagementClass classes = new ManagementClass(_path))
            try
            {
                classes.Get();
                return true;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to create wmi class {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return false;
            }
        }
        /// <summary>
        /// Backslashes are doubled first and quotes escaped second, so the backslashes added before
        /// quotes are not doubled again: O'Brien becomes O\'Brien and a\b becomes a\\b. The result
        /// is placed inside single quotes in the queries below.
        /// </summary>
        private static string EscapeWqlValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }
        private ManagementObject SearchById(string id)
        {
            // For example, this builds select * from DockInfo where DockId = 'x'. Only the first
            // match is returned; with the filter on the Key property there is at most one.
            string sql = string.Format("select * from {0} where {1} = '{2}'", typeof(T).Name, KeyPropertyName, EscapeWqlValue(id));
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\Evritra", sql))
                {
                    var mos = searcher.Get();
                    if (mos.Count > 0)
                    {
                        var enumerator = mos.GetEnumerator();
                        enumerator.MoveNext();
                        return (ManagementObject)enumerator.Current;
                    }
                }
                return null;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to search record with id = {id} in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return null;
            }
        }
        private ManagementObjectCollection SearchByProperty(string propertyName, string propertyValue)
        {
            // The collection is handed to the caller to enumerate. Errors are logged and give
            // null.
            string sql = string.Format("select * from {0} where {1} = '{2}'", typeof(T).Name, propertyName, EscapeWqlValue(propertyValue));
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\Evritra", sql))
                {
                    return searcher.Get();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info($"Fail to search record with {propertyName} = {propertyValue} in {typeof(T).Name}");
                LogUtil.Logger.Info(e.Message);
                return null;
            }

        }
        private void InitPropertyAttribute()
        {
            // Fills both caches in one pass over T's properties. A property carrying both
            // attributes counts only as the key, and with several [Key] properties the last one
            // visited wins.
            this._ignorePropertyNames = new HashSet<string>();
            var properties = from property in typeof(T).GetRuntimeProperties()
                             select property;
            foreach (var property in properties)
            {
                var keyAttribute = Attribute.GetCustomAttribute(property, typeof(KeyAttribute));
                var ignoreAttribute = Attribute.GetCustomAttribute(property, typeof(IgnoreAttribute));
                if (keyAttribute is KeyAttribute)
                {
                    this._keyPropertyName = property.Name;
                }
                else if (ignoreAttribute is IgnoreAttribute)
                {
                    this._ignorePropertyNames.Add(property.Name);
                }
            }
        }
        /// <summary>
        /// convert ManagementBaseObject to generic entity
        /// </summary>
        public T ConvertWMIObjectToEntity(ManagementBaseObject managementObject)
        {
            // A null object yields a default new T(), which is how FindById reports a miss.
            // Otherwise each property that is not ignored is read from the WMI property of the
            // same name, so the WMI object must have all of them.
            T t = new T();
            if (managementObject != null)
            {
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    if (IgnorePropertyNames.Contains(property.Name))
                    {
                        continue;
                    }
                    if (Type.GetTypeCode(property.PropertyType) == TypeCode.Object
                     && property.PropertyType.BaseType == typeof(Array)
                    )//In this case, the property is an array, convert to array
                    {
                        // The element type is found by stripping [] from the array's full name and
                        // looking it up in the array's assembly; Ns.Item[] gives Ns.Item. A
                        // repository for that type is made by reflection, so the type must meet
                        // the new() constraint or MakeGenericType throws. Its
                        // ConvertWMIObjectToEntity is then called on each embedded object, so
                        // nested arrays recurse the same way.
                        var elementTypeName = property.PropertyType.FullName.Replace("[]", string.Empty);
                        var type = property.PropertyType.Assembly.GetType(elementTypeName);
                        var genericType = typeof(CrudWMIRepository<>).MakeGenericType(type);
                        var converter = Activator.CreateInstance(genericType);//Create a wmi converter object of the array 
                        var managementObjects = (Array)managementObject.GetPropertyValue(property.Name);
                        var destinationArray = Array.CreateInstance(type, managementObjects.Length);
                        for (int i = 0; i < managementObjects.Length; i++)
                        {
                            object[] parameters = { managementObjects.GetValue(i) };
                            destinationArray.SetValue(genericType.GetMethod("ConvertWMIObjectToEntity").Invoke(converter, parameters), i);
                        }
                        property.SetValue(t, destinationArray);
                    }
                    else if (property.PropertyType.IsGenericType
                        && property.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>)
                        && Nullable.GetUnderlyingType(property.PropertyType) == typeof(bool) //we just support bool?, ingore others
                    )
                    {
                        // CreateClass stores bool? as a String property, so the text is parsed:
                        // True or False in any case gives the value, and empty or missing text
                        // gives null. This matches the empty string that ConvertEntityToWMIObject
                        // writes for null.
                        var storedValue = (string)managementObject.GetPropertyValue(property.Name);
                        if (string.IsNullOrEmpty(storedValue))
                        {
                            property.SetValue(t, null);
                        }
                        else
                        {
                            var value = bool.Parse(storedValue);
                            property.SetValue(t, value);
                        }
                    }
                    else
                    {
                        // The stored value is assigned as it is, so its runtime type has to match
                        // the property type; CreateClass's mapping makes it match for string and
                        // bool.
                        property.SetValue(t, managementObject.GetPropertyValue(property.Name));
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// convert generic entity to ManagementObject
        /// </summary>
        public ManagementObject ConvertEntityToWMIObject(T t, ManagementClass managementClass)
        {
            // The instance is built but not saved; the caller must Put it, as both Save methods
            // do.
            ManagementObject managementObject = managementClass.CreateInstance();
            var properties = from property in typeof(T).GetRuntimeProperties()
                             select property;
            foreach (var propertyInfo in properties)
            {
                if (IgnorePropertyNames.Contains(propertyInfo.Name))
                {
                    continue;
                }
                object value = propertyInfo.GetValue(t, null);
                // Nulls are written as empty strings (null arrays stay null), matching the
                // empty-to-null read of bool?; string properties read back as "" rather than null.
                if (value == null)
                {
                    managementObject.SetPropertyValue(propertyInfo.Name, propertyInfo.PropertyType.BaseType == typeof(Array) ? null : (object)string.Empty);
                    continue;
                }
                if (Type.GetTypeCode(propertyInfo.PropertyType) == TypeCode.Object
                    && propertyInfo.PropertyType.BaseType == typeof(Array)
                )// In this case, the property is array, convert to WMI
                {
                    // CreateClass on the element repository makes sure the element class exists
                    // before instances of it are spawned. Each element becomes an embedded
                    // instance stored only inside this property, never Put on its own.
                    var type = propertyInfo.PropertyType.Assembly.GetType(propertyInfo.PropertyType.FullName.Replace("[]", string.Empty));
                    var genericType = typeof(CrudWMIRepository<>).MakeGenericType(type);
                    var converter = Activator.CreateInstance(genericType);//Create a wmi converter object of the array type
                    genericType.GetMethod("CreateClass").Invoke(converter,null);
                    List<ManagementObject> managementObjects = new List<ManagementObject>();
                    using (ManagementClass subClasses = new ManagementClass(@"root\Evritra:" + type.Name))
                    foreach (var item in (Array)value)
                    {
                        object[] parameters = { item, subClasses };
                        var subManagementObject = (ManagementObject)genericType.GetMethod("ConvertEntityToWMIObject").Invoke(converter, parameters);
                        managementObjects.Add(subManagementObject);
                    }
                    managementObject.SetPropertyValue(propertyInfo.Name, managementObjects.ToArray());
                }
                else
                {
                    managementObject.SetPropertyValue(propertyInfo.Name, value);
                }
            }
            return managementObject;
        }
    }

    /// <summary>
    /// Properties with this mark are skipped by CreateClass and both converters, so they are never
    /// stored and keep their defaults on entities read back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute
    {

    }
    /// <summary>
    /// Marks the property that becomes the WMI key and that SearchById queries on; only one per
    /// type is used.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {

    }

}
