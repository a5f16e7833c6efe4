using System.Configuration;

namespace PelbeRex.Core.Forms
{
    /// <summary>
    /// The Studio's per-user folder and data provider choices.
    /// </summary>
    internal sealed class AddPackageSettings : ApplicationSettingsBase
    {
        /// <summary>
        /// The data provider last chosen for import and export.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentDataProvider
        {
            get { return (string)this["CurrentDataProvider"]; }
            set { this["CurrentDataProvider"] = value; }
        }

        /// <summary>
        /// The folder libraries were last opened from or created in.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentOpenLibraryFolder
        {
            get { return (string)this["CurrentOpenLibraryFolder"]; }
            set { this["CurrentOpenLibraryFolder"] = value; }
        }

        /// <summary>
        /// The folder packages were last added from.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string CurrentAddPackageFolder
        {
            get { return (string)this["CurrentAddPackageFolder"]; }
            set { this["CurrentAddPackageFolder"] = value; }
        }

        /// <summary>
        /// Saves the settings.
        /// </summary>
        public void SaveSettings()
        {
            Save();
        }
    }
}
