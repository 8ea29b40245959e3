/*
 * Produces a random Int32 from four bytes of the cryptographic generator, so any value in the full
 * signed range, negatives included, can come back.
 */
using System;
using System.Security.Cryptography;

namespace QuabeTec.Util
{
	public static class RandomHelper
	{
		/// <summary>
		/// get int32 random number
		/// </summary>
		/// <returns></returns>
		public static int GetRandomInt()
		{
			int result;
			using (RNGCryptoServiceProvider random_generator = new RNGCryptoServiceProvider())
			{
				byte[] data = new byte[4];
				random_generator.GetBytes(data);
				result = BitConverter.ToInt32(data, 0);
			}
			return result;
		}
	}
}
