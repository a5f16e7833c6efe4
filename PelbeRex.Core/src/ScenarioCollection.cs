using System.Collections.Generic;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a collection of <see cref="Scenario"/> objects.
    /// </summary>
    /// <remarks>
    /// Objects of this type are returned by the Library.Scenarios property.
    /// </remarks>
    public sealed class ScenarioCollection : PelbeRexKeyedCollection<int, Scenario>
    {
        private readonly ScenarioComparer m_ItemComparer = new ScenarioComparer();

        /// <summary>
        /// Inializes a new instance of <see cref="ScenarioCollection"/>.
        /// </summary>
        internal ScenarioCollection()
        {
            // The collection is kept sorted by scenario id through the comparer below.
            IsSorted = true;
        }

        /// <summary>
        /// Gets the unique key for a given scenario.
        /// </summary>
        protected override int GetKeyForItem(Scenario item)
        {
            return item.Id;
        }

        /// <summary>
        /// Returns a comparer that can be used to sort scenario objects.
        /// </summary>
        protected override IComparer<Scenario> ItemComparer()
        {
            return m_ItemComparer;
        }

        /// <summary>
        /// Gets a <see cref="Scenario"/> from the collection, by scenario id.
        /// </summary>
        private Scenario GetScenarioFromCollection(int scenarioId)
        {
            // A linear scan that skips deleted scenarios, unlike the keyed lookup, which would
            // still find them.
            foreach (Scenario sc in Items)
            {
                if (!sc.IsDeleted && sc.Id == scenarioId)
                {
                    return sc;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the <see cref="Scenario"/> object with the specified name.
        /// </summary>
        internal Scenario GetScenario(string name)
        {
            foreach (Scenario scenario in Items)
            {
                // The name match is ordinal, so it is case-sensitive and culture-independent, and
                // deleted scenarios are ignored.
                if (!scenario.IsDeleted && string.Compare(scenario.Name, name, System.StringComparison.Ordinal) == 0)
                {
                    return scenario;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the unique name for a scenario or scenario folder.
        /// </summary>
        internal string GetNextScenarioName(string proposedName, bool isCopy, int? originalId)
        {
            string nextName = proposedName;

            // If the user is attempting to copy a scenario, then make sure the proposed name isn't already in use, but keep it in mind as the copy name - append with the word Copy
            if (isCopy && GetScenarioFromCollection((int)originalId) != null)
            {
                nextName = proposedName + " - Copy";
            }

            // The suffix starts at 1 but is raised before first use, so the first numbered name is
            // "(2)": with "Base" and "Base - Copy" taken, a copy of "Base" becomes "Base - Copy
            // (2)".
            int suffix = 1;
            string generatedName = nextName;

            while (GetScenario(generatedName) != null)
            {
                suffix++;
                generatedName = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", nextName, suffix);
            }

            return generatedName;
        }

        /// <summary>
        /// Compares scenarios by id.
        /// </summary>
        private class ScenarioComparer : IComparer<Scenario>
        {
            /// <summary>
            /// Performs a comparison of two objects of the same type and 
            /// returns a value indicating whether one object is less than,
            /// equal to, or greater than the other.
            /// </summary>
            /// <param name="x">The first object to compare.</param>
            /// <param name="y">The second object to compare.</param>
            public int Compare(Scenario x, Scenario y)
            {
                return x.Id.CompareTo(y.Id);
            }
        }
    }
}
