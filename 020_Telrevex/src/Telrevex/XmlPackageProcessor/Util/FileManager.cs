using System.IO;
using Telrevex.Util;

namespace Telrevex.XmlPackageProcessor.Util
{
	/// <summary>
	/// File facts that a package's file list records: existence, SHA-256 (hex) and size.
	/// </summary>
	public class FileManager
	{
		public static bool FileExists(string fileName)
		{
			return File.Exists(fileName);
		}

		public static string GetSHA256(string fileName)
		{
			return CrcGenerator.GetSHA256Hash(fileName);
		}

		public static long GetSize(string fileName)
		{
			return new FileInfo(fileName).Length;
		}
	}
}
