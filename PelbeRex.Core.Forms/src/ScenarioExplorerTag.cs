using System.Runtime.CompilerServices;

namespace PelbeRex.Core.Forms
{
    #region Internal Types

    /// <summary>
    /// This object is attached to the scenario nodes in the scenario explorer.
    /// </summary>
    internal class ScenarioExplorerTag
    {
        #region Private Variables

        private readonly Scenario m_scenario;

        #endregion

        #region Internal Constructor
        /// <summary>
        /// Constructor to create a scenario explorer tag.
        /// </summary>
        /// <param name="scenario">The scenario associated with this tag.</param>
        internal ScenarioExplorerTag(Scenario scenario)
        {
            m_scenario = scenario;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// The scenario associated with this tag.
        /// </summary>
        public Scenario Scenario
        {
            get { return m_scenario; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Returns true if the two scenario explorer tags are equal.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var tag = (ScenarioExplorerTag)obj;

            // Reference equality: two tags are equal only for the very same Scenario instance,
            // whatever Scenario's own Equals says.
            return (object)this.Scenario == (object)tag.Scenario;
        }

        /// <summary>
        /// Override for hashing the scenario explorer tag.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Identity hash, consistent with the reference comparison in Equals, and zero for a
            // null scenario.
            return RuntimeHelpers.GetHashCode(m_scenario);
        }

        #endregion
    }
    #endregion
}
