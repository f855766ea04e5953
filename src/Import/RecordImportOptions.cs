/*
 * Options DocumentImporter applies to each record: extra XML fields, fields to set on success or
 * failure, and an optional check-out with comments.
 */
using System.Collections.Generic;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Import
{
    class RecordImportOptions
    {
        public List<string> ReturnFields { get; set; }
        public List<UpdateField> UpdateFieldsOnSuccess { get; set; }
        public List<UpdateField> UpdateFieldsOnError { get; set; }
        public bool Checkout { get; set; }
        public string CheckoutComments { get; set; }
    }
}
