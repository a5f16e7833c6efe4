using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelbeRex.Process
{
    /// <summary>
    /// The legacy licence file check. A licence file would be accepted only when it verifies
    /// against the vendor's key for this machine's code; this build holds no such key, so every
    /// licence file is refused and no licence values (days, user, edition, jobs) are ever granted.
    /// What stays in force: the machine code, the installed file's place, and the record of the
    /// days on which a licence file was used.
    /// </summary>
    public static class Licensing
    {
        // Licence files of this version or older are no longer accepted.
        internal const int LicenseVersionLegacy = 1;

        private const string LicenseFileName = "license.lic";
        private const string LicenseDataFileName = "license.dat";
        private const string MachineCodeKey = "YOUR_MACHINE_CODE_KEY";
        private const string DateFormat = "yyyy-MM-dd";

        private static readonly object _lock = new object();
        private static HashSet<string> _daysUsed;

        /// <summary>
        /// Reads the record of the days on which a licence file was used.
        /// </summary>
        internal static void Init()
        {
            lock (_lock)
            {
                _daysUsed = ReadDaysUsed();
            }
        }

        internal static string GetLicenseFileName()
        {
            return Path.Combine(LocalApplicationData.GetFolderName(false), LicenseFileName);
        }

        private static string GetLicenseDataFileName()
        {
            return Path.Combine(LocalApplicationData.GetFolderName(false), LicenseDataFileName);
        }

        /// <summary>
        /// Every licence file is refused: its machine code can't be verified without the vendor's key.
        /// </summary>
        internal static LicenseValidationStatus ValidateLicense()
        {
            return LicenseValidationStatus.MachineCodeInvalid;
        }

        /// <summary>
        /// The version of the accepted licence; 0 when there is none, which is never newer than
        /// the legacy version.
        /// </summary>
        internal static int GetLicenseVersion()
        {
            return 0;
        }

        /// <summary>
        /// Installs a licence file only when it is valid for this machine, which no file is here.
        /// </summary>
        internal static void InstallLicenseFile(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("The licence file was not found.", fileName);
            }

            if (ValidateLicense() != LicenseValidationStatus.OK)
            {
                throw new InvalidOperationException("The licence file is not valid for this machine.");
            }

            File.Copy(fileName, GetLicenseFileName(), true);
        }

        internal static void RemoveLicenseFile()
        {
            string fileName = GetLicenseFileName();

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
        }

        /// <summary>
        /// Records today as a day on which the licence file was used.
        /// </summary>
        internal static void UpdateLicenseDataFile()
        {
            lock (_lock)
            {
                if (_daysUsed == null)
                {
                    _daysUsed = ReadDaysUsed();
                }

                if (_daysUsed.Add(DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture)))
                {
                    List<string> days = new List<string>(_daysUsed);
                    days.Sort(StringComparer.Ordinal);
                    File.WriteAllLines(GetLicenseDataFileName(), days);
                }
            }
        }

        /// <summary>
        /// The number of days on which a licence file was used.
        /// </summary>
        internal static int GetDaysConsumed()
        {
            lock (_lock)
            {
                if (_daysUsed == null)
                {
                    _daysUsed = ReadDaysUsed();
                }

                return _daysUsed.Count;
            }
        }

        /// <summary>
        /// The number of days the accepted licence grants: none.
        /// </summary>
        internal static int GetMaximumDays()
        {
            return 0;
        }

        internal static string GetUser()
        {
            return null;
        }

        internal static string GetEdition()
        {
            return null;
        }

        internal static int? GetMaxJobs()
        {
            return null;
        }

        internal static bool GetBlockSplitAndMerge()
        {
            return true;
        }

        /// <summary>
        /// The date that lies the given number of days after 'now', in the form the licence
        /// information uses (yyyy-MM-ddTHH:mm:ss).
        /// </summary>
        internal static string CalculateExpiresOn(int daysRemaining, DateTime now)
        {
            return now.Date.AddDays(daysRemaining).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A code for this machine, from its name, operating system and processor count.
        /// </summary>
        internal static string GetMachineCode()
        {
            string source = string.Join("|",
                Environment.MachineName,
                Environment.OSVersion.Platform.ToString(),
                Environment.ProcessorCount.ToString(CultureInfo.InvariantCulture));

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < 8; i++)
                {
                    sb.Append(hash[i].ToString("X2", CultureInfo.InvariantCulture));
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// The machine code as the one-time code a user sends to ask for a licence file.
        /// </summary>
        internal static string EncryptMachineCode(string machineCode)
        {
            return Crypto.Encrypt(machineCode, MachineCodeKey);
        }

        private static HashSet<string> ReadDaysUsed()
        {
            HashSet<string> days = new HashSet<string>(StringComparer.Ordinal);
            string fileName = GetLicenseDataFileName();

            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    if (DateTime.TryParseExact(line.Trim(), DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime _))
                    {
                        days.Add(line.Trim());
                    }
                }
            }

            return days;
        }
    }
}
