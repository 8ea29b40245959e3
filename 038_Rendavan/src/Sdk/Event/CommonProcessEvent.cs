/*
 * An event that carries only the inherited progress and process-name fields and adds nothing of
 * its own.
 */
namespace Rendavan.Sdk.Event
{
    public class CommonProcessEvent : AbstractEvent
    {
        public CommonProcessEvent()
        {

        }
    }
}
