/*
 * Holds one flag, read once when the lazily built single instance is first requested, from the
 * "QueueMemoryControl" hypothesis group. A null group value is treated as "false", and a value
 * that does not parse leaves the flag false.
 */
using System;
using GenericMessagingAddin.Shared;

namespace GenericMessagingAddin.Utilities
{
    public class QueueMemoryControlAgent
    {
        private static readonly Lazy<QueueMemoryControlAgent> Instance =
            new Lazy<QueueMemoryControlAgent>(() =>
            {
                return new QueueMemoryControlAgent();
            });

        public bool NeedOptimizeQueueMemory { get; private set; }

        private QueueMemoryControlAgent()
        {
            NeedOptimizeQueueMemory = false;
            if (bool.TryParse(DeviceFilterHelper.GetHypothesisGroup("QueueMemoryControl") ?? "false",
                out var value))
            {
                NeedOptimizeQueueMemory = value;
            }
        }

        public static QueueMemoryControlAgent GetInstance()
        {
            return Instance.Value;
        }
    }
}
