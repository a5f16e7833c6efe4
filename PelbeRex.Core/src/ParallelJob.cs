namespace PelbeRex.Core
{
    /// <summary>
    /// Represents one job of a parallel job configuration: its number and its library file.
    /// </summary>
    public class ParallelJob
    {
        /// <summary>
        /// Creates a parallel job.
        /// </summary>
        public ParallelJob(int jobId, string library)
        {
            this.JobId = jobId;
            this.Library = library;
        }

        /// <summary>
        /// The job number
        /// </summary>
        public int JobId { get; private set; }

        /// <summary>
        /// The library file of the job
        /// </summary>
        public string Library { get; private set; }
    }
}
