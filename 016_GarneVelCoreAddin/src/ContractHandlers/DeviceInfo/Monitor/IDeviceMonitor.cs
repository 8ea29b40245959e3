/*
 * Samples two hardware readings: an average CPU clock and a GPU utilization percentage.
 * CpuFrequencyMonitor keeps the previous per-processor state hit counts. On each Update it turns
 * the hit deltas since then into a hit-weighted frequency, scaling each state's percentage by that
 * processor's maximum MHz, which is read once at construction. GpuMonitor builds on
 * CollectionMonitor, which owns a PDH query; it adds a wildcard GPU engine counter, lists DXGI
 * adapters as GpuInfo records with a Luid and a priority, and on Update sums engine values per
 * LUID and returns the busiest one. Both report over the interval since their previous sample, so
 * the first Update covers the time since construction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using Vanara.Extensions;
using Vanara.PInvoke;

// ReSharper disable InconsistentNaming

namespace GarneVel.CoreAddin.ContractHandlers.DeviceInfo.Monitor
{
    /// <summary>
    /// Reports the average clock of all processors, weighted by how often each performance state
    /// was hit between two snapshots of the raw processor performance distribution buffer.
    /// </summary>
    public class CpuFrequencyMonitor
    {
        /// <summary>
        /// Processor count from the first snapshot; it bounds the loop in CalculateFraction and
        /// sizes the max-frequency table.
        /// </summary>
        private readonly int _processCount;
        /// <summary>
        /// Maximum MHz per processor index, multiplied into each state's percentage to get an
        /// absolute frequency.
        /// </summary>
        private readonly uint[] _maxFrequencies;
        /// <summary>
        /// Snapshot from the previous Update, or from the constructor, which the next Update
        /// subtracts from.
        /// </summary>
        private StateDistribution[] _prevDistributions;

        public CpuFrequencyMonitor()
        {
            var cpuPerfInfo = GetPerformanceDistribution();
            var distribution = new PerformanceDistribution(cpuPerfInfo);
            _processCount = distribution.ProcessorCount;
            // Needs the processor count first, because the power query's output buffer is sized
            // from it.
            _maxFrequencies = GetMaxFrequency(_processCount);
            // Takes a baseline so that the first Update already has hit counts to diff against.
            _prevDistributions = GetStateDistributions(cpuPerfInfo).ToArray();
        }

        /// <summary>
        /// Returns the hit-weighted average frequency since the previous call, divided by 1000, so
        /// MHz becomes GHz; it returns 0 when no hits accumulated.
        /// </summary>
        public double Update()
        {
            var cpuPerfInfo = GetPerformanceDistribution();
            var curDistribution = GetStateDistributions(cpuPerfInfo).ToArray();
            var result = CalculateFraction(curDistribution, _prevDistributions) / 1000;
            // The current snapshot becomes the baseline for the next call, so every call measures
            // only its own interval.
            _prevDistributions = curDistribution;
            return result;
        }

        /// <summary>
        /// Uses the two-call pattern: the first query passes no buffer just to learn the size, and
        /// the second fills an unmanaged buffer of that size, which is then copied into a managed
        /// array and freed.
        /// </summary>
        private static byte[] GetPerformanceDistribution()
        {
            nint pData = IntPtr.Zero;
            int iDataSize = 0;

            // Get buffer length
            NativeMethods.NtQuerySystemInformation(NativeMethods.SystemProcessorPerformanceDistribution, pData, iDataSize, out iDataSize);
            pData = Marshal.AllocHGlobal(iDataSize);

            // Get actual data
            NativeMethods.NtQuerySystemInformation(NativeMethods.SystemProcessorPerformanceDistribution, pData, iDataSize, out iDataSize);

            // Sizes the copy from the length written by the second call.
            var data = new byte[iDataSize];
            Marshal.Copy(pData, data, 0, iDataSize);
            Marshal.FreeHGlobal(pData);

            return data;
        }

        /// <summary>
        /// Fills one ProcessorPowerInformation per processor from the power information call and
        /// keeps only the MaxMhz field, in buffer order.
        /// </summary>
        private static uint[] GetMaxFrequency(int procCount)
        {
            var buffer = new NativeMethods.ProcessorPowerInformation[procCount];
            // No input buffer is needed; the output size in bytes is the element count times the
            // marshalled struct size.
            NativeMethods.NtPowerInformation(
                NativeMethods.ProcessorInformation,
                IntPtr.Zero,
                0,
                buffer,
                buffer.Length * Marshal.SizeOf(typeof(NativeMethods.ProcessorPowerInformation)));
            return buffer.Select(it => it.MaxMhz).ToArray();
        }

        /// <summary>
        /// Parses a snapshot lazily: each processor's block begins at its byte offset from the
        /// header, and the whole tail from that offset is handed to StateDistribution, which reads
        /// only what its header describes.
        /// </summary>
        private static IEnumerable<StateDistribution> GetStateDistributions(byte[] array)
        {
            var distribution = new PerformanceDistribution(array);
            for (var i = 0; i < distribution.ProcessorCount; i++)
            {
                yield return new StateDistribution(array.Skip(distribution.OffSets[i]).ToArray());
            }
        }

        /// <summary>
        /// Sums hits × percent × maxMHz over every processor and state, then divides by 100 × total
        /// hits. For example, 30 hits at 100% and 10 hits at 50% of 3000 MHz give (9,000,000 +
        /// 1,500,000) / (100 × 40) = 2625 MHz. Both snapshots are indexed the same way, so they
        /// must list processors and states in the same order.
        /// </summary>
        private double CalculateFraction(StateDistribution[] curDistribution, StateDistribution[] prevDistributions)
        {
            ulong sample = 0;
            double numerator = 0;
            for (var i = 0; i < _processCount; i++)
            {
                for (var j = 0; j < curDistribution[i].StateCount; j++)
                {
                    var frequency = curDistribution[i].States[j].PercentFrequency;
                    // Hit counters are cumulative, so the difference between snapshots is the
                    // activity within this interval.
                    var hits = curDistribution[i].States[j].Hits - prevDistributions[i].States[j].Hits;

                    sample += hits;
                    numerator += hits * frequency * _maxFrequencies[i];
                }
            }
            
            // With zero hits in total, 0 is returned rather than dividing by zero.
            return sample == 0 ? 0 : numerator / (100 * sample);
        }

        #region Native methods

        /// <summary>
        /// Reads the snapshot header as 32-bit integers: the first is the processor count, and the
        /// next ProcessorCount values are byte offsets to each processor's state block.
        /// </summary>
        internal class PerformanceDistribution
        {
            public PerformanceDistribution(byte[] array)
            {
                // Reinterprets the whole byte buffer as ints; only the leading entries are used.
                var dArray = new int[array.Length / 4];
                Buffer.BlockCopy(array, 0, dArray, 0, array.Length);
                ProcessorCount = dArray[0];
                OffSets = dArray.Skip(1).Take(ProcessorCount).ToArray();
            }

            public int ProcessorCount { get; }
            public int[] OffSets { get; }
        }

        /// <summary>
        /// One processor's block: an 8-byte header holding the processor number and state count,
        /// followed by StateCount entries of HitCount.Size bytes each.
        /// </summary>
        internal class StateDistribution
        {
            public const int Size = 0x28;

            public StateDistribution(byte[] array)
            {
                var header = new int[2];
                Buffer.BlockCopy(array, 0, header, 0, 8);
                ProcessorNumber = header[0];
                StateCount = header[1];
                var hitCounts = new List<HitCount>();
                for (var i = 0; i < StateCount; i++)
                {
                    // State i starts at byte 8 + 16 × i, so the third state, i = 2, starts at byte
                    // 40.
                    hitCounts.Add(new HitCount(array.Skip(8 + HitCount.Size * i).Take(HitCount.Size).ToArray()));
                }

                States = hitCounts.ToArray();
            }

            public int ProcessorNumber { get; }
            public int StateCount { get; }
            public HitCount[] States { get; }
        }

        /// <summary>
        /// A 16-byte state entry: a 64-bit cumulative hit count, followed by the state's frequency
        /// as a percentage of the maximum in byte 8.
        /// </summary>
        internal class HitCount
        {
            public const int Size = 0x10;

            public HitCount(byte[] array)
            {
                var qArray = new UInt64[1];
                Buffer.BlockCopy(array, 0, qArray, 0, 8);
                Hits = qArray[0];
                PercentFrequency = array[8];
            }

            public UInt64 Hits { get; }
            public Byte PercentFrequency { get; }
        }

        /// <summary>
        /// Declarations for the ntdll exports used above, together with the information-class
        /// values passed to them.
        /// </summary>
        internal static class NativeMethods
        {
            private const string NtDll = "ntdll.dll";
            internal static readonly int ProcessorInformation = 11;
            internal static readonly int SystemProcessorPerformanceDistribution = 0x64;

            [DllImport(NtDll, CallingConvention = CallingConvention.StdCall)]
            internal static extern UInt32 NtPowerInformation(
                    Int32 level, nint lpInputBuffer, Int32 nInputBufferSize,
                    [Out] ProcessorPowerInformation[] lpOutputBuffer, Int32 nOutputBufferSize);

            [DllImport(NtDll, CallingConvention = CallingConvention.StdCall)]
            internal static extern UInt32 NtQuerySystemInformation(
                    Int32 systemInformationClass, nint systemInformation, Int32 systemInformationLength,
                    out Int32 returnLength);

            /// <summary>
            /// Sequential layout of six uints; its marshalled size sets the output length given to
            /// NtPowerInformation.
            /// </summary>
            internal struct ProcessorPowerInformation
            {
                public uint Number;
                public uint MaxMhz;
                public uint CurrentMhz;
                public uint MhzLimit;
                public uint MaxIdleState;
                public uint CurrentIdleState;
            }
        }
        #endregion
    }

    /// <summary>
    /// Reports GPU utilization by summing the "GPU Engine" PDH instances that belong to the same
    /// adapter LUID and taking the highest sum.
    /// </summary>
    internal class GpuMonitor : CollectionMonitor
    {
        private readonly Pdh.SafePDH_HCOUNTER _counter;
        private readonly List<GpuInfo> _gpus = new List<GpuInfo>();

        public GpuMonitor()
        {
            // The English counter path is used, so the path stays the same whatever the system
            // language; the wildcard returns one instance per process, engine and adapter.
            Pdh.PdhAddEnglishCounter(Query, @"\GPU Engine(*)\Utilization Percentage", IntPtr.Zero, out _counter);
            // Takes a first collection so that the percentage counter has a previous sample, which
            // the next collection in Update compares against.
            Pdh.PdhCollectQueryData(Query);
            using var factory = new SharpDX.DXGI.Factory1();
            // Each DXGI adapter's description and LUID are copied into a GpuInfo before the
            // adapter object is disposed.
            foreach (var device in factory.Adapters1)
            {
                _gpus.Add(new GpuInfo(device.Description1.Description, device.Description1.Luid));
                device.Dispose();
            }
        }

        /// <summary>
        /// Returns 0 to 100. With no gpu argument, every adapter's LUID is considered and the
        /// busiest one wins; otherwise only instances whose name contains that GPU's LUID string
        /// are counted.
        /// </summary>
        public double Update(GpuInfo gpu = null)
        {
            Pdh.PdhCollectQueryData(Query);
            // Zero readings are already dropped, so idle engines never create entries.
            var result = SampleSkipZero(_counter);
            var utilityValueCollection = new Dictionary<string, double>();

            foreach (var rawInstanceName in result.Keys)
            {
                // The raw is instance name like "pid_8864_luid_0x00000000_0x00011F74_phys_0_eng_0_engtype_3D"
                // we just want got the luid "luid_0x00000000_0x00011F74"
                var luidStart = rawInstanceName.IndexOf("luid_", StringComparison.Ordinal);
                // Cuts from "luid_" up to, but not including, "_phys", giving the same text that
                // Luid.ToString produces.
                var luidId = rawInstanceName.Substring(luidStart, rawInstanceName.IndexOf("_phys", luidStart, StringComparison.Ordinal) - luidStart);

                // while one GPU contains one or more luids (one or more instances)
                // we need to get utilization by luid
                // add up each luids of given GPU instance together and then find
                // the max one as result
                if (gpu != null && !luidId.Contains(gpu.LocalId.ToString()))
                {
                    // The match is a substring test against Luid.ToString, so the formats of both
                    // must stay in step.
                    continue;
                }

                if (!utilityValueCollection.ContainsKey(luidId))
                {
                    utilityValueCollection[luidId] = 0;
                }

                // Engines of one LUID add up; for example, 60 and 55 give 115 for that LUID.
                utilityValueCollection[luidId] += result[rawInstanceName];
            }

            if (utilityValueCollection.Any() == false)
            {
                return 0;
            }

            var maxUtilityValue = utilityValueCollection.Values.Max();
            // Sums above 100 are capped, so the 115 above is reported as 100.
            return maxUtilityValue > 100 ? 100 : maxUtilityValue;
        }

        /// <summary>
        /// Returns the adapter with the lowest Priority value; OrderBy is stable, so ties keep
        /// enumeration order, and First throws if no adapter was found.
        /// </summary>
        public GpuInfo PickByPriority()
        {
            return _gpus.OrderBy(g => g.Priority).First();
        }

        /// <summary>
        /// Releases the counter before the base class closes the query that owns it.
        /// </summary>
        public override void Dispose()
        {
            _counter?.Dispose();
            base.Dispose();
        }
    }

    /// <summary>
    /// A helper class of PDH API
    /// </summary>
    internal abstract class CollectionMonitor : IDisposable
    {
        /// <summary>
        /// Stride between the formatted items in the buffer that PDH returns.
        /// </summary>
        private static readonly int ItemSize =
            Marshal.SizeOf(typeof(Pdh.PDH_FMT_COUNTERVALUE_ITEM));

        /// <summary>
        /// One PDH query per monitor; subclasses add counters to it through Query, and Dispose
        /// closes it.
        /// </summary>
        private readonly Pdh.SafePDH_HQUERY _query;

        protected CollectionMonitor()
        {
            Pdh.PdhOpenQuery(null, IntPtr.Zero, out _query);
        }

        protected Pdh.SafePDH_HQUERY Query => _query;

        public virtual void Dispose()
        {
            Pdh.PdhCloseQuery(_query);
            _query.Dispose();
        }

        /// <summary>
        /// Same two-call pattern as Sample, but it keeps only positive values. Instance names are
        /// the keys, and a repeated name keeps its last value.
        /// </summary>
        protected Dictionary<string, double> SampleSkipZero(Pdh.SafePDH_HCOUNTER counter)
        {
            // Determine the size of the Coupter items
            uint size = 0;
            Pdh.PdhGetFormattedCounterArray(counter, Pdh.PDH_FMT.PDH_FMT_DOUBLE, ref size, out uint count, IntPtr.Zero);
            // Marshal the data manually as structs cannot contain auto sized arrays
            var dataPtr = Marshal.AllocHGlobal((int)size);
            // The second call fills the buffer allocated from the size reported by the first call.
            Pdh.PdhGetFormattedCounterArray(counter, Pdh.PDH_FMT.PDH_FMT_DOUBLE, ref size, out count, dataPtr);

            var result = new Dictionary<string, double>();
            if (dataPtr != IntPtr.Zero)
            {
                for (var i = 0; i < (int)count; i++)
                {
                    // Items are read at offset i × ItemSize, so the loop must finish before the
                    // buffer is freed.
                    var item = dataPtr.ToStructure<Pdh.PDH_FMT_COUNTERVALUE_ITEM>(default, (SizeT)(i * ItemSize));
                    // skip zero values to remove results not indicative of current activity
                    if (item.FmtValue.doubleValue > 0)
                    {
                        result[item.szName] = item.FmtValue.doubleValue;
                    }
                }

                Marshal.FreeHGlobal(dataPtr);
            }

            return result;
        }

        /// <summary>
        /// Like SampleSkipZero, but keeps every value, including zeros.
        /// </summary>
        protected Dictionary<string, double> Sample(Pdh.SafePDH_HCOUNTER counter)
        {
            // Determine the size of the Coupter items
            uint size = 0;
            Pdh.PdhGetFormattedCounterArray(counter, Pdh.PDH_FMT.PDH_FMT_DOUBLE, ref size, out uint count, IntPtr.Zero);
            // Marshal the data manually as structs cannot contain auto sized arrays
            var dataPtr = Marshal.AllocHGlobal((int)size);
            Pdh.PdhGetFormattedCounterArray(counter, Pdh.PDH_FMT.PDH_FMT_DOUBLE, ref size, out count, dataPtr);

            var result = new Dictionary<string, double>();
            if (dataPtr != IntPtr.Zero)
            {
                for (var i = 0; i < (int)count; i++)
                {
                    var item = dataPtr.ToStructure<Pdh.PDH_FMT_COUNTERVALUE_ITEM>(default, (SizeT)(i * ItemSize));
                    result[item.szName] = item.FmtValue.doubleValue;
                }

                Marshal.FreeHGlobal(dataPtr);
            }

            return result;
        }
    }

    /// <summary>
    /// Holds a 64-bit adapter LUID split into its low and high 32-bit halves.
    /// </summary>
    internal class Luid
    {
        public Luid(uint lowPart, int highPart)
        {
            LowPart = lowPart;
            HighPart = highPart;
        }

        public uint LowPart { get; }
        public int HighPart { get; }

        public override string ToString()
        {
            // Formats both halves as eight hex digits with the high half first; for example, high
            // 0 and low 0x11F74 give "luid_0x00000000_0x00011F74".
            return $"luid_0x{HighPart:X8}_0x{LowPart:X8}";
        }
    }

    /// <summary>
    /// An adapter's name, its LUID, and a priority derived from the name, which PickByPriority
    /// sorts on.
    /// </summary>
    internal class GpuInfo
    {
        public GpuInfo(string name, long localId)
        {
            Name = name;
            var loweredName = name.ToLowerInvariant();
            // The low 32 bits become LowPart, and the arithmetic shift by 32 gives the signed
            // HighPart.
            LocalId = new Luid(Convert.ToUInt32(localId & 0x00000000FFFFFFFF), Convert.ToInt32(localId >> 32));
            // Checks run in order on the lower-cased name and the first match sets Priority: 0, 1
            // or 2 for the first three vendor substrings, and 99 for "microsoft", which sorts such
            // adapters after all others.
            if (loweredName.Contains("nvidia"))
            {
                Priority = 0;
                return;
            }

            if (loweredName.Contains("amd"))
            {
                Priority = 1;
                return;
            }

            if (loweredName.Contains("intel"))
            {
                Priority = 2;
                return;
            }

            if (loweredName.Contains("microsoft"))
            {
                Priority = 99;
                return;
            }

            // A name matching none of the substrings gets 3, ranking it after the three named
            // vendors but ahead of "microsoft".
            Priority = 3;
        }

        public string Name { get; }
        public Luid LocalId { get; }
        public int Priority { get; }
    }
}
