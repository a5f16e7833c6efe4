namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a collection of <see cref="Scenario"/> results for a given scenario.
    /// </summary>
    public sealed class ScenarioResultCollection : PelbeRexCollection<Scenario>
    {
        /// <summary>
        /// Inializes a new instance of <see cref="ScenarioResultCollection"/>.
        /// </summary>
        internal ScenarioResultCollection()
        {
        }

        /// <summary>
        /// Removes all elements from the collection.
        /// </summary>
        protected override void ClearItems()
        {
            // Cleared results are marked inactive before they leave, the same as single removals.
            foreach (Scenario scenario in Items)
            {
                scenario.IsActive = false;
            }

            base.ClearItems();
        }

        /// <summary>
        /// Inserts an element in the collection at the specified index.
        /// </summary>
        protected override void InsertItem(int index, Scenario item)
        {
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Removes the element at the specified index of the collection.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            // The item is read and deactivated before the base call, while it is still at this
            // index.
            Items[index].IsActive = false;
            base.RemoveItem(index);
        }
    }
}
