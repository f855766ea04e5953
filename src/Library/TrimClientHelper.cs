/*
 * Wraps a records service client for the connector's actions. Run opens a client for one action,
 * gives the action a reader for its settings, and turns any exception into a logged Error result.
 * Record operations accept a number or Uri, resolve it by searching all records, act on the Uri
 * and return the Number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HP.HPTRIM.Service.Client;
using PriraTor.Connectors.MicroFocus.ContentManager.Import;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Library
{
    class TrimClientHelper : IDisposable
    {
        private readonly IContext _context;
        private readonly TrimClient _client;

        public TrimClientHelper(IContext context, TrimClient client)
        {
            _context = context;
            _client = client;
        }

        public static ActionResult Run<T>(Connector connector, IContext context, ISettings connection_settings, ISettings action_settings, out T value,
            Func<TrimClientHelper, Func<string, string>, T> call)
        {
            value = default(T);
            try
            {
                using (var client = connector.CreateServiceClient(context, connection_settings))
                {
                    // The reader puts context placeholders into the setting's value and reads a
                    // null value as an empty string. The client is disposed before Success is
                    // returned.
                    value = call(client, id => context.ReplacePlaceholders(action_settings[id].Value.NonNull()));
                    return ActionResult.Success;
                }
            }
            catch (Exception ex)
            {
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Error;
            }
        }

        public List<Dictionary<string, string>> Search(string object_type, string query, int start, int count)
        {
            _context.LogDebugMessage(LogLevel.Debug, $"Searching {object_type}: '{query}' from {start}");
            return _client.Search(object_type, query, start, count);
        }

        public List<KeyValuePair<string, string>> Lookup(string object_type, string query, string key_field, string text_field, string search_text, int max_results) =>
            Search(object_type, $"{query} {text_field}:*{search_text?.Replace(' ', '*')}*", 0, max_results).Select(item => new KeyValuePair<string, string>(item[key_field], item[text_field])).ToList();

        public string CreateRecord(string record_type, string title, IEnumerable<UpdateField> fields, string file_path)
        {
            var values = fields.ToDictionary(field => field.Name, field => field.Value);
            // These are set after the custom fields, so they override any same-named entry in the
            // JSON list.
            values["RecordType"] = record_type;
            values["Title"] = title;
            _context.LogDebugMessage(LogLevel.Debug, $"Creating a {record_type} record");
            // SaveRecord with a null Uri creates the record. Its new Uri then goes through
            // StoreDocument, which checks in the file and returns the Number.
            return StoreDocument(_client.SaveRecord(null, values)["Uri"], file_path);
        }

        public string UpdateFields(string record, IEnumerable<UpdateField> fields) =>
            Call(record, "updating fields", uri => _client.SaveRecord(uri, fields.ToDictionary(field => field.Name, field => field.Value)));

        public string StoreDocument(string record, string file_path) => Call(record, "checking in " + file_path, uri => _client.StoreDocument(uri, file_path));

        public string StoreRendition(string record, string file_path, string rendition_type) =>
            Call(record, $"storing {file_path} as {rendition_type}", uri => _client.StoreRendition(uri, file_path, rendition_type));

        public string DownloadDocument(string record, string file_path) => Call(record, "downloading to " + file_path, uri => _client.DownloadDocument(uri, file_path));

        public string CheckOut(string record, string comments) => Call(record, "checking out", uri => _client.CheckOut(uri, comments));

        public void Dispose() => _client.Dispose();

        private string Call(string number_or_uri, string action, Action<string> call)
        {
            // Reads the whole record list on every call and takes the first record whose Number or
            // Uri equals the text, so either identifier works.
            var record = _client.Search("Record", "", 0, int.MaxValue).Find(item => item["Number"] == number_or_uri || item["Uri"] == number_or_uri)
                ?? throw new KeyNotFoundException($"Record '{number_or_uri}' was not found");
            _context.LogDebugMessage(LogLevel.Debug, $"Record {record["Number"]}: {action}");
            call(record["Uri"]);
            return record["Number"];
        }
    }
}
