using System;

namespace NormeVik.Core.LSCWrapper
{
    /// <summary>
    /// The parts of a test id as Get-ItemsToScan writes it:
    /// "TEST_{name}:::{moduleId}.{diagnosticId}.{engineTestId}:::{shortParameter}:::1",
    /// for example "TEST_MEMORY_TEST:::3.1.12:::mt:::1".
    /// </summary>
    public class TestInformation
    {
        private const string SEPARATOR = ":::";

        /// <summary>
        /// The engine's test id.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The test name with its TEST_ prefix, as the engine names it.
        /// </summary>
        public string Name { get; private set; }

        public string ModuleId { get; private set; }

        /// <summary>
        /// "1" for a quick test, "2" for an extended one.
        /// </summary>
        public string DiagnosticId { get; private set; }

        public string ShortParameter { get; private set; }

        public static TestInformation FromTestId(string testId)
        {
            var parts = testId?.Split(new[] { SEPARATOR }, StringSplitOptions.None);
            var ids = parts?.Length >= 3 ? parts[1].Split('.') : null;
            if (ids == null || ids.Length != 3)
            {
                throw new ArgumentException($"'{testId}' is not a test id.", nameof(testId));
            }

            return new TestInformation
            {
                Name = parts[0],
                ModuleId = ids[0],
                DiagnosticId = ids[1],
                Id = ids[2],
                ShortParameter = parts[2]
            };
        }
    }
}
