/*
 * Stores an uploaded file as a rendition of an existing record, named by number or Uri, with the
 * rendition type picked from a fixed list. Both setting values pass through placeholder
 * replacement to TrimClientHelper.StoreRendition. The document reference that comes back is the
 * record's Number.
 */
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Actions
{
    [ActionDescriptor("NewRecordRendition", "New Record Rendition")]
    class NewRecordRenditionUploadProvider : IUploadDocument
    {
        const string RECORD = "Record";
        const string RENDITION_TYPE = "RenditionType";

        /// <summary>
        /// The first entry is the list setting's default.
        /// </summary>
        readonly string[] RENDITION_TYPES = new string[] { "OCR", "Longevity", "Redacted", "Other" };

        private readonly Connector _connector;
        public NewRecordRenditionUploadProvider(Connector connector) => _connector = connector;

        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string file_path, out string document_reference) =>
            TrimClientHelper.Run(_connector, context, connection_settings, upload_settings, out document_reference,
                (client, setting) => client.StoreRendition(setting(RECORD), file_path, setting(RENDITION_TYPE)));

        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            upload_settings.AddTextSetting(RECORD, RECORD, "The record's number or Uri");
            upload_settings.AddListSetting(RENDITION_TYPE, "Rendition Type", "The type of rendition", ConnectorEditModes.SelectList, RENDITION_TYPES[0], RENDITION_TYPES);
            return true;
        }
    }
}
