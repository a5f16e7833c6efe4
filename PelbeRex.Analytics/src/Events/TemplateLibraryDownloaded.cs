/*
 * Reports a template library download along with a package name and version; all three strings are
 * stored as given and written under snake_case keys in the payload, so a null argument appears as
 * null.
 */
namespace PelbeRex.Analytics.Events
{
  public sealed class TemplateLibraryDownloaded : BaseAnalyticsEvent
  {
    private readonly string mTemplateLibraryName;
    private readonly string mPackageName;
    private readonly string mPackageVersion;

    public TemplateLibraryDownloaded(string templateLibraryName, string packageName, string packageVersion) : base("TEMPLATE_LIBRARY_DOWNLOADED")
    {
      mTemplateLibraryName = templateLibraryName;
      mPackageName = packageName;
      mPackageVersion = packageVersion;
    }

    protected override object GetEventData() => new
    {
      template_library_name = mTemplateLibraryName,
      package_name = mPackageName,
      package_version = mPackageVersion,
    };
  }
}
