/*
 * A named value that replaces %Name% in a bulk import query.
 */
namespace PriraTor.Connectors.MicroFocus.ContentManager.Import
{
    public class SearchVariable
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool SaveOnCompletion { get; set; }
    }
}
