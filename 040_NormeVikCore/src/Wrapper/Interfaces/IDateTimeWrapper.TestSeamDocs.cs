/*
 * Exposes the current time behind an interface so it can be replaced.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IDateTimeWrapper
    {
        DateTime Now { get; }
    }
}
