using System;
using System.Globalization;

namespace RenveVel
{
    /// <summary>
    /// A day, or Unknown when it was never seen; kept as text in the saved networks.
    /// </summary>
    public struct ImpreciseDateTime
    {
        private readonly DateTime? _value;

        private ImpreciseDateTime(DateTime? value)
        {
            _value = value?.Date;
        }

        public static ImpreciseDateTime Unknown => new ImpreciseDateTime(null);

        public static ImpreciseDateTime Now => new ImpreciseDateTime(DateTime.Now);

        public override string ToString()
        {
            return _value.HasValue ? _value.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "Unknown";
        }
    }
}
