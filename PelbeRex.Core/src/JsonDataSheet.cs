/*
 * Holds a data sheet's descriptive fields, its column definitions and its rows, each row a map
 * from string key to string value; both lists start empty, not null.
 */
using System.Collections.Generic;

namespace PelbeRex.Core
{
    internal class JsonDataSheet
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string PackageName { get; set; }
        public int? ProjectId { get; set; }
        public int? ScenarioId { get; set; }
        public bool IsSingleRow { get; set; }
        public int? SortOrderId { get; set; }
        public string GroupedUnder { get; set; }
        public List<JsonDataSheetColumn> Columns { get; set; } = new List<JsonDataSheetColumn>();
        public List<Dictionary<string, string>> Data { get; set; } = new List<Dictionary<string, string>>(); 
    }
}
