/*
 * Pairs each newly created scenario with the scenario it came from, so either side can be looked
 * up from the other. Also holds a project-to-project map that callers fill.
 */
using System.Collections.Generic;

namespace PelbeRex.Core
{
    internal class NewItemTracker
    {
        private readonly List<Scenario> m_newScenarios = new List<Scenario>();
        private readonly List<Scenario> m_sourceScenarios = new List<Scenario>();
        private readonly Dictionary<Scenario, Scenario> m_newFromSourceScenarios = new Dictionary<Scenario, Scenario>();
        private readonly Dictionary<Scenario, Scenario> m_sourceFromNewScenarios = new Dictionary<Scenario, Scenario>();
        private readonly Dictionary<Project, Project> m_newProjects = new Dictionary<Project, Project>();

        public IEnumerable<Scenario> NewScenarios
        {
            get { return m_newScenarios; }
        }

        /// <summary>
        /// The dictionary itself is returned, so callers add project pairs to it directly.
        /// </summary>
        public Dictionary<Project, Project> NewProjects
        {
            get { return m_newProjects; }
        }

        /// <summary>
        /// A repeated new or source scenario makes Dictionary.Add throw ArgumentException.
        /// NewScenarios keeps the order in which scenarios were added.
        /// </summary>
        public void Add(Scenario newScenario, Scenario sourceScenario)
        {
            m_newScenarios.Add(newScenario);
            m_sourceScenarios.Add(sourceScenario);
            m_newFromSourceScenarios.Add(sourceScenario, newScenario);
            m_sourceFromNewScenarios.Add(newScenario, sourceScenario);
        }

        public Scenario NewFromSource(Scenario sourceScenario)
        {
            // Throws KeyNotFoundException if the scenario was never added as a source.
            return m_newFromSourceScenarios[sourceScenario];
        }

        public Scenario SourceFromNew(Scenario newScenario)
        {
            return m_sourceFromNewScenarios[newScenario];
        }
    }
}
