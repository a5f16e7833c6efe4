/*
 * Reads and writes an XML description made of a source library name, a scenario ID, an MP jobs
 * configuration value and a list of jobs. Load fills the three properties and appends jobs to the
 * shared Jobs list. Save writes the header values passed to it, not the properties, followed by
 * whatever Jobs currently holds, so jobs loaded earlier or added by callers are written out.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PelbeRex.Core
{
    /// <summary>
    /// Represents a parallel job configuration
    /// </summary>
    public class ParallelJobConfig
    {
		private void LoadInternal(string fileName)
        {
            // A missing Description or Source element leaves null here, so the next member access
            // throws NullReferenceException.
            XElement descriptionElement = XDocument.Load(fileName).Element("Description");
            XElement sourceElement = descriptionElement.Element("Source");
            this.SourceLibraryName = sourceElement.Element("Library").Value;
            // Invariant culture keeps parsing independent of the machine locale; non-integer text
            // throws FormatException.
            this.SourceScenarioId = int.Parse(sourceElement.Element("ScenarioId").Value, CultureInfo.InvariantCulture);
            XElement configElement = sourceElement.Element("LibraryMPJobsConfig");
            // The element is optional: when it is absent or not an integer the value is 0, so "4"
            // gives 4 and "abc" gives 0.
            this.ParentMPJobConfig = ((configElement != null) && (int.TryParse(configElement.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int configValue)) ? configValue : 0);
            // Job children of every Jobs element are gathered in document order, so several Jobs
            // blocks are merged into one list.
            XElement[] jobElements = descriptionElement.Elements("Jobs").Elements("Job").ToArray<XElement>();
            for (int index = 0; index < jobElements.Length; ++index)
            {
                XElement jobElement = jobElements[index];
                int jobId = int.Parse(jobElement.Element("JobId").Value, CultureInfo.InvariantCulture);
                string library = jobElement.Element("Library").Value;
                ParallelJob job = new ParallelJob(jobId, library);
                // The list is never cleared, so loading twice keeps the jobs from the first load
                // as well.
                this.Jobs.Add(job);
            }
        }
		private void SaveInternal(string sourceLibraryName, int sourceScenarioId, int numMPJobs, string fileName)
        {
            XDocument document = new XDocument();
            XElement descriptionElement = new XElement("Description");
            document.Add(descriptionElement);
            XElement sourceElement = new XElement("Source");
            descriptionElement.Add(sourceElement);
            sourceElement.Add(new XElement("Library", sourceLibraryName));
            sourceElement.Add(new XElement("ScenarioId", sourceScenarioId));
            // The element is always written, so reloading this file sets ParentMPJobConfig to
            // numMPJobs.
            sourceElement.Add(new XElement("LibraryMPJobsConfig", numMPJobs));
            XElement jobsElement = new XElement("Jobs");
            descriptionElement.Add(jobsElement);
            foreach (ParallelJob job in this.Jobs)
            {
                XElement jobElement = new XElement("Job");
                jobElement.Add(new XElement("JobId", job.JobId));
                jobElement.Add(new XElement("Library", job.Library));
                jobsElement.Add(jobElement);
            }
            // The existing file is removed before saving, so if Save then throws, no file is left
            // at that path.
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            document.Save(fileName);
        }
		/// <summary>
		/// The collection is shared: Load appends to it and Save reads from it.
		/// </summary>
		private readonly ICollection<ParallelJob> m_Jobs = new List<ParallelJob>();
		/// <summary>
        /// Library name of the source library
        /// </summary>
        public string SourceLibraryName {get; private set;}
        /// <summary>
        /// Scenario ID of the source library
        /// </summary>
        public int SourceScenarioId {get; private set;}
						/// <summary>
        /// The library MP jobs configuration value.
        /// </summary>
        public int ParentMPJobConfig { get; private set; }
						/// <summary>
        /// Returns the parallel jobs
        /// </summary>
        public ICollection<ParallelJob> Jobs
        {
            get
            {
                // This is the live list, not a copy, so any change a caller makes here alters what
                // Save writes.
                return (this.m_Jobs);
            }
        }
				/// <summary>
        /// Load parallel jobs
        /// </summary>
        public void Load(string fileName)
        {
            this.LoadInternal(fileName);
        }
						/// <summary>
        /// Save parallel jobs
        /// </summary>
        public void Save(string sourceLibraryName, int sourceScenarioId, int numMPJobs, string fileName)
        {
            this.SaveInternal(sourceLibraryName, sourceScenarioId, numMPJobs, fileName);
        }
    }
}
