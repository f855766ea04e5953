// Stand-in for the host SDK (not available here): what the connector uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Data;

namespace PriraTor.Connectors.Sdk.Core
{
    public enum LogLevel
    {
        Diagnostic, Debug, Error, Fatal
    }
}

namespace PriraTor.Connectors.Sdk.Client
{
    public enum ActionResult
    {
        Success, Error
    }

    public enum ConnectorEditModes
    {
        SelectList
    }

    public enum ConnectorTextBoxValidations
    {
        Integer
    }

    public interface IConnector
    {
        string DisplayName { get; }
        void RegisterActions(IContext context, IConnectorActions actions);
        bool SettingDefinitions(IContext context, ISettings connection_settings);
        ActionResult Heartbeat(IContext context);
        ActionResult Load(IContext context);
    }

    public interface IContext
    {
        void LogDebugMessage(LogLevel level, string message);
        void LogUserErrorMessage(string message);
        void LogException(LogLevel level, Exception exception);
        string ReplacePlaceholders(string text);
    }

    public interface IConnectorActions
    {
        void RegsiterType<TAction, TProvider>(Func<TProvider> create) where TProvider : TAction;
    }

    public interface ISetting
    {
        string Id { get; }
        string Value { get; set; }
        bool Checked { get; }
        bool Enabled { get; set; }
    }

    public interface ISettings
    {
        ISetting this[string id] { get; }
        void AddTextSetting(string id, string name, string description, ConnectorTextBoxValidations validation = 0, string value = null);
        void AddListSetting(string id, string name, string description, ConnectorEditModes mode, string value, string[] items);
        void AddPasswordSetting(string id, string name, string description);
        void AddBrowseSetting(string id, string name, string description);
        void AddCheckBoxSetting(string id, string name, string description);
        event EventHandler<SettingsInitialisedEventArgs> InitialisedForEdit;
        event EventHandler<SettingChangingEventArgs> SettingChanging;
        event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;
    }

    public class SettingsInitialisedEventArgs : EventArgs
    {
        public ISettings ActionSettings { get; set; }
    }

    public class SettingChangingEventArgs : EventArgs
    {
        public ISettings ActionSettings { get; set; }
    }

    public class SettingBrowsingEventArgs : CancelEventArgs
    {
        public IContext Context { get; set; }
        public ISettings ConnectionSettings { get; set; }
        public ISettings ActionSettings { get; set; }
        public ISetting CurrentSetting { get; set; }
        public string NewValue { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Client.Actions
{
    public interface IJobImportDocuments
    {
        bool SettingDefinitions(IContext context, ISettings import_documents_settings);
        ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings, IEnumerable<string> files_to_import,
            IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references);
    }

    public interface IRoutingImportDocuments : IJobImportDocuments
    {
    }

    public interface IUploadDocument
    {
        bool SettingDefinitions(IContext context, ISettings upload_settings);
        ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, string file_path, out string document_reference);
    }

    public interface IKfiBrowse
    {
        bool SettingDefinitions(IContext context, ISettings browse_settings);
        ActionResult Browse(IContext context, ISettings connection_settings, ISettings browse_settings, string search_text, out IList<KeyValuePair<string, string>> items);
    }

    public class ActionDescriptorAttribute : Attribute
    {
        public ActionDescriptorAttribute(string id, string name) => Id = id;

        public string Id { get; }
        public string Description { get; set; }
    }
}

namespace PriraTor.Connectors.Sdk.Data
{
    public interface IDocumentReferenceCollection
    {
    }
}

namespace PriraTor.Connectors.Sdk.Common
{
    public static class JsonSerializer
    {
        public static string Serialize<T>(T value) => JsonConvert.SerializeObject(value);
        public static T Deserialize<T>(string json) => string.IsNullOrEmpty(json) ? default(T) : JsonConvert.DeserializeObject<T>(json);
    }
}

namespace PriraTor.Connectors.Sdk.Extensions
{
    public static class SdkExtensions
    {
        public static string NonNull(this string value) => value ?? "";
        public static T[] NonNull<T>(this T[] values) => values ?? Array.Empty<T>();
        public static int ValueAsInt32(this ISetting setting, int default_value) => int.TryParse(setting.Value, out var value) ? value : default_value;
    }
}
