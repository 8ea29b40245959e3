using System;
using System.Globalization;
using System.Text;


namespace Evritra.LdeApi.Core.Utils
{
	public static class StringExtensions
	{
		/// <summary>
		/// Throws FormatException when the text does not match the format exactly; the invariant
		/// culture keeps parsing the same on every machine.
		/// </summary>
		public static DateTime ToDateTime(this string date, string dateFormat)
		{
			return DateTime.ParseExact(date, dateFormat, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// To encode a string to a base64 string.
		/// /!\ This method only support UTF-8 encoded string
		/// </summary>
		/// <param name="value">String to encode</param>
		/// <returns>Value encoded in base64</returns>
		public static string ToBase64String(this string value)
		{
			// The same UTF-8 encoding must be used in FromBase64String for a round trip to give
			// back the original text.
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
		}

		/// <summary>
		/// To decode a string from a base64 string.
		/// /!\ This method only support UTF-8 encoded string
		/// </summary>
		/// <param name="value">String to decode</param>
		/// <returns>Value decoded from base64</returns>
		public static string FromBase64String(this string value)
		{
			// Throws FormatException when the input is not valid base64.
			return Encoding.UTF8.GetString(Convert.FromBase64String(value));
		}
	}
}
