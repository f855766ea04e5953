/*
 * Sets fields on an existing record, given by number or Uri, from a JSON list of Name and Value
 * pairs, and returns the record's Number as the document reference. Both settings go through
 * placeholder replacement first.
 */
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.MicroFocus.ContentManager.Import;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Actions
{
    [ActionDescriptor("UpdateRecordMetadata", "Update Record Metadata")]
    class UpdateRecordMetadataUploadProvider : IUploadDocument
    {
        const string RECORD = "Record";
        const string FIELDS = "Fields";

        private readonly Connector _connector;
        public UpdateRecordMetadataUploadProvider(Connector connector) => _connector = connector;

        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string file_path, out string document_reference) =>
            TrimClientHelper.Run(_connector, context, connection_settings, upload_settings, out document_reference,
                (client, setting) => client.UpdateFields(setting(RECORD), JsonSerializer.Deserialize<UpdateField[]>(setting(FIELDS)).NonNull()));

        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            upload_settings.AddTextSetting(RECORD, RECORD, "The record's number or Uri");
            upload_settings.AddTextSetting(FIELDS, FIELDS, "A JSON list of Name and Value");
            return true;
        }
    }
}
