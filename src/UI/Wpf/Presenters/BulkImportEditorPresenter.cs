/*
 * Connects the bulk import editor window to its settings. The window binds directly to the
 * BulkImportSettings object, and the Test button runs the query with its variables filled in and
 * shows how many records match.
 */
using System;
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.MicroFocus.ContentManager.Import;
using PriraTor.Connectors.MicroFocus.ContentManager.UI.Wpf.Views;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.MicroFocus.ContentManager.UI.Wpf.Presenters
{
    class BulkImportEditorPresenter
    {
        private readonly IContext _context;
        private readonly TrimClientHelper _client;
        private readonly BulkImportSettings _settings;

        public BulkImportEditorPresenter(IContext context, TrimClientHelper client, BulkImportSettings settings)
        {
            _context = context;
            _client = client;
            _settings = settings;
        }

        public void AttachView(BulkImportEditorView view)
        {
            view.DataContext = _settings;
            view.TestButton.Click += (sender, e) =>
            {
                try
                {
                    var query = DocumentImporter.ReplaceSearchVariables(_settings.Query, _settings.SearchVariables);
                    // Counts by fetching every match from position 0. Any failure, such as a bad
                    // query, is logged and its message is shown instead of being rethrown.
                    view.TestResult.Text = $"{_client.Search("Record", query, 0, int.MaxValue).Count} records found";
                }
                catch (Exception ex)
                {
                    _context.LogException(LogLevel.Error, ex);
                    view.TestResult.Text = ex.Message;
                }
            };
        }
    }
}
