using System.Collections;
using Rendavan.Engine.Process;

namespace Rendavan.Engine.Task
{
    /// <summary>
    /// Gathers the system properties (OS, language, machine type) through HelloProcess.
    /// </summary>
    public class HelloTask : Task
    {
        public override string Name
        {
            get { return "HelloTask"; }
        }

        public override void PreTask()
        {
            this.ProcessList = new ArrayList { new HelloProcess() };
        }

        public override void PostTask()
        {
        }
    }
}
