/*
 * Exposes the current local time through IDateTimeWrapper, reading DateTime.Now on every access.
 */
using System;

using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Wrapper
{
    public class DateTimeWrapper : IDateTimeWrapper
    {
        /// <inheritdoc cref="DateTime.Now" />
        public DateTime Now => DateTime.Now;
    }
}
