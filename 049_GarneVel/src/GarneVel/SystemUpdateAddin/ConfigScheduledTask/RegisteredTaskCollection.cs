using System.Collections.Generic;
using System.Linq;
using TaskScheduler;

namespace GarneVel.SystemUpdateAddin.ConfigScheduledTask
{
    /// <summary>
    /// The tasks of one task scheduler folder, 1-based as the COM IRegisteredTaskCollection.
    /// </summary>
    public class RegisteredTaskCollection : IRegisteredTaskCollection
    {
        private readonly List<IRegisteredTask> _tasks;

        public RegisteredTaskCollection(IEnumerable<Microsoft.Win32.TaskScheduler.Task> tasks)
        {
            _tasks = tasks.Select(t => (IRegisteredTask)new RegisteredTask(t)).ToList();
        }

        public int Count => _tasks.Count;

        public IRegisteredTask this[object index] => _tasks[System.Convert.ToInt32(index) - 1];
    }
}
