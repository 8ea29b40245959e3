/*
 * Serves two support-document requests: listing the PDF documents available locally and opening
 * one of them. Listing picks providers by request type and runs them one after another on a
 * thread-pool thread, with the request's UI language and English as the backup. The combined
 * groups then pass through DocumentSecurityAgent.EnforceSecurityRules, whose result decides
 * success. Launching hands the chosen file to FileLaunchAgent. Both methods turn exceptions into a
 * failed response instead of throwing.
 */
using TalviRio.PayloadTypes.SupportDocuments;
using TalviRio.PayloadTypes.SupportDocuments.GetSupportDocuments;
using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.SupportDocs.Utilities;
using TalviRio.SupportDocs.Services.WarrantyAgents;
using TalviRio.SupportDocs.Services.ManualAgents;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LaunchSupportDocument = TalviRio.PayloadTypes.SupportDocuments.LaunchSupportDocument;

namespace TalviRio.SupportDocs.Services
{
    class SupportDocsAgent
    {
        /// <summary>
        /// Gets locally accessible and signed support documents given user locale.
        /// </summary>
        /// <param name="request">SupportDocumentsRequest contains requested locale</param>
        /// <returns>SupportDocuments holds local grouping of PDF support documents, including protection status</returns>
        public async Task<SupportDocumentsResponse> GetSupportDocumentsAsync(SupportDocumentsRequest request)
        {
            SupportDocumentsResponse response = null;
            try
            {
                // A missing request or a blank UiLanguage fails at once without running any
                // provider. The culture is set before the providers run because they read their
                // labels through StringLoader.GetString.
                if (request != null && !string.IsNullOrWhiteSpace(request.UiLanguage))
                {
                    StringLoader.SetCulture(request.UiLanguage);

                    var documentProviders = new List<ISupportDocumentProvider>();
                    // A warranty request consults only the warranty terms provider. Every other
                    // request type consults the three manual providers in this order, which is
                    // also the order of their groups in the result.
                    switch(request.RequestType)
                    {
                        case RequestType.warranty:
                            documentProviders.Add(new ThinkWarrantyTermsProvider());
                            break;
                        default:
                            documentProviders.Add(new Windows10ManualProvider());
                            documentProviders.Add(new EvritraAndIdeaManualProvider());
                            documentProviders.Add(new LegacyThinkManualProvider());
                            break;
                    }

                    var documents = new List<Group>();

                    await Task.Run(() =>
                    {
                        foreach (var documentProvider in documentProviders)
                        {
                            // The backup language is fixed to "en". A provider that returns null
                            // or an empty list adds nothing.
                            var groups = documentProvider.GetApplicableDocuments(request.UiLanguage, "en");
                            if (groups != null && groups.Count > 0)
                                documents.AddRange(groups);
                        }
                    }).ConfigureAwait(true);

                    if(documents != null && documents.Count > 0)
                    {
                        // Item1 is the group list kept by the security rules and Item2 is a
                        // description. Success requires a non-empty Item1, and the description is
                        // passed on either way.
                        var securityResult = DocumentSecurityAgent.EnforceSecurityRules(documents, request.RequestType);
                        if (securityResult?.Item1 != null && securityResult.Item1.Count > 0)
                        {
                            response = new SupportDocumentsResponse()
                            {
                                Result = Result.success,
                                GroupList = securityResult.Item1,
                                ResultDescription = securityResult.Item2
                            };
                        }
                        else
                        {
                            var description = string.Empty;
                            // A null result from the security agent gets a fixed message, because
                            // there is no Item2 to report.
                            if(securityResult == null)
                            {
                                description = "Error in the document security agent.";
                            }
                            else
                            {
                                description = securityResult.Item2;
                            }

                            response = new SupportDocumentsResponse()
                            {
                                Result = Result.fail,
                                ResultDescription = description
                            };
                        }
                    }
                    else
                    {
                        response = new SupportDocumentsResponse()
                        {
                            Result = Result.fail,
                            ResultDescription = "GetSupportDocumentsAsync: No local documents found."
                        };
                    }

                }
                else
                {
                    response = new SupportDocumentsResponse()
                    {
                        Result = Result.fail,
                        ResultDescription = "GetSupportDocumentsAsync: Request object was incomplete."
                    };
                }
            }
            catch (Exception exc)
            {
                // Any exception, whether from a provider or from the security step, becomes a
                // failed response carrying the full exception text, so every path assigns
                // response.
                response = new SupportDocumentsResponse()
                {
                    Result = Result.fail,
                    ResultDescription = "GetSupportDocumentsAsync Failure: " + exc?.ToString()
                };
            }
            return response;
        }

        /// <summary>
        /// Launches a PDF support document found in the SupportDocument payload.
        /// </summary>
        /// <param name="request">Support document to be launched.</param>
        /// <returns></returns>
        public async Task<LaunchSupportDocument.SupportDocumentLaunchResponse> LaunchSupportDocumentAsync(LaunchSupportDocument.SupportDocumentLaunchRequest request)
        {
            LaunchSupportDocument.SupportDocumentLaunchResponse response = null;

            try
            {
                // LaunchFile runs on a thread-pool thread. Any exception it throws, including one
                // caused by a null request, surfaces at the await and becomes a failed response
                // below. Its own return value is passed through unchanged.
                await Task.Run(() =>
                {
                    response = FileLaunchAgent.LaunchFile(request.LaunchFile, request.RequestType);
                }).ConfigureAwait(true);
            }
            catch (Exception exc)
            {
                response = new LaunchSupportDocument.SupportDocumentLaunchResponse()
                {
                    Result = Result.fail,
                    ResultDescription = "LaunchSupportDocumentAsync Failure: " + exc?.ToString()
                };
            }

            return response;
        }
    }
}
