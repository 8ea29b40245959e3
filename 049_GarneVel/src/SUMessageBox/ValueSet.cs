using System.Collections.Generic;

namespace SUMessageBox
{
    /// <summary>
    /// The key/value request handed to the message box program, serialized as JSON on its command line.
    /// </summary>
    public class ValueSet : Dictionary<string, object>
    {
    }
}
