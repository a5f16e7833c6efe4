/*
 * Times a pipeline event from construction until Dispose, so it is used in a using block. Nothing
 * is logged at the start. On dispose, unless running as a child process, the elapsed time is
 * recorded as a status line on the scenario, labelled with the event name.
 */
using System;
using System.Diagnostics;

namespace PelbeRex.Core
{
    internal class PipelineTimer : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private readonly string eventName;
        private readonly Scenario scenario;
        private readonly bool isChildProcess;

        public PipelineTimer(string eventName, Scenario scenario, bool isChildProcess)
        {
            this.eventName = eventName;
            this.scenario = scenario;
            this.isChildProcess = isChildProcess;

            this.clock.Start();
        }

        public void Dispose()
        {
            this.clock.Stop();

            if (!this.isChildProcess)
            {
                string text = CoreShared.FormatTimespan3(this.clock.Elapsed);
                this.scenario.RecordStatus(StatusType.Status, "{0} => Total time: {1}", this.eventName, text);
            }
        }
    }
}
