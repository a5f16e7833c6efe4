/*
 * Event recording a downloaded package by name and version; both strings pass through unchanged,
 * so a null argument shows up as a null value in the payload.
 */
namespace PelbeRex.Analytics.Events
{
  public sealed class PackageDownloaded : BaseAnalyticsEvent
  {
    private string mPackageName;
    private string mPackageVersion;

    public PackageDownloaded(string packageName, string packageVersion) : base("PACKAGE_DOWNLOADED")
    {
      mPackageName = packageName;
      mPackageVersion = packageVersion;
    }

    protected override object GetEventData() => new
    {
      package_name = mPackageName,
      package_version = mPackageVersion,
    };
  }
}
