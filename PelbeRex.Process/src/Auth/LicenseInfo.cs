using System;

namespace PelbeRex.Process.Auth
{
    /// <summary>
    /// Contains license information for the user's subscription tier
    /// </summary>
    public sealed class LicenseInfo
    {
        private int? _userId;
        private string _username;
        private string _email;
        private bool? _isFreeTier;
        private bool? _isDisabled;
        private bool? _isTrial;
        private bool? _isSubscribed;
        private string _renewsOn;
        private string _expiresOn;
        private string _billingPeriodType;
        private string _usageTierStringId;
        private int? _maxDevices;
        private int? _maxJobs;
        private bool? _allowMultipleModelRuns;

        public int? userId { 
            get { return _userId; } 
            set { _userId = value; } 
        }
        
        public string username { 
            get { return _username; } 
            set { _username = value; } 
        }
        
        public string email { 
            get { return _email; } 
            set { _email = value; } 
        }
        
        public bool? isFreeTier { 
            get { return _isFreeTier; } 
            set { _isFreeTier = value; } 
        }
        
        public bool? isDisabled { 
            get { return _isDisabled; } 
            set { _isDisabled = value; } 
        }
        
        public bool? isTrial { 
            get { return _isTrial; } 
            set { _isTrial = value; } 
        }
        
        public bool? isSubscribed { 
            get { return _isSubscribed; } 
            set { _isSubscribed = value; } 
        }
        
        public string renewsOn { 
            get { return _renewsOn; } 
            set { _renewsOn = value; } 
        }
        
        public string expiresOn { 
            get { return _expiresOn; } 
            set { _expiresOn = value; } 
        }
        
        public string billingPeriodType { 
            get { return _billingPeriodType; } 
            set { _billingPeriodType = value; } 
        }
        
        public string usageTierStringId { 
            get { return _usageTierStringId; } 
            set { _usageTierStringId = value; } 
        }
        
        public int? maxDevices { 
            get { return _maxDevices; } 
            set { _maxDevices = value; } 
        }
        
        public int? maxJobs { 
            get { return _maxJobs; } 
            set { _maxJobs = value; } 
        }
        
        public bool? allowMultipleModelRuns { 
            get { return _allowMultipleModelRuns; } 
            set { _allowMultipleModelRuns = value; } 
        }
        
        /// <summary>
        /// Parsed expiry date from expiresOn string
        /// </summary>
        public DateTime? ParsedExpiresOn
        {
            get 
            { 
                // Only the text before 'T' is parsed, so the time and any offset are dropped. For
                // example, "2025-03-01T12:00:00Z" yields midnight on 2025-03-01 with Kind
                // Unspecified.
                if (expiresOn != null)
                {
                    var split = expiresOn.Split('T');
                    // A value with no 'T', or with more than one, returns null rather than a date,
                    // even if it is otherwise parseable.
                    if (split.Length == 2)
                    {
                        // TryParse uses the current culture, so an ambiguous date part can be read
                        // differently on machines with different regional settings.
                        return DateTime.TryParse(split[0], out DateTime dt) ? dt : (DateTime?)null;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Parsed renewal date from renewsOn string
        /// </summary>
        public DateTime? ParsedRenewsOn
        {
            get 
            { 
                // Same rules as ParsedExpiresOn: only the date before 'T' is used, and a value
                // without exactly one 'T' gives null.
                if (renewsOn != null)
                {
                    var split = renewsOn.Split('T');
                    if (split.Length == 2)
                    {
                        return DateTime.TryParse(split[0], out DateTime dt) ? dt : (DateTime?)null;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Returns the edition based on the usage tier identifier
        /// </summary>
        public string GetEdition()
        {
            // Returns the raw identifier unchanged and may be null.
            return usageTierStringId;
        }
        
        /// <summary>
        /// Returns true if license expiry date information is available
        /// </summary>
        public bool HasExpiryData()
        {
            return ParsedExpiresOn.HasValue;
        }
        
        /// <summary>
        /// Returns true if license renewal date information is available
        /// </summary>
        public bool HasRenewalData()
        {
            return ParsedRenewsOn.HasValue;
        }
        
        /// <summary>
        /// Returns true if the license has expired based on expiresOn date
        /// </summary>
        public bool IsExpired()
        {
            // The expiry date has no time part, so it counts as expired from local midnight at the
            // start of that day. For example, expiresOn "2025-03-01T23:59:00Z" reads as expired at
            // any point on 2025-03-01.
            DateTime? expiryDate = ParsedExpiresOn;
            DateTime now = DateTime.Now;
            
            // Missing or unparseable expiry data counts as not expired.
            return expiryDate.HasValue && expiryDate.Value < now;
        }
        
        /// <summary>
        /// Returns the expiry date as a formatted string
        /// </summary>
        public string GetExpiryDate()
        {
            // Returns the raw date text before 'T', not a reformatted date, and only when that
            // text parsed successfully.
            return ParsedExpiresOn.HasValue ? expiresOn.Split('T')[0] : null;
        }
        
        /// <summary>
        /// Returns the renewal date as a formatted string
        /// </summary>
        public string GetRenewalDate()
        {
            // Like GetExpiryDate, this returns the unparsed date text, so its format follows the
            // source string.
            return ParsedRenewsOn.HasValue ? renewsOn.Split('T')[0] : null;
        }
        
        /// <summary>
        /// Returns true if the license is in trial status
        /// </summary>
        public bool IsTrialLicense()
        {
            // A null isTrial is reported as a trial, so a missing flag is treated as trial status
            // rather than as a full license.
            return isTrial ?? true; // Default to true if not specified
        }
    }
}
