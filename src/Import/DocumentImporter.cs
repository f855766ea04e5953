/*
 * Exports the records matching a query to a folder. Each record's document is downloaded and an
 * XML file of its fields is written beside it. The record is then updated with the success fields
 * and, if asked, checked out; a failure applies the error fields instead. ReplaceSearchVariables
 * fills in %Name% markers before every page search and also serves the editor's test button.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Import
{
    static class DocumentImporter
    {
        /// <summary>
        /// Variables apply in list order, each on the text left by the ones before it, so
        /// 'Number:%Next%' with Next = 5 gives 'Number:5'.
        /// </summary>
        public static string ReplaceSearchVariables(string query, IEnumerable<SearchVariable> search_variables) =>
            search_variables.Aggregate(query, (text, variable) => text.Replace("%" + variable.Name + "%", variable.Value));

        /// <summary>
        /// Reads all pages before any record changes, so that updated records do not shift them.
        /// </summary>
        public static Task<ActionResult> ImportDocumentsAsync(IContext context, TrimClientHelper client, string target_folder, string query, int page, int page_size,
            List<SearchVariable> search_variables, RecordImportOptions options) => Task.Run(() =>
        {
            // Pages count from 1, so page 3 with page_size 50 starts at (3 - 1) * 50 = 100. The
            // first empty page ends the scan.
            var records = Enumerable.Range(page, int.MaxValue - page)
                .Select(number => client.Search("Record", ReplaceSearchVariables(query, search_variables), (number - 1) * page_size, page_size))
                .TakeWhile(found => found.Count > 0).SelectMany(found => found).ToList();

            var result = ActionResult.Success;
            foreach (var record in records)
            {
                var uri = record["Uri"];
                try
                {
                    // The file is named by Uri plus the stored document's extension, so Uri 7 with
                    // Document '7-2.pdf' is saved as '7.pdf'. A record with no Document field
                    // throws here.
                    client.DownloadDocument(uri, Path.Combine(target_folder, uri + Path.GetExtension(record["Document"])));
                    var fields = new[] { "Uri", "Number", "Title" }.Concat(options.ReturnFields ?? new List<string>());
                    new XElement("Record", fields.Select(field => new XElement(field, record.TryGetValue(field, out var value) ? value : "")))
                        .Save(Path.Combine(target_folder, uri + ".xml"));
                    client.UpdateFields(uri, options.UpdateFieldsOnSuccess);
                    if (options.Checkout)
                    {
                        client.CheckOut(uri, options.CheckoutComments);
                    }
                }
                catch (Exception ex)
                {
                    // A failing record is logged and given the error fields, and the loop goes on
                    // with the rest. Any failure makes the whole result Error, and steps already
                    // done for that record stay done.
                    context.LogException(LogLevel.Error, ex);
                    client.UpdateFields(uri, options.UpdateFieldsOnError);
                    result = ActionResult.Error;
                }
            }
            return result;
        });
    }
}
