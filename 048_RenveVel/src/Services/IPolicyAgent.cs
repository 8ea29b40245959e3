/*
 * Contract exposing a boolean policy value and its change event.
 */
using System;

namespace RenveVel.Services
{
    public interface IPolicyAgent
    {
        event EventHandler<PolicyEventArgs> PolicyChanged;

        bool GetPolicy();
    }
}
