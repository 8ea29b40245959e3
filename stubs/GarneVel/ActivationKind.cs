// Stand-in for the Windows Runtime enum Windows.ApplicationModel.Activation.ActivationKind (how an app
// was activated), which is not available off Windows. Only the member that 003_GarneVel reads is here.
namespace Windows.ApplicationModel.Activation
{
    public enum ActivationKind
    {
        Protocol = 1
    }
}
