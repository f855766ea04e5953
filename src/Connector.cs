/*
 * Defines a connector that registers its import, browse and upload action providers, declares the
 * connection settings they rely on, and turns those settings into a configured service client.
 * Each provider factory passes this connector instance to the provider it creates.
 * CreateServiceClient reads settings by the same constant keys that SettingDefinitions registers,
 * so the two must stay in step. Load, Unload and Heartbeat do no work and report success.
 */
using Core = PriraTor.Connectors.Sdk.Core;
using SdkClient = PriraTor.Connectors.Sdk.Client;
using HP.HPTRIM.Service.Client;
using System.Net;
using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client
{
    class Connector : IConnector
    {
        /// <summary>
        /// Setting keys shared by SettingDefinitions and CreateServiceClient; changing one changes
        /// which stored value is read.
        /// </summary>
        const string SERVICE_BASE_URL = "ServiceBaseUrl";
        const string AUTHENTICATION_TYPE = "AuthenticationType";
        const string USERNAME = "Username";
        const string PASSWORD = "Password";
        const string IMPERSONATE_USER = "ImpersonateUser";

        /// <summary>
        /// The array initializer can use BASIC and WINDOWS even though they are declared below,
        /// because they are compile-time constants. These are the list setting's choices, and the
        /// switch in CreateServiceClient handles exactly these two values.
        /// </summary>
        readonly string[] AUTHENTICATION_TYPES = new string[] { BASIC, WINDOWS };
        const string BASIC = "Basic";
        const string WINDOWS = "Windows";

        public string Id { get; } = "MicroFocus.ContentManager";
        public string DisplayName { get; } = "Micro Focus Content Manager (Service API)";
        public string Description { get; } = "Connector for Micro Focus Content Manager 9.X (requires Service API)";

        public string DocumentationPath { get; }

        public Connector()
        {

        }

        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            // ImportDocumentsProvider is registered for both the job and routing import
            // interfaces, each with its own factory that builds a new provider bound to this
            // connector.
            actions.RegsiterType<SdkClient.Actions.IJobImportDocuments, Actions.ImportDocumentsProvider>(() => new Actions.ImportDocumentsProvider(this));
            actions.RegsiterType<SdkClient.Actions.IRoutingImportDocuments, Actions.ImportDocumentsProvider>(() => new Actions.ImportDocumentsProvider(this));

            // Two providers share IKfiBrowse: one for locations and one for records.
            actions.RegsiterType<SdkClient.Actions.IKfiBrowse, Actions.KfiLookupLocationsQueryProvider>(() => new Actions.KfiLookupLocationsQueryProvider(this));
            actions.RegsiterType<SdkClient.Actions.IKfiBrowse, Actions.KfiLookupRecordsQueryProvider>(() => new Actions.KfiLookupRecordsQueryProvider(this));

            // Four upload providers share IUploadDocument, covering new records, new versions, new
            // renditions and metadata updates.
            actions.RegsiterType<SdkClient.Actions.IUploadDocument, Actions.NewRecordUploadProvider>(() => new Actions.NewRecordUploadProvider(this));
            actions.RegsiterType<SdkClient.Actions.IUploadDocument, Actions.NewRecordVersionUploadProvider>(() => new Actions.NewRecordVersionUploadProvider(this));
            actions.RegsiterType<SdkClient.Actions.IUploadDocument, Actions.NewRecordRenditionUploadProvider>(() => new Actions.NewRecordRenditionUploadProvider(this));
            actions.RegsiterType<SdkClient.Actions.IUploadDocument, Actions.UpdateRecordMetadataUploadProvider>(() => new Actions.UpdateRecordMetadataUploadProvider(this));
        }

        public bool SettingDefinitions(IContext context, ISettings connection_settings)
        {

            connection_settings.AddTextSetting(SERVICE_BASE_URL, "Service Base Url", "The Service API base url (i.e. http://hpecmsvr:8081/HPECMServiceAPI/)");
            // Basic is the preselected value, and SelectList mode limits the choice to
            // AUTHENTICATION_TYPES.
            connection_settings.AddListSetting(AUTHENTICATION_TYPE, "Authentication Type", "The authentication type to use when connecting to the API", ConnectorEditModes.SelectList, BASIC, AUTHENTICATION_TYPES);
            connection_settings.AddTextSetting(USERNAME, USERNAME, "The login username to use when connecting to the API");
            connection_settings.AddPasswordSetting(PASSWORD, PASSWORD, "The login password");
            connection_settings.AddTextSetting(IMPERSONATE_USER, "Impersonate User", "The user to impersonate");



            // Returns true unconditionally once all five settings have been added.
            return true;
        }

        /// <summary>
        /// Reports success without contacting the service, so it does not check connectivity.
        /// </summary>
        public ActionResult Heartbeat(IContext context)
        {
            return SdkClient.ActionResult.Success;
        }

        /// <summary>
        /// Reads all five settings, picks the credentials according to the authentication type,
        /// applies optional impersonation, and wraps the client in a TrimClientHelper with the
        /// context.
        /// </summary>
        public Library.TrimClientHelper CreateServiceClient(IContext context, ISettings connection_settings)
        {
            var service_url = connection_settings[SERVICE_BASE_URL].Value;
            var auth_mode = connection_settings[AUTHENTICATION_TYPE].Value;
            var username = connection_settings[USERNAME].Value;
            var password = connection_settings[PASSWORD].Value;
            var impersonate = connection_settings[IMPERSONATE_USER].Value;


            // Only the URL and auth mode are logged here, and the password is never logged.
            context.LogDebugMessage(Core.LogLevel.Diagnostic, $"Creating service client: BaseUri='{service_url}' Auth={auth_mode}");

            var trim_client = new TrimClient(service_url);
            // An auth value other than Basic or Windows matches no case, so no credentials are set
            // on the client.
            switch (auth_mode)
            {
                case BASIC:
                    context.LogDebugMessage(Core.LogLevel.Diagnostic, $"Using Basic authentication: Username='{username}'");
                    // Basic mode sends the header on every request instead of waiting for a
                    // challenge.
                    trim_client.AlwaysSendBasicAuthHeader = true;
                    trim_client.UserName = username;
                    trim_client.Password = password;
                    break;
                case WINDOWS:
                    // An empty or null username falls back to the process's default Windows
                    // credentials, and the password setting is ignored.
                    if (string.IsNullOrEmpty(username))
                    {
                        context.LogDebugMessage(Core.LogLevel.Diagnostic, $"Using Windows authentication with default credentials");
                        trim_client.AlwaysSendBasicAuthHeader = false;
                        trim_client.Credentials = CredentialCache.DefaultCredentials;
                    }
                    else
                    {
                        context.LogDebugMessage(Core.LogLevel.Diagnostic, $"Using Windows authentication: Username='{username}'");
                        trim_client.AlwaysSendBasicAuthHeader = false;
                        trim_client.Credentials = new NetworkCredential(username, password);
                    }
                    break;
            }

            // Impersonation is applied after authentication is configured, and only when a user
            // name is given.
            if (!string.IsNullOrEmpty(impersonate))
            {
                context.LogDebugMessage(Core.LogLevel.Diagnostic, $"Impersonating user '{impersonate}'");
                trim_client.SetUserToImpersonate(impersonate);
            }

            // Responses are not marshalled back to a captured synchronization context or a UI
            // thread.
            trim_client.ServiceClient.CaptureSynchronizationContext = false;
            trim_client.ServiceClient.HandleCallbackOnUiThread = false;

            return new Library.TrimClientHelper(context, trim_client);
        }

        public ActionResult Load(IContext context)
        {
            return SdkClient.ActionResult.Success;
        }

        public ActionResult Unload(IContext context)
        {
            return SdkClient.ActionResult.Success;
        }
    }
}
