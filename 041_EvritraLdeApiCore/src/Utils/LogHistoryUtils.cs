/*
 * The LogHistory name here refers to the JsonObjects type, not the Models class of the same name.
 * LogHistoryFilters comes from Models. JSON is parsed with a fixed date format and the invariant
 * culture, and parsed lists can then be narrowed with FilterLogHistory.
 */
using LogHistory = Evritra.LdeApi.Core.JsonObjects.LogHistory;
using Evritra.LdeApi.Core.Models;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Evritra.LdeApi.Core.Utils
{
	public static class LogHistoryUtils
	{
		/// <summary>
		/// Eight date digits, a literal T, then six digits for hours, minutes and seconds, all with
		/// no separators.
		/// </summary>
		private static readonly string _ffiLogHistoryDateFormat = "yyyyMMdd\'T\'HHmmss";
		private static readonly JsonSerializerSettings _serializerSettings = new JsonSerializerSettings { DateFormatString = _ffiLogHistoryDateFormat, Culture = CultureInfo.InvariantCulture };

		public static List<LogHistory> FilterLogHistory(List<LogHistory> logHistoryList, LogHistoryFilters logHistoryFilters)
		{
			// A null input returns null rather than an empty list.
			if (logHistoryList == null) return null;

			// Sorts newest finish time first. It keeps histories whose StartTime equals the
			// filter's StartTime when that is set later than MinValue; otherwise it keeps those
			// with any StartTime after MinValue. It then takes NumberOfLog items. Null filters
			// means a count of 0, so the result is an empty list.
			return logHistoryList.OrderByDescending(x => x.FinishTime)
			.Where(log => (logHistoryFilters?.StartTime > System.DateTime.MinValue)
			? log.StartTime == logHistoryFilters?.StartTime
			: log.StartTime > System.DateTime.MinValue)
			.Take(logHistoryFilters?.NumberOfLog ?? 0).ToList();
		}

		public static LogHistory ParseLogHistory(string logHistoryJson)
		{
			return JsonConvert.DeserializeObject<LogHistory>(logHistoryJson, _serializerSettings);
		}

		public static List<LogHistory> ParseLogHistoryList(string logHistoryListJson)
		{
			return JsonConvert.DeserializeObject<List<LogHistory>>(logHistoryListJson, _serializerSettings);
		}
	}
}
