/*
 * Exception that RunAutoScript throws when the script engine answers with one of its recognised
 * error codes.
 */
using System;

namespace Telrevex.ConnectionSettings
{
    public class AutoScriptEvaluationException : ApplicationException {
        public AutoScriptEvaluationException() {
        }

        public AutoScriptEvaluationException(string str) : base(str) {
        }

        public AutoScriptEvaluationException(string str, System.Exception exc) : base(str, exc) {
        }
    }
}
