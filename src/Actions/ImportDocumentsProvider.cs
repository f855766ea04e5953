/*
 * Provides a bulk import action that runs a record search and downloads the matching documents
 * into a target folder, and it also provides the settings editor for that action. ImportDocuments
 * reads the query, page size and JSON-encoded search variables and update-field lists from the
 * action settings. It substitutes context placeholders into the search variable values, then hands
 * everything to DocumentImporter and blocks until the import finishes. After a successful import,
 * the search variables are written back to the settings. Variables flagged SaveOnCompletion keep
 * their substituted values, and all others are restored to their configured text.
 * SettingDefinitions registers the settings and wires up handlers that keep the checkout comment
 * field in step with the checkbox and open a dialog to edit the query, variables and update
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PriraTor.Connectors.MicroFocus.ContentManager.Import;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Data;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.MicroFocus.ContentManager.UI.Wpf.Presenters;
using PriraTor.Connectors.MicroFocus.ContentManager.UI.Wpf.Views;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Actions
{
    [ActionDescriptor("BulkImportDocuments", "Bulk Import Documents", Description = "Bulk import documents using a search query.")]
    class ImportDocumentsProvider : IJobImportDocuments, IRoutingImportDocuments
    {
        /// <summary>
        /// These keys are used both to register each setting and to look it up again, so the stored
        /// key strings must stay as they are.
        /// </summary>
        const string SEARCH_FORM_POSITION = "SearchFormPosition";
        const string QUERY = "Query";
        const string PAGE_SIZE = "PageSize";
        const string SEARCH_VARIABLES = "SearchVariables";
        const string RETURN_RECORD_FIELDS = "ReturnRecordFields";
        const string UPDATE_RECORD_FIELDS_ON_SUCCESS = "UpdateRecordFields";
        const string UPDATE_RECORD_FIELDS_ON_ERROR = "UpdateRecordFieldsOnError";
        const string CHECKOUT = "Checkout";
        const string CHECKOUT_COMMENTS = "CheckoutComments";

        private readonly Connector _connector;
        public ImportDocumentsProvider(Connector connector)
        {
            // The connector is needed later to create service clients, both for an import run and
            // for the browse dialog.
            _connector = connector ?? throw new ArgumentNullException(nameof(connector));
        }
        public ActionResult ImportDocuments(IContext context, ISettings connection_settings, ISettings import_documents_settings, IEnumerable<string> files_to_import,
            IEnumerable<string> files_to_delete, string target_folder, out string returned_document_path, IDocumentReferenceCollection document_references)
        {
            // The out parameter must be assigned on every path, including the error returns, and
            // nothing below replaces this empty value.
            returned_document_path = "";
            try
            {
                using (var client = _connector.CreateServiceClient(context, connection_settings))
                {
                    var query = import_documents_settings[QUERY].Value;
                    // The fallback of 50 passed here matches the default registered for Page Size
                    // in SettingDefinitions.
                    var pageSize = import_documents_settings[PAGE_SIZE].ValueAsInt32(50);
                    
                    // An empty query is rejected before any settings are deserialized or any
                    // search is sent to the service.
                    if (string.IsNullOrEmpty(query))
                    {
                        context.LogDebugMessage(LogLevel.Fatal, "A valid query is required to search for documents to import");
                        context.LogUserErrorMessage("A valid query is required to search for documents to import");
                        return ActionResult.Error;
                    }

                    var searchVariables = JsonSerializer.Deserialize<SearchVariable[]>(import_documents_settings[SEARCH_VARIABLES].Value.NonNull()).NonNull().ToList();
                    // This list snapshots the configured values, index-aligned with
                    // searchVariables, before the loop below overwrites them in place. Without it,
                    // saving after success would replace every variable's template with its
                    // substituted value.
                    var originalSearchVariables = searchVariables.Select(item => item.Value).ToList();

                    var updateFieldsSuccess = import_documents_settings[UPDATE_RECORD_FIELDS_ON_SUCCESS].Value.NonNull();
                    var updateFieldsError = import_documents_settings[UPDATE_RECORD_FIELDS_ON_ERROR].Value.NonNull();

                    // ReturnFields drops empty entries from the comma split, so "Title,,Author,"
                    // gives [Title, Author]. A missing setting leaves ReturnFields null because of
                    // the null-conditional operator.
                    var recordImportOptions = new RecordImportOptions
                    {
                        ReturnFields = import_documents_settings[RETURN_RECORD_FIELDS].Value?.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries).ToList(),
                        UpdateFieldsOnSuccess = JsonSerializer.Deserialize<UpdateField[]>(updateFieldsSuccess).NonNull().ToList(),
                        UpdateFieldsOnError = JsonSerializer.Deserialize<UpdateField[]>(updateFieldsError).NonNull().ToList(),
                        Checkout = import_documents_settings[CHECKOUT].Checked,
                        CheckoutComments = import_documents_settings[CHECKOUT_COMMENTS].Value
                    };

                    // This changes the SearchVariable objects themselves, so the later save sees
                    // the substituted values.
                    searchVariables.ForEach(
                        search_variable =>
                        {
                            search_variable.Value = context.ReplacePlaceholders(search_variable.Value.NonNull());
                        });

                    // The search starts at page 1. GetAwaiter().GetResult() blocks this
                    // synchronous interface method on the async import and rethrows any failure
                    // unwrapped, to be handled by the catch below.
                    var result = DocumentImporter.ImportDocumentsAsync(context, client, target_folder, query, 1, pageSize, searchVariables, recordImportOptions).GetAwaiter().GetResult();

                    // Only save changes to search variables when the import is successful
                    if (result == ActionResult.Success)
                    {
                        // When no variable is marked SaveOnCompletion, the stored setting is left
                        // exactly as it was.
                        if (searchVariables.Any(i => i.SaveOnCompletion))
                        {
                            for (int i = 0; i < searchVariables.Count; i++)
                            {
                                // This restores the configured value for each variable that
                                // shouldn't be saved. For example, with A marked for saving and B
                                // not, A keeps its substituted value and B gets its original text
                                // back.
                                if (searchVariables[i].SaveOnCompletion == false)
                                    searchVariables[i].Value = originalSearchVariables[i];
                            }

                            context.LogDebugMessage(LogLevel.Debug, "Saving changes to search variables");
                            // The whole array is serialized again, so both the saved values and
                            // the restored ones are written in a single setting.
                            import_documents_settings[SEARCH_VARIABLES].Value = JsonSerializer.Serialize<SearchVariable[]>(searchVariables.ToArray());
                        }
                    }

                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one from JSON parsing or client creation, becomes
                // an Error result and is shown to the user.
                context.LogException(LogLevel.Error, ex);
                context.LogUserErrorMessage(ex.Message);
                return ActionResult.Error;
            }
        }

        public bool SettingDefinitions(IContext context, ISettings import_documents_settings)
        {
            import_documents_settings.AddBrowseSetting(QUERY, QUERY, "Enter the metadata query to use for finding records to be imported (i.e. OCRStatus:Requested)");
            import_documents_settings.AddTextSetting(PAGE_SIZE, "Page Size", "Page size for results returned by record search", ConnectorTextBoxValidations.Integer, "50");
            import_documents_settings.AddBrowseSetting(SEARCH_VARIABLES, "Search Variables", "Use the browse button to configure variables for use in the text or metadata query");
            import_documents_settings.AddTextSetting(RETURN_RECORD_FIELDS, "Return Fields", "Comma separated list of fields to also fetch and insert into the generated XML index file.");
            import_documents_settings.AddBrowseSetting(UPDATE_RECORD_FIELDS_ON_SUCCESS, "Update Fields on Success", "Update one or more record fields as they are downloaded.");
            import_documents_settings.AddBrowseSetting(UPDATE_RECORD_FIELDS_ON_ERROR, "Update Fields on Error", "Update one or more record fields on documents that fail to download.");
            import_documents_settings.AddCheckBoxSetting(CHECKOUT, "Check-out", "Check out records as they are downloaded.");
            import_documents_settings.AddTextSetting(CHECKOUT_COMMENTS, "Check-out Comments", "");

            // The handlers are subscribed each time this runs on a settings object. Initialisation
            // and changes share the same enabling rule.
            import_documents_settings.InitialisedForEdit += OnSettingsInitialise;
            import_documents_settings.SettingChanging += OnSettingChanging;
            import_documents_settings.SettingBrowsing += OnSettingBrowsing;

            return true;
        }

        private void OnSettingChanging(object sender, SettingChangingEventArgs e)
        {
            // The comments box is usable only while Check-out is ticked. The initialise handler
            // applies the same rule, so the state is already correct when the editor opens.
            e.ActionSettings[CHECKOUT_COMMENTS].Enabled = e.ActionSettings[CHECKOUT].Checked;
        }

        private void OnSettingsInitialise(object sender, SettingsInitialisedEventArgs e)
        {
            e.ActionSettings[CHECKOUT_COMMENTS].Enabled = e.ActionSettings[CHECKOUT].Checked;
        }

        private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
        {
            // The client stays open for the whole dialog so the presenter can use the service
            // while the user edits.
            using (var client = _connector.CreateServiceClient(e.Context, e.ConnectionSettings))
            {
                // The lists start empty, so the dialog still opens with blank lists if the JSON
                // parsing below fails.
                var settings = new BulkImportSettings
                {
                    PageSize = e.ActionSettings[PAGE_SIZE].ValueAsInt32(50),
                    Query = e.ActionSettings[QUERY].Value.NonNull(),
                    SearchVariables = new List<SearchVariable>(),
                    UpdateFieldsOnSuccess = new List<UpdateField>(),
                    UpdateFieldsOnError = new List<UpdateField>()
                };

                // The search variables and update fields are parsed in separate try blocks, so bad
                // search-variable JSON doesn't stop the update fields from loading.
                try
                {
                    var searchVariablesSetting = e.ActionSettings[SEARCH_VARIABLES].Value.NonNull();
                    settings.SearchVariables = JsonSerializer.Deserialize<SearchVariable[]>(searchVariablesSetting).NonNull().ToList();
                }
                catch (Exception ex)
                {
                    e.Context.LogException(LogLevel.Error, ex);
                    e.Context.LogUserErrorMessage("Unable to deserialize search variables setting");
                }

                try
                {
                    // If the success list fails to parse, the error list is never read, and both
                    // stay empty.
                    var updateFieldsSuccess = e.ActionSettings[UPDATE_RECORD_FIELDS_ON_SUCCESS].Value.NonNull();
                    settings.UpdateFieldsOnSuccess = JsonSerializer.Deserialize<UpdateField[]>(updateFieldsSuccess).NonNull().ToList();

                    var updateFieldsError = e.ActionSettings[UPDATE_RECORD_FIELDS_ON_ERROR].Value.NonNull();
                    settings.UpdateFieldsOnError = JsonSerializer.Deserialize<UpdateField[]>(updateFieldsError).NonNull().ToList();
                }
                catch (Exception ex)
                {
                    e.Context.LogException(LogLevel.Error, ex);
                    e.Context.LogUserErrorMessage("Unable to deserialize update fields setting");
                }

                var presenter = new BulkImportEditorPresenter(e.Context, client, settings);
                var view = new BulkImportEditorView();
                presenter.AttachView(view);

                // ShowDialog returns a nullable bool, and only true counts as accepted. False or
                // null falls through to cancel.
                if (view.ShowDialog() == true)
                {
                    // All four edited values are written back whichever browse button opened the
                    // dialog, because the editor changes them together.
                    e.ActionSettings[QUERY].Value = settings.Query;
                    e.ActionSettings[SEARCH_VARIABLES].Value = JsonSerializer.Serialize<SearchVariable[]>(settings.SearchVariables.ToArray());
                    e.ActionSettings[UPDATE_RECORD_FIELDS_ON_SUCCESS].Value = JsonSerializer.Serialize<UpdateField[]>(settings.UpdateFieldsOnSuccess.ToArray());
                    e.ActionSettings[UPDATE_RECORD_FIELDS_ON_ERROR].Value = JsonSerializer.Serialize<UpdateField[]>(settings.UpdateFieldsOnError.ToArray());

                    // NewValue is set only for the setting whose browse button was used, so the
                    // framework receives its new value through the event. The others were assigned
                    // directly above.
                    switch (e.CurrentSetting.Id)
                    {
                        case QUERY:
                            e.NewValue = e.ActionSettings[QUERY].Value;
                            break;
                        case SEARCH_VARIABLES:
                            e.NewValue = e.ActionSettings[SEARCH_VARIABLES].Value;
                            break;
                        case UPDATE_RECORD_FIELDS_ON_SUCCESS:
                            e.NewValue = e.ActionSettings[UPDATE_RECORD_FIELDS_ON_SUCCESS].Value;
                            break;
                        case UPDATE_RECORD_FIELDS_ON_ERROR:
                            e.NewValue = e.ActionSettings[UPDATE_RECORD_FIELDS_ON_ERROR].Value;
                            break;
                    }
                }
                else
                {
                    // Cancelling tells the caller the browse was abandoned, and the settings are
                    // left untouched.
                    e.Cancel = true;
                }
            }
        }
    }
}
