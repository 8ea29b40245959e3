/*
 * Gathers the strings and numbers used when mapping results: date and time formats, result and
 * group codes, resource keys, tool ids and module name prefixes.
 */
namespace NormeVik.Core.Constants
{
    public static class MapperConstants
    {
        public static readonly string DESCRIPTION_SUFFIX = "_DESCRIPTION";

        /// <summary>
        /// A TimeSpan custom format, which needs its colons escaped to print them as text. For
        /// example, 1 hour 2 minutes 3 seconds gives 01:02:03.
        /// </summary>
        public static readonly string ELAPSED_TIME = @"hh\:mm\:ss";

        public static readonly string FINAL_RESULT_CODE_FAIL = "FINAL_RESULT_CODE_FAIL";

        public static readonly string FINAL_RESULT_CODE_SUCCESS = "FINAL_RESULT_CODE_SUCCESS";

        /// <summary>
        /// Has no offset and no Z. The unquoted T is copied as text because T is not a format
        /// specifier.
        /// </summary>
        public static readonly string ISO_8601_DATE_FORMAT = "yyyy-MM-ddTHH:mm:ss";

        public static readonly string ISO_8601_DATE_FORMAT_WITHOUT_SEPARATOR = "yyyyMMdd'T'HHmmss";

        /// <summary>
        /// The Z is literal text, so the value formatted must already be in UTC for the suffix to
        /// hold.
        /// </summary>
        public static readonly string ISO_8601_DATE_FORMAT_ZERO_TIMEZONE = "yyyy-MM-dd'T'HH:mm:ss'Z'";

        /// <summary>
        /// The single-letter specifiers drop leading zeros, so a time of 09:07:03 is written as
        /// 9-7-3.
        /// </summary>
        public static readonly string CUSTOM_LOG_FILE_NAME_DATE_FORMAT = "yyyy-M-d_H-m-s";

        public static readonly string PROPERTY_DISPLAY_NAME = "DISPLAY_NAME";

        public static readonly string RESOURCE_INDEX = "INDEX";

        public static readonly string RESOURCE_TYPE = "RESOURCE_TYPE";

        /// <summary>
        /// The loop counter starts at 1, while progress runs from START_PERCENTAGE 0 to
        /// COMPLETE_PERCENTAGE 100.
        /// </summary>
        public static readonly int RESPONSE_CURRENT_LOOP = 1;

        public static readonly string RESULT_DESCRIPTION_FAIL = "FAIL";

        public static readonly int START_PERCENTAGE = 0;

        public static readonly int COMPLETE_PERCENTAGE = 100;

        public static readonly string NETWORK_INTERFACES_INDEX = "1";

        public static readonly string RECOVER_BAD_SECTORS_TOOL_ID = "50";

        public static readonly string THERMAL_TOOL_ID = "90";

        /// <summary>
        /// The word UTC is quoted literal text, and yy gives only a two-digit year.
        /// </summary>
        public static readonly string RFC_2822_DATE_FORMAT = "ddd, dd MMM yy HH:mm:ss 'UTC'";

        public static readonly string STORAGE_MODULE_NAME = "storage";

        public static readonly string TEST_GROUP_RESULT_FAIL = "GROUP_RESULT_FAIL";

        public static readonly string TEST_GROUP_RESULT_SUCCESS = "GROUP_RESULT_SUCCESS";

        public static readonly string TEST_PREFIX = "TEST_";

        public static readonly string TEST_RESULT_FAILURE = "FAILURE";

        public static readonly string UDI = "UDI";

        /// <summary>
        /// These three prefixes, for adapter, LDE and LDAR modules, each end in an underscore.
        /// </summary>
        public static readonly string ADAPTER_MODULE_TEMPLATE = "adapter_module_";
        
        public static readonly string LDE_MODULE_TEMPLATE = "lde_module_";
        
        public static readonly string LDAR_MODULE_TEMPLATE = "ldar_module_";
    }
}
