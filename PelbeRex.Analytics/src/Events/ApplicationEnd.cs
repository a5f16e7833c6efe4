/*
 * Marks application shutdown with an event carrying an empty payload.
 */
namespace PelbeRex.Analytics.Events
{
  public sealed class ApplicationEnd : BaseAnalyticsEvent
  {
    public ApplicationEnd() : base("APPLICATION_END") { }
    protected override object GetEventData() => new { };
  }
}
