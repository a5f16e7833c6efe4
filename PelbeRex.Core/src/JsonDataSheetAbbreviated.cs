/*
 * Carries a subset of a data sheet's descriptive fields, with no project id, single-row flag,
 * columns or rows.
 */
namespace PelbeRex.Core
{
    internal class JsonDataSheetAbbreviated
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string PackageName { get; set; }
        public int? ScenarioId { get; set; }
        public int? SortOrderId { get; set; }
        public string GroupedUnder { get; set; }
    }
}
