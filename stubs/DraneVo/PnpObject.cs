// Stand-in for the Windows Runtime type Windows.Devices.Enumeration.Pnp.PnpObject (Windows only), used by 028_DraneVo.
// No Plug and Play store exists here: the object has the id and type asked for and no properties.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration.Pnp
{
    public sealed class PnpObject
    {
        public string Id { get; set; }

        public PnpObjectType Type { get; set; }

        public IReadOnlyDictionary<string, object> Properties { get; set; } = new Dictionary<string, object>();

        public static Task<PnpObject> CreateFromIdAsync(PnpObjectType type, string id, IEnumerable<string> requestedProperties) =>
            Task.FromResult(new PnpObject { Id = id, Type = type });
    }
}
