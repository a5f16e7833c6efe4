/*
 * Immutable record of one package's name, display name, installed version and minimum required
 * version, all kept as strings exactly as passed in.
 */
namespace PelbeRex.Core
{
    internal class PackageVersionRecord
    {
        private readonly string m_name;
        private readonly string m_displayName;
        private readonly string m_installedVersion;
        private readonly string m_minimumRequiredVersion;

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
        }

        public string InstalledVersion
        {
            get
            {
                return m_installedVersion;
            }
        }

        /// <summary>
        /// Only exposes the minimum required version; this class never compares it with
        /// InstalledVersion.
        /// </summary>
        public string MinimumVersion
        {
            get
            {
                return m_minimumRequiredVersion;
            }
        }

        /// <summary>
        /// Values are stored without checks, so any of them may be null.
        /// </summary>
        public PackageVersionRecord(string name, string displayName, 
            string installedVersion, string minimumRequiredVersion)
        {
            m_name = name;
            m_displayName = displayName;
            m_installedVersion = installedVersion;
            m_minimumRequiredVersion = minimumRequiredVersion;
        }
    }
}
