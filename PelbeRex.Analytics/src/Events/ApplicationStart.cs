/*
 * Records which kind of application started, with an abbreviated version string; the payload
 * carries the enum member's name as text, for example "CONSOLE", rather than its number.
 */
using PelbeRex.Process;

namespace PelbeRex.Analytics.Events
{
  public enum ApplicationType
  {
    STUDIO,
    CONSOLE,
    CLOUD,
    R,
    PY,
  }

  public sealed class ApplicationStart : BaseAnalyticsEvent
  {
    private readonly ApplicationType mApplicationType;

    /// <summary>
    /// Computed once per process, when the class is first used.
    /// </summary>
    private static readonly string ABBREVIATED_ASSEMBLY_VERSION_STRING = VersionUtils.GetAbbreviatedSystemVersionString();

    public ApplicationStart(ApplicationType applicationType) : base("APPLICATION_START")
    {
      mApplicationType = applicationType;
    }
    protected override object GetEventData() => new
    {
      application_type = mApplicationType.ToString(),
      application_version = ABBREVIATED_ASSEMBLY_VERSION_STRING
    };
  }
}
