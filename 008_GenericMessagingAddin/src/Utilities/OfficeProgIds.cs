/*
 * Office COM ProgID strings for Word, Excel, Outlook and PowerPoint, kept as constants.
 */
namespace GenericMessagingAddin.Utilities
{
    public static class OfficeProgIds
    {
        public const string Word = "Word.Application";
        public const string Excel = "Excel.Application";
        public const string Outlook = "Outlook.Application";
        public const string PowerPoint = "PowerPoint.Application";
    }
}
