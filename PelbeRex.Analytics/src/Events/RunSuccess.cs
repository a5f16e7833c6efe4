/*
 * Reports a successful run, carrying only the run's id in its payload.
 */
using System;

namespace PelbeRex.Analytics.Events
{
  public sealed class RunSuccess : BaseAnalyticsEvent
  {
    private readonly Guid mCurrentRunUuid;
    public RunSuccess(Guid currentRunUuid) : base("SCENARIO_RUN_SUCCESS")
    {
      mCurrentRunUuid = currentRunUuid;
    }
    protected override object GetEventData() => new
    {
      runUuid = mCurrentRunUuid,
    };
  }
}
