/*
 * Sets up the addin's process-wide services once: a static flag guards a single pass that fills
 * the shared instance container with one implementation per service interface, then installs two
 * file-check callbacks in the external signature validator. Callers invoke EnsureConfigured before
 * resolving any of these interfaces, and later calls do nothing.
 */
using GenericMessagingAddin.Services.Cloud;
using GenericMessagingAddin.Services.Evaluation;
using GenericMessagingAddin.Services.Preferences;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Services.Repositories.Resources;
using GenericMessagingAddin.Services.Repositories.Schedule;
using GenericMessagingAddin.Services.Repositories.Transaction;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Shared.Utilities;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using Evritra.CertificateValidation;

namespace GenericMessagingAddin.Entry
{
    public class AddinConfiguration
    {
        /// <summary>
        /// Static, so it spans the whole process; it is set before the work runs, so a call that
        /// re-enters during registration returns at once.
        /// </summary>
        private static bool _isConfigured;

        public static void EnsureConfigured()
        {
            if (!_isConfigured)
            {
                _isConfigured = true;

                RegisterImplementations();
                ConfigureSignatureValidator();
            }
        }

        private static void RegisterImplementations()
        {
            var instanceContainer = InstanceContainer.GetInstance();

            // The first three services come from their GetInstance accessors; the others are
            // constructed here, once, since this runs only on the first EnsureConfigured call.
            instanceContainer.RegisterInstance<IMachineInformationAgent>(MachineInformationAgent.GetInstance());
            instanceContainer.RegisterInstance<IConfigAgent>(ConfigAgent.GetInstance());
            instanceContainer.RegisterInstance<IMessageRespository>(LocalMessageRespository.GetInstance());
            instanceContainer.RegisterInstance<IMessageTransactionAgent>(new ActionHistoryRepository());
            instanceContainer.RegisterInstance<IMessageScheduleAgent>(new MessageScheduleRepository());
            instanceContainer.RegisterInstance<INoRequestedMessageScheduleAgent>(new NoRequestedMessageScheduleRepository());
            instanceContainer.RegisterInstance<IMessageCloseReasonAgent>(new MessageCloseReasonRepository());
            instanceContainer.RegisterInstance<ISettingsAgent>(new SettingsRepository());
            // Resolves IConfigAgent from the same container, so this must stay after the
            // ConfigAgent registration.
            instanceContainer.RegisterInstance<IPolicyAgent>(new PolicyAgent(instanceContainer.Resolve<IConfigAgent>()));
            instanceContainer.RegisterInstance<ICampaignDigestManager>(new CampaignDigestManager());
            instanceContainer.RegisterInstance<IMessageEvaluationAgent>(new MergedEvaluationAgent());
            instanceContainer.RegisterInstance<IMessageResourcesAgent>(new MessageResourceRepository());
        }

        private static void ConfigureSignatureValidator()
        {
            // Skipped when the validator already has callbacks. The first callback checks a file
            // through FileValidator, the second through a new XMLFileValidator; each passes a file
            // only when its status equals TrustStatus.Trusted, and any other status gives false.
            if (!ExternalSignatureValidator.IsConfigured())
            {
                ExternalSignatureValidator.Configure(
                    (file) => FileValidator.GetTrustStatus(file.FullName) == TrustStatus.Trusted,
                    (file) => new XMLFileValidator().GetTrustStatus(file.FullName) == TrustStatus.Trusted
                );
            }
        }
    }
}
