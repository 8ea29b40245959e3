using Evritra.Uds.ClientEvents.Model;
using Evritra.Uds.ClientEvents.Services;
using Evritra.Uds.ClientEvents.Services.Endpoints;
using Evritra.Uds.ClientEvents.Services.Repositories;
using Evritra.Uds.ClientEvents.Utilities;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

using System;
using System.IO;

namespace Evritra.Uds.ClientEvents
{
    /// <summary>
    /// Client used for using Client Events SDK.
    /// </summary>
    public class EventClient
    {
        /// <summary>
        /// Private so that instances come only from the Builder, which starts from the default
        /// cloud and may replace it later.
        /// </summary>
        private EventClient()
        {
            Cloud = CloudDetails.Default;
        }

        /// <summary>
        /// Implements the builder pattern to make constructing a
        /// client easier.
        /// </summary>
        public class Builder
        {
            /// <summary>
            /// Gets the directory this client will store data to.
            /// </summary>
            public string DataDirectory { get; private set; }

            /// <summary>
            /// Gets the filename the SDK will store data to.
            /// </summary>
            public string DataFilename { get; private set; }

            /// <summary>
            /// Gets the product information for events.
            /// </summary>
            internal ProductContext ProductContext { get; private set; }

            /// <summary>
            /// Gets the factory when a logger is provided.
            /// </summary>
            internal ILoggerFactory DebugLoggerFactory { get; private set; }

            /// <summary>
            /// The builder fills in this instance step by step, so Build hands back the same object
            /// and a builder should not be reused for a second client.
            /// </summary>
            private readonly EventClient _eventClient = new EventClient();

            private IHttpClient HttpClient { get; set; }

            private IValidator Validator { get; set; }

            /// <summary>
            /// Specifies the product information events will represent from this client.
            /// </summary>
            /// <param name="productId">Product ID, which cannot be empty.</param>
            /// <param name="productVersion">Version for the application.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder ForProduct(string productId, string productVersion)
            {
                // The ID is not checked here; an empty product ID is rejected only later, in
                // Build.
                return ForProduct(new ProductContext(productId, productVersion));
            }

            /// <summary>
            /// Specifies the product information events will represent from this client.
            /// </summary>
            /// <param name="context">Product information for events.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder ForProduct(ProductContext context)
            {
                ProductContext = context;
                return this;
            }

            /// <summary>
            /// Specifies a logger where debugging will be sent to.
            /// </summary>
            /// <param name="factory">A factory instance, not a created logger.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder UsingLogger(ILoggerFactory factory)
            {
                DebugLoggerFactory = factory;
                return this;
            }

            /// <summary>
            /// Specifies a default Context to include on all events logged.
            /// </summary>
            /// <param name="context">Default context to include on events.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder WithDefaultContext(Context context)
            {
                // Saved on the client straight away; Build fills in its Product only when it is
                // missing or has no ID.
                _eventClient.DefaultProductContext = context;
                return this;
            }

            /// <summary>
            /// Specifies the directory to use for storage of data.
            /// </summary>
            /// <param name="directory">Directory to use, caller must have permission to read/write.</param>
            /// <param name="filename">The database file name the SDK will use.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder UsingStorage(string directory, string filename)
            {
                // The directory must already exist; it is never created here.
                if (!Directory.Exists(directory))
                {
                    throw new DirectoryNotFoundException($"The directory '{directory}' does not exist.");
                }

                // Relative input is resolved against the current working directory before the
                // rooted check runs.
                directory = Path.GetFullPath(directory);

                if (!Path.IsPathRooted(directory))
                {
                    throw new ArgumentException($"The directory '{directory}' must be an absolute path.");
                }

                // Rejects empty names and names holding path separators or other invalid
                // characters, so the file always lands inside the checked directory.
                if (string.IsNullOrWhiteSpace(filename) || filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    throw new ArgumentException($"The filename '{filename}' is invalid.");
                }

                var dbFilePath = System.IO.Path.Combine(directory, filename);

                if (!Path.IsPathRooted(dbFilePath))
                {
                    throw new ArgumentException($"The combined path '{dbFilePath}' must be absolute.");
                }

                DataDirectory = directory;
                DataFilename = filename;
                return this;
            }

