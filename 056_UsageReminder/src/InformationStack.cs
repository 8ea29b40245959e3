/*
 * Collects log lines under a name prefix and writes them as one DEBUG entry. The first appended
 * text shares a line with the prefix, each append ends with a newline, and PrintLogs does not
 * clear the buffer, so a second call logs everything again.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System.Text;

namespace UsageReminder
{
    public class InformationStack
    {
        private readonly StringBuilder _logStack;
        public InformationStack(string name)
        {
            _logStack = new StringBuilder();
            _logStack.Append($"{name}: ");
        }

        public void Append(string text)
        {
            _logStack.AppendLine(text);
        }

        public void PrintLogs()
        {
            Logger.Log(Logger.Level.DEBUG, _logStack.ToString());
        }
    }
}
