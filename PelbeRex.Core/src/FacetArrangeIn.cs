/*
 * Internal enum for arranging facets in columns (default 0) or rows.
 */
namespace PelbeRex.Core
{
    internal enum FacetArrangeIn
    {
        Columns,
        Rows
    }
}
