/*
 * Holds the mutable state of one sign-in session: tokens, user identity, status flags, an error
 * message, license details and two timestamps. Every property is a plain get/set over its private
 * field, with no validation, locking or change notice, so callers keep the fields consistent with
 * each other.
 */
using System;

namespace PelbeRex.Process.Auth
{
    public sealed class AuthProperties
    {
        private string _accessToken;
        private string _idToken;
        private string _refreshToken;
        private string _username;
        private string _authId;
        private string _email;
        /// <summary>
        /// Starts true, so a new instance reads as loading until a caller clears it; the other
        /// flags start false.
        /// </summary>
        private bool _isLoading = true;
        private bool _isAuthenticated;
        private string _profileImage;
        private bool _authAttempted;
        private string _errorMessage;
        /// <summary>
        /// Stays null until assigned, so callers must check for null before calling LicenseInfo
        /// methods such as IsExpired.
        /// </summary>
        private LicenseInfo _licenseInfo;
        
        /// <summary>
        /// Both DateTime fields start at DateTime.MinValue, so any comparison made before they are
        /// set sees the earliest possible time.
        /// </summary>
        private DateTime _connectionExpiryGracePeriod;
        private DateTime _lastRecordedSystemClock;
        
        // Properties
        public string AccessToken { 
            get { return _accessToken; } 
            set { _accessToken = value; } 
        }
        
        public string IdToken { 
            get { return _idToken; } 
            set { _idToken = value; } 
        }
        
        public string RefreshToken { 
            get { return _refreshToken; } 
            set { _refreshToken = value; } 
        }
        
        public string Username { 
            get { return _username; } 
            set { _username = value; } 
        }
        
        public string AuthId { 
            get { return _authId; } 
            set { _authId = value; } 
        }
        
        public string Email { 
            get { return _email; } 
            set { _email = value; } 
        }
        
        public bool IsLoading { 
            get { return _isLoading; } 
            set { _isLoading = value; } 
        }
        
        public bool IsAuthenticated { 
            get { return _isAuthenticated; } 
            set { _isAuthenticated = value; } 
        }
        
        public string ProfileImage { 
            get { return _profileImage; } 
            set { _profileImage = value; } 
        }
        
        public bool AuthAttempted { 
            get { return _authAttempted; } 
            set { _authAttempted = value; } 
        }
        
        public string ErrorMessage { 
            get { return _errorMessage; } 
            set { _errorMessage = value; } 
        }
        
        public LicenseInfo LicenseInfo { 
            get { return _licenseInfo; } 
            set { _licenseInfo = value; } 
        }
        
        /// <summary>
        /// The setter stores the value as given, with no range or ordering check against
        /// LastRecordedSystemClock.
        /// </summary>
        public DateTime ConnectionExpiryGracePeriod
        {
            get { return _connectionExpiryGracePeriod; }
            set { _connectionExpiryGracePeriod = value; }
        }
        
        public DateTime LastRecordedSystemClock
        {
            get { return _lastRecordedSystemClock; }
            set { _lastRecordedSystemClock = value; }
        }
    }
}
