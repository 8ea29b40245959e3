/*
 * Holds package elements in an untyped ArrayList, with typed subclasses for rules and files. Each
 * subclass has a Newtonsoft.Json converter that writes an object holding a "list" array (plus
 * "fileType" for files) and reads it back through the list constructors. The typed indexers cast
 * the stored items, and their setters share one rule: an index past the end appends instead of
 * failing. A lazily created instance guarded by a lock holds one shared descriptor version string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Telrevex.XmlPackageProcessor.Util;

namespace Telrevex.XmlPackageProcessor
{
	[Serializable]
	public class ElementList : IEnumerable
	{
		protected ArrayList list;

		public ElementList()
		{
			list = new ArrayList();
		}

		public int Count
		{
			get { return list.Count; }
		}

		protected void addElementAt(int i, IElement element)
		{
			// An index at or past Count appends at the end, so on a 2-item list, setting index 5
			// puts the item at index 2; smaller indexes replace in place.
			if (list.Count <= i)
			{
				list.Add(element);
			}
			else
			{
				list[i] = element;
			}
		}

		protected IElement getElementAt(int i)
		{
			// The cast throws if a stored item is not an IElement, and an index outside 0..Count-1
			// throws from the ArrayList.
			return (IElement) list[i];
		}

		public void Remove(IElement element)
		{
			list.Remove(element);
		}

		public void RemoveAt(int i)
		{
			list.RemoveAt(i);
		}

		public int IndexOf(IElement element)
		{
			return list.IndexOf(element);
		}

		public override bool Equals(object obj)
		{
			bool eqFlag = false;

			// Lists are equal only when their runtime types match exactly, so a RuleList never
			// equals a FileList even with the same items; the items are then compared through
			// Misc.CompareArrays.
			if (obj != null && Equals(this.GetType(), obj.GetType()))
			{
				ElementList eList = obj as ElementList;
				eqFlag = Misc.CompareArrays(this.list.ToArray(), eList.list.ToArray(),false);
			}

			return eqFlag;
		}

		public override string ToString()
		{
			return base.ToString();
		}

		public override int GetHashCode()
		{
			// The hash is the base object hash and is not derived from the items.
			return base.GetHashCode();
		}

		public void clear()
		{
			list.Clear();
		}

		/// <summary>Returns and enumerator to iterate through the ArrayList</summary>
		/// <returns>An enumerator for iterating through the <see cref="ElementList"/></returns>
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}
   public class RuleListConverter : JsonConverter<RuleList>
   {
      public override RuleList ReadJson(JsonReader reader, Type objectType, RuleList existingValue, bool hasExistingValue, JsonSerializer serializer)
      {
         try
         {
            JToken t = JToken.ReadFrom(reader);
            // A token with no child values, such as an empty object, yields null instead of a
            // list.
            if (t.HasValues)
            {
               // The array is deserialized with JsonConvert's default settings rather than the
               // serializer passed in, so settings configured on that serializer do not apply to
               // the items.
               return new RuleList(JsonConvert.DeserializeObject<IRule[]>(t["list"].ToString()));
            }
         }
         catch (Exception ex)
         {
            throw ex;
         }
         return null;
      }

      public override void WriteJson(JsonWriter writer, RuleList value, JsonSerializer serializer)
      {
         try
         {
            writer.WriteStartObject();
            writer.WritePropertyName("list");
            writer.WriteStartArray();
            // Each rule is converted with the caller's serializer, so converters registered there
            // apply to the items.
            foreach (IRule f in value)
            {
               var obj = JObject.FromObject(f, serializer);
               obj.WriteTo(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
         }
         catch (Exception ex)
         {
            throw ex;
         }
      }
   }

   [Serializable]
   [JsonConverter(typeof(RuleListConverter))]
   public class RuleList : ElementList
	{
		public RuleList()
		{
		}
       public IRule this[int i] 
		{
			get
			{
				return (IRule) getElementAt(i);
			}
			set
			{
				addElementAt(i, value);
			}
		}
        public RuleList(IRule[] rules)
		{
			list = new ArrayList(rules);
		}
		public void Add(IRule rule)
		{
			// Add skips a rule that is already contained according to Equals, while Insert and the
			// indexer setter add duplicates without checking.
			if (!list.Contains(rule))
			{
				list.Add(rule);
			}
		}

		public void Insert(int index, IRule rule)
		{
			list.Insert(index, rule);
		}
	}

	[Serializable]
   [JsonConverter(typeof(FileListConverter))]
	public class FileList : ElementList
	{
		/// <summary>
		/// Set only by the constructors; the parameterless constructor leaves the enum's default
		/// value.
		/// </summary>
		private FileListType type;
      private Language defaultLanguage;

		public FileList(FileListType type)
		{
			this.type = type;
		}

		public FileList(FileListType type, FileElement[] files)
		{
			this.list = new ArrayList(files);
			this.type = type;
		}

		public FileList()
		{
		}

		public FileListType Type
		{
			get
			{
				return type;
			}
		}

		public Language Default
		{
			get
			{
				return this.defaultLanguage;
			}
			set
			{
				this.defaultLanguage = value;
			}
		}

		public FileElement this[int i]
		{
			get
			{
				return (FileElement) getElementAt(i);
			}
			set
			{
				addElementAt(i, value);
			}
		}
	}
   public class FileListConverter : JsonConverter<FileList>
   {
      public override FileList ReadJson(JsonReader reader, Type objectType, FileList existingValue, bool hasExistingValue, JsonSerializer serializer)
      {
         try
         {
            JToken t = JToken.ReadFrom(reader);
           if (t.HasValues)
            {
               // Both fileType and list must be present; a missing key causes an exception that is
               // rethrown to the caller.
               FileListType fileType = t["fileType"].ToObject<FileListType>(serializer);

               FileElement[] fileElements = JsonConvert.DeserializeObject<FileElement[]>(t["list"].ToString());
               return new FileList(fileType, fileElements);
            }
         }
         catch (Exception ex)
         {
            throw ex;
         }
         return null;
      }

      public override void WriteJson(JsonWriter writer, FileList value, JsonSerializer serializer)
      {
         try
         {
            writer.WriteStartObject();
            writer.WritePropertyName("fileType");
            // Only fileType and the items are written; Default is not part of the JSON, so after a
            // round trip it holds its default value.
            writer.WriteValue(value.Type);
            writer.WritePropertyName("list");
            writer.WriteStartArray();
            foreach (FileElement f in value)
            {
               var obj = JObject.FromObject(f, serializer);
               obj.WriteTo(writer);
            }
            writer.WriteEndArray();
            writer.WriteEndObject();
         }
         catch (Exception ex)
         {
            throw ex;
         }
      }
   }


   /// <summary>
   /// Singleton class used to mantain just one version o the PCDDescriptorVersion
   /// </summary>
   /// 
   [Serializable]
   public sealed class PCDDescriptorVersionValue
   {
      private static PCDDescriptorVersionValue instance = null;
      private static readonly object locker = new object();
      private string pcdVersion;
      public static PCDDescriptorVersionValue Instance
      {
         get
         {
            // Every read of Instance takes the lock, so the first caller creates the instance and
            // all later callers get the same object.
            lock (locker)
            {
               if (instance == null)
               {
                  instance = new PCDDescriptorVersionValue();
               }
               return instance;
            }
         }
      }
      /// <summary>
      /// The version string itself is read and written without the lock.
      /// </summary>
      public string PCDDescriptorVersion { get { return this.pcdVersion; } set { this.pcdVersion = value; } }
   }

}
