/*
 * Stores external variable values in a two-level map, first by VariableTypeId and then by the pair
 * of Iteration and Timestep. AddValue creates the inner map the first time a type id is seen, and
 * hands a second value for the same type, iteration and timestep to
 * CoreShared.ThrowArgumentException. GetValue returns null when either level has no entry.
 */
namespace PelbeRex.Core
{
    internal class ExternalVariableValueMap
    {
        private readonly Apex.MultiLevelKeyMap1<Apex.SortedKeyMap2<ExternalVariableValue>> m_valueCollection = new Apex.MultiLevelKeyMap1<Apex.SortedKeyMap2<ExternalVariableValue>>();

        public void AddValue(ExternalVariableValue value)
        {
            Apex.SortedKeyMap2<ExternalVariableValue> d0 = m_valueCollection.GetItemExact(value.VariableTypeId);

            if (d0 == null)
            {
                d0 = new Apex.SortedKeyMap2<ExternalVariableValue>(Apex.SearchMode.ExactIgnoreCase);
                m_valueCollection.AddItem(value.VariableTypeId, d0);
            }

            // The lookup comes before AddItem, so a value already stored for this key is reported
            // through CoreShared.ThrowArgumentException instead of being added alongside it.
            if (d0.GetItemExact(value.Iteration, value.Timestep) != null)
            {
                CoreShared.ThrowArgumentException("A value for the specified distribution type already exists in the map.");
            }

            d0.AddItem(value.Iteration, value.Timestep, value);
        }

        public ExternalVariableValue GetValue(int externalVariableTypeId, int iteration, int timestep)
        {
            Apex.SortedKeyMap2<ExternalVariableValue> d0 = m_valueCollection.GetItem(externalVariableTypeId);
            if (d0 == null) {
                return null;
            }

            ExternalVariableValue value = d0.GetItem(iteration, timestep);
            if (value == null) {
                return null;
            }

            return value;
        }
    }
}
