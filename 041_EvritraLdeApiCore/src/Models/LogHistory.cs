/*
 * Get-only models for a log history form a tree. LogHistory holds machine data and its Iterations.
 * Each LogHistoryIteration holds Modules, each LogHistoryModule holds Diagnostics, and each
 * LogHistoryDiagnostic holds Tests, Properties and nested Resources. Each LogHistoryTest holds
 * Messages. Constructors store the lists they are given without copying them, so a caller that
 * keeps a reference can still change the contents. LogHistoryFilters is the mutable exception,
 * read by LogHistoryUtils.FilterLogHistory to choose which histories to return.
 */
using System;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Models
{
	/// <summary>
	/// A diagnostic result inside a module. The constructor does not check HasUdi against Udi, and
	/// it does not check StartTime against StartTimeEpoch.
	/// </summary>
	[Serializable]
	public class LogHistoryDiagnostic
	{
		public LogHistoryDiagnostic(string deviceResult, string displayName, bool hasUdi, IReadOnlyList<LogHistoryProperties> properties, IReadOnlyList<IReadOnlyList<LogHistoryResource>> resources, string resultCode, DateTime startTime, int startTimeEpoch, IReadOnlyList<LogHistoryTest> tests, string udi)
		{
			DeviceResult = deviceResult;
			DisplayName = displayName;
			HasUdi = hasUdi;
			Properties = properties;
			Resources = resources;
			ResultCode = resultCode;
			StartTime = startTime;
			StartTimeEpoch = startTimeEpoch;
			Tests = tests;
			Udi = udi;
		}

		public string DeviceResult { get; }

		public string DisplayName { get; }

		public bool HasUdi { get; }

		public IReadOnlyList<LogHistoryProperties> Properties { get; }

		/// <summary>
		/// A list of lists: each inner list is one group of key/value resources.
		/// </summary>
		public IReadOnlyList<IReadOnlyList<LogHistoryResource>> Resources { get; }

		public string ResultCode { get; }

		public DateTime StartTime { get; }

		public int StartTimeEpoch { get; }

		public IReadOnlyList<LogHistoryTest> Tests { get; }

		public string Udi { get; }
	}

	/// <summary>
	/// StartTime is used only when it is later than DateTime.MinValue, and then only histories with
	/// exactly that start time pass. NumberOfLog caps how many are returned.
	/// </summary>
	public sealed class LogHistoryFilters
	{
		public DateTime? StartTime { get; set; }
		/// <summary>
		/// With the default of 1, only the history that finished most recently among those passing
		/// the start-time test is returned.
		/// </summary>
		public int NumberOfLog { get; set; } = 1;
	}

	/// <summary>
	/// One iteration of a run: its timing, battery charge, result code, overall status and the
	/// modules it ran.
	/// </summary>
	[Serializable]
	public class LogHistoryIteration
	{
		public LogHistoryIteration(string batteryCharge, string finalResultCode, DateTime finishTime, int finishTimeEpoch, IReadOnlyList<LogHistoryModule> modules, string overallStatus, DateTime startTime, int startTimeEpoch)
		{
			BatteryCharge = batteryCharge;
			FinalResultCode = finalResultCode;
			FinishTime = finishTime;
			FinishTimeEpoch = finishTimeEpoch;
			Modules = modules;
			OverallStatus = overallStatus;
			StartTime = startTime;
			StartTimeEpoch = startTimeEpoch;
		}

		public string BatteryCharge { get; }

		public string FinalResultCode { get; }

		public DateTime FinishTime { get; }

		public int FinishTimeEpoch { get; }

		public IReadOnlyList<LogHistoryModule> Modules { get; }

		public string OverallStatus { get; }

		public DateTime StartTime { get; }

		public int StartTimeEpoch { get; }
	}

	/// <summary>
	/// Root of the tree, covering one whole run. It holds the application and BIOS versions,
	/// machine identifiers and MAC addresses, the run's timing, and its iterations.
	/// </summary>
	[Serializable]
	public class LogHistory
	{
		public LogHistory(string applicationVersion, string biosVersion, DateTime finishTime, int finishTimeEpoch, IReadOnlyList<LogHistoryIteration> iterations, string machineModel, string machineSerialNumber, string machineTypeModel, string machineTypeModelIsValid, string machineUuid, string modelNameIsValid, string serialNumberIsValid, DateTime startTime, int startTimeEpoch, int totalIterations, string wiredEthernetMacAddress1, string wirelessMacAddress1)
		{
			ApplicationVersion = applicationVersion;
			BiosVersion = biosVersion;
			FinishTime = finishTime;
			FinishTimeEpoch = finishTimeEpoch;
			Iterations = iterations;
			MachineModel = machineModel;
			MachineSerialNumber = machineSerialNumber;
			MachineTypeModel = machineTypeModel;
			MachineTypeModelIsValid = machineTypeModelIsValid;
			MachineUuid = machineUuid;
			ModelNameIsValid = modelNameIsValid;
			SerialNumberIsValid = serialNumberIsValid;
			StartTime = startTime;
			StartTimeEpoch = startTimeEpoch;
			TotalIterations = totalIterations;
			WiredEthernetMacAddress1 = wiredEthernetMacAddress1;
			WirelessMacAddress1 = wirelessMacAddress1;
		}

		public string ApplicationVersion { get; }

		public string BiosVersion { get; }

		public DateTime FinishTime { get; }

		public int FinishTimeEpoch { get; }

		public IReadOnlyList<LogHistoryIteration> Iterations { get; }

		public string MachineModel { get; }

		public string MachineSerialNumber { get; }

		public string MachineTypeModel { get; }

		/// <summary>
		/// The validity flags are stored as strings rather than bools, so they are passed through
		/// unchanged and never parsed.
		/// </summary>
		public string MachineTypeModelIsValid { get; }

		public string MachineUuid { get; }

		public string ModelNameIsValid { get; }

		public string SerialNumberIsValid { get; }

		public DateTime StartTime { get; }

		public int StartTimeEpoch { get; }

		/// <summary>
		/// Set independently of Iterations; the constructor does not compare it with
		/// Iterations.Count.
		/// </summary>
		public int TotalIterations { get; }

		public string WiredEthernetMacAddress1 { get; }

		public string WirelessMacAddress1 { get; }
	}

	/// <summary>
	/// A single timestamped message with a type label, attached to a LogHistoryTest.
	/// </summary>
	[Serializable]
	public class LogHistoryMessage
	{
		public LogHistoryMessage(string content, DateTime timestamp, string type)
		{
			Content = content;
			Timestamp = timestamp;
			Type = type;
		}

		public string Content { get; }

		public DateTime Timestamp { get; }

		public string Type { get; }
	}

	/// <summary>
	/// Inherits Id and Name, but the constructor sets only Name, so Id stays null unless assigned
	/// later.
	/// </summary>
	[Serializable]
	public class LogHistoryModule : ModelCommonProperties
	{
		public LogHistoryModule(IReadOnlyList<LogHistoryDiagnostic> diagnostics, string name, string summaryResult)
		{
			Diagnostics = diagnostics;
			Name = name;
			SummaryResult = summaryResult;
		}

		public IReadOnlyList<LogHistoryDiagnostic> Diagnostics { get; }

		public string SummaryResult { get; }
	}

	/// <summary>
	/// Mutable key/value pair. LogHistoryResource below has the same shape.
	/// </summary>
	[Serializable]
	public class LogHistoryProperties
	{
		public string Key { get; set; }

		public string Value { get; set; }
	}

	[Serializable]
	public class LogHistoryResource
	{
		public string Key { get; set; }

		public string Value { get; set; }
	}

	/// <summary>
	/// Like LogHistoryModule, the constructor sets Name but leaves the inherited Id null. Duration
	/// is kept as a string.
	/// </summary>
	[Serializable]
	public class LogHistoryTest : ModelCommonProperties
	{
		public LogHistoryTest(string duration, DateTime finishTime, int finishTimeEpoch, List<LogHistoryMessage> messages, string name, string result, DateTime startTime, int startTimeEpoch)
		{
			Duration = duration;
			FinishTime = finishTime;
			FinishTimeEpoch = finishTimeEpoch;
			// The mutable List passed in is stored behind the read-only Messages property, so the
			// caller can still add or remove messages.
			Messages = messages;
			Name = name;
			Result = result;
			StartTime = startTime;
			StartTimeEpoch = startTimeEpoch;
		}

		public string Duration { get; }

		public DateTime FinishTime { get; }

		public int FinishTimeEpoch { get; }

		public IReadOnlyList<LogHistoryMessage> Messages { get; }

		public string Result { get; }

		public DateTime StartTime { get; }

		public int StartTimeEpoch { get; }
	}
}
