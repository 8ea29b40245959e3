using System;

namespace Rendavan.Engine.DataBaseExceptions
{
    /// <summary>
    /// Raised by DataBase; only the type tells callers what kind of failure happened.
    /// </summary>
    public class UpdateNotFoundException : Exception
    {
        public UpdateNotFoundException(string msg) : base(msg)
        {
        }
    }
}
