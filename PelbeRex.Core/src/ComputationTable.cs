/*
 * Extends DataTable with one internal HasIterations flag and no other behavior.
 */
namespace PelbeRex.Core
{
    class ComputationTable : System.Data.DataTable
    {
        internal bool HasIterations;

        ///
        /// <summary>
        /// Constructor
        /// </summary>
        ///
        public ComputationTable() { }
    }
}
