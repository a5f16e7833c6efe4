/*
 * Splits the version a package was built for into a major.minor display string and a numeric
 * schema version, both fixed at construction. Example: a parsed version with Major 2 and Minor 3
 * gives BuiltForVersionRaw "2.3".
 */
using PelbeRex.Process;
using System;

namespace PelbeRex.Core
{
    internal class PackageMetaDataEx
    {
        public PackageMetaDataEx(string builtForVersion)
        {
            Version imsimVersion = VersionUtils.GetAbbreviatedVersionFromString(builtForVersion);

            this.BuiltForVersionRaw = String.Format("{0}.{1}", imsimVersion.Major, imsimVersion.Minor);
            this.BuiltForVersion = VersionUtils.SchemaVersionFromVersionString(builtForVersion);
        }

        public double BuiltForVersion { get; }
        public string BuiltForVersionRaw { get; }
    }
}
