using System;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans
{
    [Serializable]
    public class Update
    {
    }
}
