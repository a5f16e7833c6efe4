/*
 * Holds one cell of a facet grid. It keeps three metadata items, one for each facet record, and
 * the row and column position that FacetCreator assigns to it. The typed getters find the item
 * whose record carries the requested variable and cast its contained object to that variable's
 * type.
 */
namespace PelbeRex.Core
{
    internal class Facet
    {
        // ------------------------------------------------------------
        // Public members
        // ------------------------------------------------------------
        public FacetMetaDataItem Item1;
        public FacetMetaDataItem Item2;
        public FacetMetaDataItem Item3;

        /// <summary>
        /// Both indexes default to 0 and stay 0 when no record is arranged in rows or columns.
        /// </summary>
        public int RowIndex;
        public int ColIndex;

        // ------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------
        public Facet(FacetMetaDataItem item1, FacetMetaDataItem item2, FacetMetaDataItem item3)
        {
            this.Item1 = item1;
            this.Item2 = item2;
            this.Item3 = item3;
        }

        public Scenario GetScenario()
        {
            return (Scenario)GetContainedObject(FacetVariable.Scenario);
        }

        public int? GetTimestep()
        {
            return (int?)GetContainedObject(FacetVariable.Timestep);
        }

        public FileVizDescriptor GetDescriptor()
        {
            return (FileVizDescriptor)GetContainedObject(FacetVariable.Indicator);
        }

        // ------------------------------------------------------------
        // Private Methods
        // ------------------------------------------------------------
        private object GetContainedObject(FacetVariable variable)
        {
            // Items are checked in order, and Item3 is returned without checking its variable.
            // Callers therefore rely on one of the three records carrying the requested variable.
            if (Item1.Record.Variable == variable)
            {
                return Item1.ContainedObject;
            }
            else if (Item2.Record.Variable == variable)
            {
                return Item2.ContainedObject;
            }
            else
            {
                return Item3.ContainedObject;
            }
        }
    }
}
