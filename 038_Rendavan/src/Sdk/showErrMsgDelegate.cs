using System;

namespace Rendavan.Sdk
{
    /// <summary>
    /// Receives an error of a process that the task lets continue.
    /// </summary>
    public delegate void showErrMsgDelegate(Exception e);
}
