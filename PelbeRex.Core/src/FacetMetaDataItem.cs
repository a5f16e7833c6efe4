/*
 * Pairs one scenario, timestep or descriptor with the facet record that selected it, and turns it
 * into a key string for row and column matching.
 */
namespace PelbeRex.Core
{
    internal class FacetMetaDataItem
    {
        // ------------------------------------------------------------
        // Public members
        // ------------------------------------------------------------
        public FacetMetaDataItem(object containedObject, FacetRecord record)
        {
            this.ContainedObject = containedObject;
            this.Record = record;
        }

        public object ContainedObject;
        public FacetRecord Record;

        // ------------------------------------------------------------
        // Public Methods
        // ------------------------------------------------------------
        public string GetKey()
        {
            object item = this.ContainedObject;
            FacetVariable variable = this.Record.Variable;
            // A prefix per variable keeps keys from different variables apart. Scenario Id 3 gives
            // SC-3, timestep 5 gives TS-5, a null timestep gives TS-NULL, and descriptors use IND-
            // followed by the variable name.
            switch (variable)
            {
                case FacetVariable.Scenario:
                    Scenario scenario = (Scenario)item;
                    return string.Format("SC-{0}", scenario.Id);
                case FacetVariable.Timestep:
                    int? timestep = (int?)item;
                    if (timestep != null)
                    {
                        return string.Format("TS-{0}", timestep.Value);
                    }
                    else
                    { 
                        return "TS-NULL";
                    }
                default:
                    // Any variable other than Scenario or Timestep is read as a descriptor,
                    // matching how FacetCreator fills its collections.
                    FileVizDescriptor descriptor = (FileVizDescriptor)item;
                    return string.Format("IND-{0}", descriptor.VariableName);
            }
        }
    }
}
