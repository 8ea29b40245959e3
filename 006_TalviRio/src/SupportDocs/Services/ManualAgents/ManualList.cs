/*
 * Binds the JSON key Manuals to an array of Manual records.
 */
namespace TalviRio.SupportDocs.Services.ManualAgents
{
    using Newtonsoft.Json;

    public class ManualList
    {
        public Manual[] Manuals { get; set; }
    }
}
