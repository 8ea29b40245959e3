using System;

namespace Telrevex.XmlPackageProcessor
{
	
	/// <summary>
	/// This exception is thrown when the package or package list XML file is not well formed
	/// </summary>
	public class InvalidPackageException : Exception
	{
		public InvalidPackageException() : base() {}

		public InvalidPackageException(string msg) : base(msg) {}

		public InvalidPackageException(string msg, Exception innerException) : base(msg,innerException) {}
	}

	/// <summary>
	/// This exception is thrown when one or more files required by the package are not found
	/// </summary>
	public class RequiredFileNotFoundException : Exception
	{
		public RequiredFileNotFoundException() : base() {}

		public RequiredFileNotFoundException(string msg) : base(msg) {}

		public RequiredFileNotFoundException(string msg, Exception innerException) : base(msg,innerException) {}
	}

	/// <summary>
	/// This exception is thrown when a package cannot be converted
	/// </summary>
	public class PackageConversionException : Exception
	{
		public PackageConversionException() : base() {}

		public PackageConversionException(string msg) : base(msg) {}

		public PackageConversionException(string msg, Exception innerException) : base(msg,innerException) {}
	}
}
