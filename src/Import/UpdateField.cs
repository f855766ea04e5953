/*
 * One field name and value to set on a record.
 */
namespace PriraTor.Connectors.MicroFocus.ContentManager.Import
{
    public class UpdateField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
