/*
 * Looks up strings by id, for a given culture or without one.
 */
using System.Globalization;

namespace RenveVel.Services
{
    internal interface IStringResourceAgent
    {
        string GetString(string id, CultureInfo ci);

        string GetString(string id);
    }
}
