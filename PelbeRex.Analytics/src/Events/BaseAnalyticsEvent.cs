/*
 * Base for analytics events: it stamps the local creation time and the type name, and its
 * lowercase properties become payload keys when the event is serialized, while subclasses supply
 * event_data by overriding GetEventData.
 */
using System;

namespace PelbeRex.Analytics.Events
{
  public class BaseAnalyticsEvent
  {
    private readonly DateTime mCreatedAt;
    private readonly string mEventType;

    public BaseAnalyticsEvent(string eventType)
    {
      mCreatedAt = DateTime.Now;
      mEventType = eventType;
    }
    public DateTime created_at { get => mCreatedAt; }
    public string event_type { get => mEventType; }
    /// <summary>
    /// Read on each access; the manager settles the session id on first use.
    /// </summary>
    public Guid session_uuid { get => AnalyticsManager.AnalyticsSessionUuid; }
    public object event_data { get => GetEventData(); }

    protected virtual object GetEventData() => new { };

  }
}
