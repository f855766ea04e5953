// Stand-in for the Content Manager Service API client library and its server (not available here): see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Record = System.Collections.Generic.Dictionary<string, string>;

namespace HP.HPTRIM.Service.Client
{
    public class TrimClient : IDisposable
    {
        private readonly string _folder;
        private readonly Dictionary<string, List<Record>> _store = new Dictionary<string, List<Record>> { ["Record"] = new List<Record>(), ["Location"] = new List<Record>() };
        private string _impersonatedUser;

        /// <summary>
        /// This stub accepts only a file: URL and keeps records in a store.json file in that
        /// folder, unlike the real client, which sends requests to the service at the given web
        /// address.
        /// </summary>
        public TrimClient(string baseUri)
        {
            var uri = new Uri(baseUri);
            _folder = uri.IsFile ? Directory.CreateDirectory(uri.LocalPath).FullName : throw new NotSupportedException($"'{baseUri}' is not a file: URL");
            if (File.Exists(_folder + "/store.json"))
            {
                JsonConvert.PopulateObject(File.ReadAllText(_folder + "/store.json"), _store);
            }
        }

        public bool AlwaysSendBasicAuthHeader { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public ICredentials Credentials { get; set; }
        public ServiceClient ServiceClient { get; } = new ServiceClient();

        public void SetUserToImpersonate(string user_name) => _impersonatedUser = user_name;

        /// <summary>
        /// Here a query is only space-separated field:value terms with * wildcards, matched
        /// case-insensitively, whereas the real service parses its own search syntax on the server.
        /// </summary>
        public List<Record> Search(string object_type, string query, int start, int count)
        {
            var terms = query.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(term => term.Split(new[] { ':' }, 2)).ToList();
            if (terms.Any(term => term.Length < 2))
            {
                throw new ArgumentException($"'{query}' is not a query of field:value terms");
            }
            return _store[object_type].Where(item => terms.All(term => Regex.IsMatch(
                    item.TryGetValue(term[0], out var value) ? value : "",
                    "^" + Regex.Escape(term[1]).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase)))
                .Skip(start).Take(count).ToList();
        }

        public Record SaveRecord(string uri, Record fields)
        {
            if (uri == null)
            {
                uri = (_store["Record"].Count + 1).ToString();
                _store["Record"].Add(new Record { ["Uri"] = uri, ["Number"] = $"{DateTime.Now:yy}/{uri}" });
            }
            Change(uri, record => fields.ToList().ForEach(field => record[field.Key] = field.Value));
            return Find(uri);
        }

        public void StoreDocument(string uri, string file_path) => Change(uri, record =>
        {
            var revision = (record.TryGetValue("RevisionNumber", out var number) ? int.Parse(number) : 0) + 1;
            record["Document"] = Copy(file_path, $"{uri}-{revision}");
            record["RevisionNumber"] = revision.ToString();
            record.Remove("CheckedOutTo");
        });

        public void StoreRendition(string uri, string file_path, string rendition_type) => Change(uri, record => record[rendition_type + "Rendition"] = Copy(file_path, $"{uri}-{rendition_type}"));

        public void DownloadDocument(string uri, string file_path) => File.Copy(Path.Combine(_folder, Find(uri)["Document"]), file_path, true);

        public void CheckOut(string uri, string comments)
        {
            var user = new[] { _impersonatedUser, UserName, (Credentials as NetworkCredential)?.UserName, Environment.UserName }.First(name => !string.IsNullOrEmpty(name));
            Change(uri, record =>
            {
                record["CheckedOutTo"] = user;
                record["CheckedOutComments"] = comments;
            });
        }

        public void Dispose()
        {
        }

        private void Change(string uri, Action<Record> change)
        {
            change(Find(uri));
            File.WriteAllText(_folder + "/store.json", JsonConvert.SerializeObject(_store, Formatting.Indented));
        }

        private string Copy(string file_path, string name)
        {
            name += Path.GetExtension(file_path);
            File.Copy(file_path, Path.Combine(_folder, name), true);
            return name;
        }

        private Record Find(string uri) => _store["Record"].Find(record => record["Uri"] == uri) ?? throw new KeyNotFoundException($"No record has Uri {uri}");
    }

    public class ServiceClient
    {
        public bool CaptureSynchronizationContext { get; set; }
        public bool HandleCallbackOnUiThread { get; set; }
    }
}
