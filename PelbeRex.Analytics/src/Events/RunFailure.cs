/*
 * Reports a failed run by its id; the error text is included only when the license permits error
 * analytics, checked each time the payload is built, otherwise an empty string is sent.
 */
using PelbeRex.Process.Auth;
using System;

namespace PelbeRex.Analytics.Events
{
  public sealed class RunFailure : BaseAnalyticsEvent
  {
    private readonly Guid mCurrentRunUuid;
    private readonly string mError;
    public RunFailure(Guid currentRunUuid, string error) : base("SCENARIO_RUN_FAILURE")
    {
      mCurrentRunUuid = currentRunUuid;
      mError = error;
    }
    protected override object GetEventData() => new
    {
      runUuid = mCurrentRunUuid,
      error = AuthState.GetLicenseCollectErrorAnalytics() ? mError : "",
    };
  }
}
