/*
 * Converts status strings from the LDE API into the core result enums. Each public method parses
 * its input case-insensitively into an LDE-side enum and looks it up in a table that is rebuilt on
 * every call. When the parsed value has no entry, the method falls back to a fixed value.
 * ConsolidateScanResult first reduces a list of summary statuses to one through
 * SearchStatusForMoreRelevant and then maps that single status.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
namespace NormeVik.LdeApi.Mapper.Mappers
{
    public static class LogStatus
    {
        public static TestResultType ConsolidateTestResultType(string typeOfResult)
        {
            // The TryParse result is ignored, so a null or unparseable input leaves the enum's
            // zero value, which then goes through the same lookup. Numeric strings also parse:
            // "42" yields value 42 even if no member has it, and that value then falls to the
            // ERROR default below.
            Enum.TryParse(typeOfResult, true, out TestResultsEnums testResultsEnum);

            var testResultType = new Dictionary<TestResultsEnums, TestResultType>()
            {
                { TestResultsEnums.UNKNOWN, TestResultType.UNKNOWN},
                { TestResultsEnums.PASS, TestResultType.PASS},
                { TestResultsEnums.FATAL, TestResultType.FATAL},
                { TestResultsEnums.NOT_SELECTED, TestResultType.NA},
                { TestResultsEnums.NO_TEST, TestResultType.ERROR},
                { TestResultsEnums.OTHER,TestResultType.ERROR},
                { TestResultsEnums.CANCEL,TestResultType.CANCEL}
            };

            return testResultType.ContainsKey(testResultsEnum) ?
                testResultType[testResultsEnum] :
                TestResultType.ERROR;
        }

        public static MessageType GetMessageTypeFromString(string messageType)
        {
            Enum.TryParse(messageType, true, out LdeMessageTypeEnums ldeMessageTypeEnum);

            var messageEnums = new Dictionary<LdeMessageTypeEnums, MessageType>()
            {
                { LdeMessageTypeEnums.INFO, MessageType.INFO},
                { LdeMessageTypeEnums.CAUTION, MessageType.CAUTION},
                { LdeMessageTypeEnums.WARNING, MessageType.WARNING},
                { LdeMessageTypeEnums.ERROR, MessageType.ERROR},
                { LdeMessageTypeEnums.EXCEPTION, MessageType.INFO}
            };
            // Any parsed value outside these five keys, including an undefined number, is reported
            // as INFO.
            return messageEnums.ContainsKey(ldeMessageTypeEnum) ?
                messageEnums[ldeMessageTypeEnum] :
                MessageType.INFO;
        }

        public static OverallResultType ConsolidateScanResult(List<string> summaryTestList)
        {
            var summaryResultStatus = SearchStatusForMoreRelevant(summaryTestList);

            var resultType = new Dictionary<SummaryResultStatusEnums, OverallResultType>()
            {
                { SummaryResultStatusEnums.CANCELED, OverallResultType.CANCELED},
                { SummaryResultStatusEnums.ERROR, OverallResultType.ERROR},
                { SummaryResultStatusEnums.FAIL, OverallResultType.FAIL},
                { SummaryResultStatusEnums.SKIP, OverallResultType.PASS},
                { SummaryResultStatusEnums.PASS, OverallResultType.PASS}
            };

            // An unmapped status yields PASS, the same result SKIP gets from the table.
            return resultType.ContainsKey(summaryResultStatus) ?
                resultType[summaryResultStatus] :
                OverallResultType.PASS;
        }

        /// <summary>
        /// Returns the distinct parsed status with the largest underlying enum value, so the winner
        /// depends on how SummaryResultStatusEnums is declared. For example, ["pass","Fail"]
        /// returns whichever of PASS and FAIL has the higher value. An empty list gives the zero
        /// value, unparseable entries count as that zero value, and a null list throws
        /// ArgumentNullException from Select.
        /// </summary>
        private static SummaryResultStatusEnums SearchStatusForMoreRelevant(List<string> summaryTestList)
        {
            SummaryResultStatusEnums testResultStatus = summaryTestList.
                Select(summaryTest => {
                    Enum.TryParse(summaryTest, true, out SummaryResultStatusEnums summaryResults);
                    return summaryResults;
                }).
                GroupBy(result => result).
                Select(status => status.Key).
                OrderByDescending(status => status).
                FirstOrDefault();

            return testResultStatus;
        }
    }
}
