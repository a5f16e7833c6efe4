/*
 * Reports the start of a run with its id, package names and versions, whether conda is used, and
 * an optional job count that is serialized as null when not given.
 */
using System;

namespace PelbeRex.Analytics.Events
{
  public sealed class RunStart : BaseAnalyticsEvent
  {
    private readonly Guid mCurrentRunUuid;
    /// <summary>
    /// Arrays are held by reference, so later changes by the caller show up in the payload.
    /// </summary>
    private readonly string[] mPackageNames;
    private readonly string[] mPackageVersions;
    private readonly bool mUseConda;
    private readonly int? mMultiprocessingJobs;
    public RunStart(Guid currentRunUuid, string[] packageNames, string[] packageVersions, bool useConda, int? multiprocessingJobs) : base("SCENARIO_RUN_START")
    {
      mCurrentRunUuid = currentRunUuid;
      mPackageNames = packageNames;
      mPackageVersions = packageVersions;
      mUseConda = useConda;
      mMultiprocessingJobs = multiprocessingJobs;
    }
    protected override object GetEventData() => new
    {
      runUuid = mCurrentRunUuid,
      packageNames = mPackageNames,
      packageVersions = mPackageVersions,
      useConda = mUseConda,
      multiprocessingJobs = mMultiprocessingJobs,
    };
  }
}
