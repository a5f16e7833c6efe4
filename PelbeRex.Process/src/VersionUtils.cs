using System;
using System.Globalization;

namespace PelbeRex.Process
{
    /// <summary>
    /// Version strings in the form Major.Minor.Build, and comparisons with the running PelbeRex
    /// version (the version of this assembly).
    /// </summary>
    public static class VersionUtils
    {
        private static Version SystemVersion
        {
            get
            {
                return typeof(VersionUtils).Assembly.GetName().Version;
            }
        }

        /// <summary>
        /// True for three dot-separated non-negative whole numbers, for example "1.0.0".
        /// </summary>
        public static bool IsValidVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            string[] parts = version.Trim().Split('.');

            if (parts.Length != 3)
            {
                return false;
            }

            foreach (string part in parts)
            {
                if (!int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out int _))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The version without its revision: "2.4.9.1" gives 2.4.9 and "2.4" gives 2.4.
        /// </summary>
        public static Version GetAbbreviatedVersionFromString(string version)
        {
            Version v = Version.Parse(version.Trim());

            if (v.Build < 0)
            {
                return new Version(v.Major, v.Minor);
            }

            return new Version(v.Major, v.Minor, v.Build);
        }

        /// <summary>
        /// The schema version is Major.Minor read as a number: "3.2.7" gives 3.2.
        /// </summary>
        public static double SchemaVersionFromVersionString(string version)
        {
            Version v = GetAbbreviatedVersionFromString(version);
            string s = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", v.Major, v.Minor);

            return double.Parse(s, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The running version as Major.Minor.Build.
        /// </summary>
        public static string GetAbbreviatedSystemVersionString()
        {
            return SystemVersion.ToString(3);
        }

        /// <summary>
        /// The running version for display: Major.Minor.Build, with the revision added in
        /// parentheses when there is one.
        /// </summary>
        public static string GetHumanReadableSystemVersionString()
        {
            Version v = SystemVersion;

            if (v.Revision > 0)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} ({1})", v.ToString(3), v.Revision);
            }

            return v.ToString(3);
        }

        /// <summary>
        /// Compares the running version with the given one (Major.Minor.Build): less than zero
        /// when the running version is older, zero when equal, greater than zero when newer.
        /// </summary>
        public static int CompareVersionToSystem(string version)
        {
            Version system = GetAbbreviatedVersionFromString(GetAbbreviatedSystemVersionString());

            return system.CompareTo(GetAbbreviatedVersionFromString(version));
        }

        /// <summary>
        /// Compares the running Major.Minor with the given one: less than zero when the running
        /// version is older.
        /// </summary>
        public static int CompareMajorMinorToSystemMajorMinor(int major, int minor)
        {
            Version system = SystemVersion;

            return new Version(system.Major, system.Minor).CompareTo(new Version(major, minor));
        }

        /// <summary>
        /// True when the running version is the given minimum or newer. No minimum (null or
        /// empty) is always met.
        /// </summary>
        public static bool SystemIsAtLeastMinVersion(string minVersion)
        {
            if (string.IsNullOrEmpty(minVersion))
            {
                return true;
            }

            return CompareVersionToSystem(minVersion) >= 0;
        }
    }
}
