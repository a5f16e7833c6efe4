/*
 * Times a single transformer run from construction until Dispose. Outside a child process it
 * records a blank line and a start marker when created, and the total time and an end marker when
 * disposed. Setting IsFailure before disposal suppresses the closing lines, so a failed run shows
 * a start with no end. As a child process it logs nothing.
 */
using System;
using System.Diagnostics;

namespace PelbeRex.Core
{
    internal class PipelineTransformerTimer : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private readonly string transformerShortName;
        private readonly Scenario scenario;
        private readonly bool isChildProcess;
        private bool isFailure;

        internal bool IsFailure
        {
            get
            {
                return this.isFailure;
            }
            set
            {
                this.isFailure = value;
            }
        }

        public PipelineTransformerTimer(string eventName, Scenario scenario, bool isChildProcess)
        {
            // The constructor's eventName becomes the transformer short name used in every
            // message.
            this.transformerShortName = eventName;
            this.scenario = scenario;
            this.isChildProcess = isChildProcess;

            if (!this.isChildProcess)
            {
                this.scenario.RecordStatus(StatusType.Status, Environment.NewLine);
                this.scenario.RecordStatus(StatusType.Status, "START TRANSFORMER: {0}", this.transformerShortName);
            }

            this.clock.Start();
        }

        public void Dispose()
        {
            this.clock.Stop();

            if (!this.isChildProcess && !this.IsFailure)
            {
                string text = CoreShared.FormatTimespan3(this.clock.Elapsed);
                this.scenario.RecordStatus(StatusType.Status, "{0} Total time: {1}", this.transformerShortName, text);
                this.scenario.RecordStatus(StatusType.Status, "END TRANSFORMER: {0}", this.transformerShortName);
            }
        }
    }
}
