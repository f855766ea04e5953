/*
 * Lists locations for a browse field: the configured Query plus the typed text select up to
 * MaxResults locations, returned as Uri and Name pairs. Browse reads both settings by id, so
 * SettingDefinitions must have added them to browse_settings first. TrimClientHelper.Run opens the
 * client and turns any failure into an Error result.
 */
using System.Collections.Generic;
using PriraTor.Connectors.MicroFocus.ContentManager.Client.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Client.Actions
{
    [ActionDescriptor("LookupLocations", "Lookup Locations")]
    class KfiLookupLocationsQueryProvider : IKfiBrowse
    {
        const string QUERY = "Query";
        const string MAX_RESULTS = "MaxResults";

        private readonly Connector _connector;
        public KfiLookupLocationsQueryProvider(Connector connector) => _connector = connector;

        public ActionResult Browse(IContext context, ISettings connection_settings, ISettings browse_settings, string search_text, out IList<KeyValuePair<string, string>> items) =>
            TrimClientHelper.Run(_connector, context, connection_settings, browse_settings, out items,
                (client, setting) => client.Lookup("Location", setting(QUERY), "Uri", "Name", search_text, browse_settings[MAX_RESULTS].ValueAsInt32(50)));

        public bool SettingDefinitions(IContext context, ISettings browse_settings)
        {
            browse_settings.AddTextSetting(QUERY, QUERY, "i.e. Type:Person");
            browse_settings.AddTextSetting(MAX_RESULTS, "Max Results", "The most items to list", ConnectorTextBoxValidations.Integer, "50");
            return true;
        }
    }
}
