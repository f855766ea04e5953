/*
 * Holds what the bulk import editor binds to: page size, record query, the %Name% variables for
 * that query, and the fields to set after success or failure.
 */
using System.Collections.Generic;

namespace PriraTor.Connectors.MicroFocus.ContentManager.Import
{
    public class BulkImportSettings
    {
        public int PageSize { get; set; }
        public string Query { get; set; }
        public List<SearchVariable> SearchVariables { get; set; }
        public List<UpdateField> UpdateFieldsOnSuccess { get; set; }
        public List<UpdateField> UpdateFieldsOnError { get; set; }
    }
}
