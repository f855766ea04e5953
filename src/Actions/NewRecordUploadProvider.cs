/*
 * Creates a new record of the configured type from an uploaded file and returns the new record's
 * Number as the document reference. The type, title and JSON field list are read through
 * placeholder replacement. TrimClientHelper.CreateRecord then saves the record and checks the file
 * in as its document.
 */
using System;
using System.IO;
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.MicroFocus.ContentManager.Import;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Actions
{
    [ActionDescriptor("NewRecord", "New Record")]
    class NewRecordUploadProvider : IUploadDocument
    {
        const string RECORD_TYPE = "RecordType";
        const string TITLE = "Title";
        const string FIELDS = "Fields";

        private readonly Connector _connector;
        public NewRecordUploadProvider(Connector connector) => _connector = connector;

        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string file_path, out string document_reference) =>
            TrimClientHelper.Run(_connector, context, connection_settings, upload_settings, out document_reference,
                (client, setting) =>
                {
                    var recordType = setting(RECORD_TYPE);
                    var title = setting(TITLE);
                    // Checked before any call, so a blank type creates nothing. Run catches the
                    // exception and shows its message to the user.
                    if (recordType == "")
                    {
                        throw new ArgumentException("A record type is required");
                    }
                    // An empty Title falls back to the file name without extension, so
                    // 'in/Report.pdf' gives 'Report'. An empty Fields deserializes to null, which
                    // NonNull turns into an empty array. Fields looks like
                    // [{"Name":"Author","Value":"X"}].
                    return client.CreateRecord(recordType, title == "" ? Path.GetFileNameWithoutExtension(file_path) : title, JsonSerializer.Deserialize<UpdateField[]>(setting(FIELDS)).NonNull(), file_path);
                });

        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            upload_settings.AddTextSetting(RECORD_TYPE, "Record Type", "The new record's type");
            upload_settings.AddTextSetting(TITLE, TITLE, "Empty for the file's name");
            upload_settings.AddTextSetting(FIELDS, FIELDS, "A JSON list of Name and Value");
            return true;
        }
    }
}
