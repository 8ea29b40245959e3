using System;
using System.Security.Cryptography;

namespace Evritra.VantageService.ContractHandler.DeviceFilter.Hypothesis.Roll
{
    /// <summary>
    /// Uniform random integers from the cryptographic generator, for roll-out draws.
    /// </summary>
    public class SecuredRandomGenerator : IDisposable
    {
        private readonly RNGCryptoServiceProvider _generator = new RNGCryptoServiceProvider();

        /// <summary>
        /// A number in [0, maxValue); 0 when maxValue is 0 or less. Draws above the last whole
        /// multiple of maxValue are thrown back, so every result is equally likely.
        /// </summary>
        public int Next(int maxValue)
        {
            if (maxValue <= 0)
            {
                return 0;
            }
            var data = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
            uint value;
            do
            {
                _generator.GetBytes(data);
                value = BitConverter.ToUInt32(data, 0);
            }
            while (value >= limit);
            return (int)(value % (uint)maxValue);
        }

        public void Dispose()
        {
            _generator.Dispose();
        }
    }
}
