using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRex.Analytics
{
  /// <summary>
  /// Collects usage events in memory, posts them as JSON on a timer while the licence allows, and
  /// stops sending after five consecutive failed posts.
  /// </summary>
  public static class AnalyticsManager
  {
    public const string ANALYTICS_SESSION_CMD_LINE_ARG = @"--analytics-session-uuid=";

    private static Guid mAnalyticsSessionUuid = Guid.Empty;
    public static Guid AnalyticsSessionUuid
    {
      get
      {
        // The session id is resolved lazily on first read, either from the command line or freshly
        // generated.
        if (mAnalyticsSessionUuid == Guid.Empty)
        {
          GetAnalyticsSessionUuid();
        }
        return mAnalyticsSessionUuid;
      }
    }
    private static bool? mAnalyticsSessionUuidSetFromCommandLine = null;
    public static bool AnalyticsSessionUuidSetFromCommandLine
    {
      get
      {
        // Either property triggers the same lookup, which sets both fields together, so Value is
        // never read while null.
        if (mAnalyticsSessionUuidSetFromCommandLine is null)
        {
          GetAnalyticsSessionUuid();
        }
        return mAnalyticsSessionUuidSetFromCommandLine.Value;
      }
    }

    private static readonly string ANALYTICS_INGEST_HOST = @"events.sessionstats.example";
    private static readonly int MAX_FAILURES_BEFORE_DISABLING = 5;

    private static ConcurrentBag<object> mEventsLog = new ConcurrentBag<object>();
    private static int mEventFailuresBeforeDisablingRemaining = MAX_FAILURES_BEFORE_DISABLING;
    private static Timer mTimer;

    public static void WriteEventToLog<T>(T bae) where T : Events.BaseAnalyticsEvent
    {
      // Any exceptions or problems here should silently fail
      try
      {
        mEventsLog.Add(bae);
      }
      catch (Exception) { }
    }

    static async Task EnqueueLogEntriesForTransmissionAsync()
    {
      ConcurrentBag<object> events = null;
      try
      {
        // If we're not authorized to collect session analytics or there's
        // no data to send, do nothing
        if (mEventsLog.IsEmpty || !AuthState.GetLicenseCollectSessionAnalytics())
        {
          return;
        }

        // Send it
        using (var client = new HttpClient())
        {
          client.Timeout = TimeSpan.FromSeconds(10);
          // Swapping in a fresh bag before posting lets events added during the send land in the
          // new bag instead of being lost or sent twice.
          events = Interlocked.Exchange(ref mEventsLog, new ConcurrentBag<object>());
          var content = new StringContent(JsonSerializer.Serialize(events), Encoding.UTF8, @"application/json");
          var response = await client.PostAsync($"https://{ANALYTICS_INGEST_HOST}/pelberex-user-session/ingest", content);
          response.EnsureSuccessStatusCode();
          // Any successful post resets the budget, so only consecutive failures count toward
          // disabling.
          mEventFailuresBeforeDisablingRemaining = MAX_FAILURES_BEFORE_DISABLING;
        }
      }
      catch
      {
        // Log a failure
        mEventFailuresBeforeDisablingRemaining -= 1;

        // If we've had too many failures silently kill the timer
        if (mEventFailuresBeforeDisablingRemaining <= 0)
        {
          // Stopping and disposing the timer ends all further sends, and the events from this
          // attempt are dropped rather than re-added.
          mTimer.Change(Timeout.Infinite, Timeout.Infinite);
          mTimer.Dispose();
        }
        else
        {
          // Otherwise, re-add the events to the log
          if (events != null)
          {
            // Re-adding puts this batch back for the next tick; a failure before the swap leaves
            // events null and the log untouched.
            foreach (var v in events)
            {
              mEventsLog.Add(v);
            }
          }
        }
      }
    }

    public static void EndAnalyticsSession()
    {
      try
      {
        // Send the application end event unless the session was handed in on the command line
        if (!AnalyticsSessionUuidSetFromCommandLine)
        {
          AnalyticsManager.WriteEventToLog(new Events.ApplicationEnd());
        }

        // Synchronously send the remainder of our event log if appropriate
        Task.Run(() => EnqueueLogEntriesForTransmissionAsync()).Wait();
      }
      catch { }
    }

    static void GetAnalyticsSessionUuid()
    {
      // First try the command line
      try
      {
        string CommandLineAnalyticsArg = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith(AnalyticsManager.ANALYTICS_SESSION_CMD_LINE_ARG, StringComparison.OrdinalIgnoreCase));
        if (CommandLineAnalyticsArg != null)
        {
          // Only a parsable id after the prefix counts; a malformed value falls through to a new
          // random id.
          if (Guid.TryParse(CommandLineAnalyticsArg.Substring(AnalyticsManager.ANALYTICS_SESSION_CMD_LINE_ARG.Length), out Guid analyticsUuid))
          {
            mAnalyticsSessionUuid = analyticsUuid;
            mAnalyticsSessionUuidSetFromCommandLine = true;
            return;
          }
        }
      }
      catch
      {
      }
      // Didn't find it, assign one
      mAnalyticsSessionUuid = Guid.NewGuid();
      mAnalyticsSessionUuidSetFromCommandLine = false;
    }

    public static void Configure(object sender, EventArgs e)
    {
      // Without collection rights at startup no timer is created, so events only go out through
      // EndAnalyticsSession.
      if (AuthState.GetLicenseCollectSessionAnalytics())
      {
        // Start the transmit on a 60s interval after a 5s delayed start
        mTimer = new Timer((o) =>
        {
          Task.Run(() => EnqueueLogEntriesForTransmissionAsync());
        }, null, 5000, 60000);
      }
    }

  }
}
