/*
 * Describes one facet dimension: which variable it carries, whether its values are laid out in
 * rows, columns or another arrangement, and an order value.
 */
namespace PelbeRex.Core
{
    internal class FacetRecord
    {
        // ------------------------------------------------------------
        // Public members
        // ------------------------------------------------------------
        public FacetVariable Variable;
        public FacetArrangeIn ArrangeIn;
        public double Order;

        public FacetRecord(FacetVariable variable, FacetArrangeIn arrangeIn, double order)
        {
            this.Variable = variable;
            this.ArrangeIn = arrangeIn;
            this.Order = order;
        }
    }
}
