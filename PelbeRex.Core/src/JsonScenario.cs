using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// A class for JSON scenarios
    /// </summary>
    internal class JsonScenario
    {
        /// <summary>
        /// Scenario Id
        /// </summary>
        public int ScenarioId { get; set; }

        /// <summary>
        /// Parent Id
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Scenario Name
        /// </summary>
        public string ScenarioName { get; set; }

        /// <summary>
        /// Is Result
        /// </summary>
        public bool IsResult { get; set; }

        /// <summary>
        /// Last Modified
        /// </summary>
        public string LastModified { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scen"></param>
        public JsonScenario(Scenario scen)
        {
            this.ScenarioId = scen.Id;
            // Only result scenarios get a parent id; others get null, and the parent scenario is
            // only read for results.
            this.ParentId = (!scen.IsResult) ? new int?() : scen.ParentScenario.Id;
            this.ScenarioName = scen.Name;
            this.IsResult = scen.IsResult;
            // The date uses a fixed year-month-day pattern, but the short time string still
            // follows the current culture. Example: "2020-03-05 at 2:30 PM" under an English
            // culture.
            this.LastModified = string.Format(CultureInfo.InvariantCulture, "{0} at {1}", scen.LastModified.ToString("yyyy-MM-dd"), scen.LastModified.ToShortTimeString());
            // The description is passed through the shared helper before it is put into JSON
            // output.
            this.Description = CoreShared.CreateJSONFriendlyString(scen.Description);
        }
    }
}
