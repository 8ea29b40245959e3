using System;
using Windows.ApplicationModel.Activation;

namespace GarneVel.Protocol
{
    /// <summary>
    /// How the shell was activated: the kind of activation and, for a protocol activation, its URI.
    /// </summary>
    public class VantageActivationArgs
    {
        public ActivationKind Kind { get; set; }

        public Uri Uri { get; set; }
    }
}
