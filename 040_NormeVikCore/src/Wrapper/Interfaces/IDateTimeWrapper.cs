/*
 * Abstraction over the current local time, implemented by DateTimeWrapper.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IDateTimeWrapper
    {
        /// <inheritdoc cref="DateTime.Now" />
        DateTime Now { get; }
    }
}
