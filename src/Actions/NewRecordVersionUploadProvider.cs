/*
 * Checks an uploaded file in as the next version of an existing record, given by number or Uri,
 * and returns that record's Number as the document reference. The Record value goes through
 * placeholder replacement before the lookup, and a record that is not found makes Run return
 * Error.
 */
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Actions
{
    [ActionDescriptor("NewRecordVersion", "New Record Version")]
    class NewRecordVersionUploadProvider : IUploadDocument
    {
        const string RECORD = "Record";

        private readonly Connector _connector;
        public NewRecordVersionUploadProvider(Connector connector) => _connector = connector;

        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string file_path, out string document_reference) =>
            TrimClientHelper.Run(_connector, context, connection_settings, upload_settings, out document_reference,
                (client, setting) => client.StoreDocument(setting(RECORD), file_path));

        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            upload_settings.AddTextSetting(RECORD, RECORD, "The record's number or Uri");
            return true;
        }
    }
}
