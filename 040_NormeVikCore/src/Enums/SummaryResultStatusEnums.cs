/*
 * Defines summary outcomes with lowercase Description text; PASS and FAIL alias PASSED and FAILED,
 * while SKIP (-1) and ERROR (5) get their own values.
 */
using System.ComponentModel;

namespace NormeVik.Core.Enums
{
    public enum SummaryResultStatusEnums
    {
        [Description("warning")]
        WARNING,
        [Description("not_applicable")]
        NOT_APPLICABLE,
        [Description("passed")]
        PASSED,
        [Description("canceled")]
        CANCELED,
        [Description("failed")]
        FAILED,
        PASS = PASSED,
        FAIL = FAILED,
        SKIP = -1,
        ERROR = 5
    }
}
