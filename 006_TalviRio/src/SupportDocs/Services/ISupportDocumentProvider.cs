/*
 * Contract that returns a list of Group items for a preferred and a backup language code.
 */
using System.Collections.Generic;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;

namespace TalviRio.SupportDocs.Services
{
    public interface ISupportDocumentProvider
    {
        List<Group> GetApplicableDocuments(string preferredLanguageCode, string backupLanguageCode);
    }
}
