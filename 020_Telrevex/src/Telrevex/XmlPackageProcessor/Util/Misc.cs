using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Telrevex.XmlPackageProcessor.Util
{
	/// <summary>
	/// Helpers of the package model: array comparison and deep copy.
	/// </summary>
	public class Misc
	{
		/// <summary>
		/// True when both arrays are null, or have the same length and their items are Equal:
		/// position by position, or in any order when ignoreOrder is set.
		/// </summary>
		public static bool CompareArrays(Array a, Array b, bool ignoreOrder)
		{
			if (a == null || b == null)
				return a == null && b == null;
			if (a.Length != b.Length)
				return false;

			bool[] used = new bool[b.Length];
			for (int i = 0; i < a.Length; i++)
			{
				if (!ignoreOrder)
				{
					if (!object.Equals(a.GetValue(i), b.GetValue(i)))
						return false;
					continue;
				}
				int j = 0;
				while (j < b.Length && (used[j] || !object.Equals(a.GetValue(i), b.GetValue(j))))
					j++;
				if (j == b.Length)
					return false;
				used[j] = true;
			}
			return true;
		}

		/// <summary>
		/// A deep copy of a [Serializable] object graph; null gives null.
		/// </summary>
		public static object Clone(object source)
		{
			if (source == null)
				return null;

			using (MemoryStream ms = new MemoryStream())
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Serialize(ms, source);
				ms.Position = 0;
				return bf.Deserialize(ms);
			}
		}
	}
}