            /// <summary>
            /// Specifies the cloud location to gather the policy from.
            /// </summary>
            /// <param name="policyPath">Uri to the newly updated policy.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder UsingCloud(Uri policyPath)
            {
                // A custom location still uses the production public key, so the policy it serves
                // must be signed with the matching key.
                return UsingCloud(new CloudDetails
                {
                    PolicyLocation = policyPath,
                    Description = "custom",
                    ContentPublicKey = Constants.SdkSericesPublicKeyProd,
                });
            }

            /// <summary>
            /// Specifies the cloud details to gather the policy from.
            /// </summary>
            /// <param name="cloud">Location of the policy.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder UsingCloud(CloudDetails cloud)
            {
                if (cloud == null)
                {
                    throw new ArgumentNullException(nameof(cloud));
                }

                if (string.IsNullOrEmpty(cloud.ContentPublicKey))
                {
                    throw new ArgumentException("Public key cannot be null or empty.");
                }

                if (cloud.PolicyLocation == null)
                {
                    throw new ArgumentNullException(nameof(cloud.PolicyLocation));
                }

                // The scheme is read before the absolute check, and Uri.Scheme throws for a
                // relative Uri, so a relative Uri fails here with that exception instead.
                if (cloud.PolicyLocation.Scheme != Uri.UriSchemeHttps)
                {
                    throw new ArgumentException($"The URI '{cloud.PolicyLocation}' must be HTTPS.");
                }

                if (!cloud.PolicyLocation.IsAbsoluteUri)
                {
                    throw new ArgumentException($"The URI '{cloud.PolicyLocation}' must be absolute.");
                }

                // Replaces the cloud the constructor set, so the validator and policy agent built
                // later use these details.
                _eventClient.Cloud = cloud;
                return this;
            }

            /// <summary>
            /// Specifies the directory to use for storage of data.
            /// </summary>
            /// <param name="directory">Directory to use, caller must have permission to read/write.</param>
            /// <returns>Instance of current builder for chaining.</returns>
            public Builder UsingStorage(string directory)
            {
                if (ProductContext == null)
                {
                    throw new InvalidOperationException("Product context must be set before storage.");
                }

                // Use the product ID as the database name
                return UsingStorage(directory, ProductContext.ProductId);
            }

