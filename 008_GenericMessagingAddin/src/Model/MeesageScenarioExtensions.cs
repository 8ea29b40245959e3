namespace GenericMessagingAddin.Model
{
    /// <summary>
    /// The toast "scenario" attribute value of a scenario: its name with a lower-case first letter
    /// (Normal -> "normal", IncomingCall -> "incomingCall").
    /// </summary>
    public static class MeesageScenarioExtensions
    {
        public static string ToLowerString(this MeesageScenario scenario)
        {
            string name = scenario.ToString();
            return char.ToLowerInvariant(name[0]) + name.Substring(1);
        }
    }
}