            /// <summary>
            /// Returns an instance of EventClient after validating the Builder configuration.
            /// </summary>
            /// <returns>An instance of EventClient.</returns>
            public EventClient Build()
            {
                // These checks must run before any storage or network objects are created, so bad
                // configuration fails without opening the database.
                if (ProductContext == null)
                {
                    throw new InvalidOperationException("Product context must be set.");
                }

                // Validate product context
                if (string.IsNullOrEmpty(ProductContext.ProductId))
                {
                    throw new InvalidOperationException("Product ID must be set in ProductContext");
                }

                if (string.IsNullOrEmpty(DataDirectory))
                {
                    throw new InvalidOperationException("Storage path must be set.");
                }

                // If null, set to a null logger so nothing is logged by default.
                var loggerFactory = DebugLoggerFactory ?? NullLoggerFactory.Instance;

                // ".db" is always appended, so UsingStorage("C:\\data", "app") gives
                // C:\\data\\app.db.
                var databaseFilePath = Path.Combine(DataDirectory, DataFilename + ".db");
                // All three repositories share this single database instance.
                var database = new EventDatabase(databaseFilePath, loggerFactory.CreateLogger<EventDatabase>());
                var eventRepository = new EventRepository(database);
                var policyRepository = new PolicyRepository(database);

                // If there was no default context associated in the builder then
                // create a new instance and assign the product. Otherwise just
                // take the product information passed into the client builder.
                if (_eventClient.DefaultProductContext == null)
                {
                    // When no default context was given, the builder's product context becomes the
                    // product on every event.
                    _eventClient.DefaultProductContext = new Context { Product = ProductContext };
                }
                else if (string.IsNullOrWhiteSpace(_eventClient.DefaultProductContext?.Product?.ProductId))
                {
                    // A supplied context that has no product ID takes the builder's product, but
                    // its other fields are kept.
                    _eventClient.DefaultProductContext.Product = ProductContext;
                }

                // Ensure sdk info is set
                _eventClient.DefaultProductContext.Product.CollectSdkVersion = ContextUtility.GetCurrentSdkVersion();

                // The injected test doubles win; otherwise the real validator checks signatures
                // against the configured cloud key.
                var validator = Validator ?? new Validator(_eventClient.Cloud);

                // The HTTP headers are taken from the product after its SDK version has been set
                // above, so this line must stay after that assignment.
                var http = HttpClient ?? new HttpWrapper(loggerFactory.CreateLogger<HttpWrapper>(), _eventClient.DefaultProductContext.Product);

                var policyProvider = new PolicyAgent(http, validator, policyRepository, _eventClient.Cloud, loggerFactory.CreateLogger<PolicyAgent>());

                var syncAgent = new UdsSyncAgent(http, loggerFactory.CreateLogger<UdsSyncAgent>());

                var syncHistoryRepo = new SyncHistoryRepository(database);
                // The sync process gets the builder's ProductContext, which may be a different
                // object from the one in the default context.
                _eventClient.Sync = new SyncProcess(syncHistoryRepo, eventRepository, policyProvider, syncAgent, ProductContext, http, loggerFactory.CreateLogger<SyncProcess>());

                _eventClient.InfoProvider = new InfoProvider(policyProvider, eventRepository);

                _eventClient.EventLogger = new EventLogger(eventRepository, loggerFactory.CreateLogger<EventLogger>(), _eventClient.DefaultProductContext);

                // Only the safe descriptions are logged, so the full public key never appears in
                // the log.
                loggerFactory.CreateLogger<ClientEvent>()
                    .LogInformation($"EventClient created. DB: {databaseFilePath} Product: {_eventClient.DefaultProductContext?.Product?.GetSafeDescription()}. Cloud: {_eventClient.Cloud.GetSafeDescription()}.");
                return _eventClient;
            }

            /// <summary>
            /// Intended only for testing.
            /// </summary>
            /// <param name="http">http instance.</param>
            /// <returns>Builder instance.</returns>
            internal Builder UsingHttp(IHttpClient http)
            {
                // Null is rejected so that Build never falls back silently to a real network
                // client in tests.
                if (http == null)
                {
                    throw new ArgumentNullException(nameof(http));
                }

                HttpClient = http;
                return this;
            }

            /// <summary>
            /// Intended only for testing.
            /// </summary>
            /// <param name="validator">validator instance.</param>
            /// <returns>Builder instance.</returns>
            internal Builder UsingValidator(IValidator validator)
            {
                // Null is rejected so that a test never falls back silently to real signature
                // checks.
                if (validator == null)
                {
                    throw new ArgumentNullException(nameof(validator));
                }

                Validator = validator;
                return this;
            }
        }

        /// <summary>
        /// Gets the location of the cloud to gather policies from.
        /// </summary>
        public CloudDetails Cloud { get; private set; }

        /// <summary>
        /// Gets the default properties to merge with all collected events.
        /// </summary>
        internal Context DefaultProductContext { get; private set; }

        /// <summary>
        /// Gets the logger interface used for logging events.
        /// </summary>
        public EventLogger EventLogger { get; private set; }

        /// <summary>
        /// Gets the provider for retrieving info about a particular product.
        /// </summary>
        public InfoProvider InfoProvider { get; private set; }

        /// <summary>
        /// Gets the sync processor.
        /// </summary>
        public SyncProcess Sync { get; private set; }
    }
}
