using Auth0.AuthenticationApi;
using Auth0.AuthenticationApi.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Drawing;

using PelbeRex.Process.Auth;

// -- START OF IDP SECTION --
using Auth0.Core.Exceptions;

// -- END OF IDP SECTION --


namespace PelbeRex.Process.Auth
{
    // DO NOT MAKE ANY CHANGES UNLESS
    // YOU KNOW WHAT YOU ARE DOING.
    public static class AuthState
    {
        internal const string DEVICE_SCOPE_PREFIX = "ss_device:";
        internal const string APP_TYPE_SCOPE_PREFIX = "ss_app:";
        internal const string CLIENT_VERSION_SCOPE_PREFIX = "ss_version:";
        internal const string MACHINE_NAME_SCOPE_PREFIX = "ss_machine:";
        internal const string APPLICATION_TYPE_STUDIO = "STUDIO";
        internal const string APPLICATION_TYPE_CONSOLE = "CONSOLE";

        private const string IdpDomain = "login.vendor.example";
        private const string ClientId = "YOUR_AUTH0_CLIENT_ID";
        private const string AudienceUri = "https://cloud-auth-api";
        private const string WebApiHost = "webapi.vendor.example";
        private const string CloudUrl = "https://cloud.vendor.example";
        private const string PersistedAuthStateFilename = "sysiau.config";

        private static AuthenticationApiClient _authenticationApiClient;
        private static readonly string _key = "YOUR_ENCRYPTION_KEY";
        private static DeviceCodeResponse _deviceCodeResponse;
        private static int _pollerId = -1;
        private static readonly string _userAuthorizationCanceled = "CANCELLED";
        private static readonly object _heartbeatLock = new object();
        private static System.Threading.Timer _heartbeatTimer;
        private static string _applicationType;

        private static AuthenticationApiClient _getAuthenticationApiClient()
        {
            if (_authenticationApiClient == null)
            {
                _authenticationApiClient = new AuthenticationApiClient(new Uri($"https://{IdpDomain}"), null);
            }
            return _authenticationApiClient;
        }

        // Constructs the scope param passed to the IdP for device code requests.
        // 'openid profile email offline_access' are standard OIDC scopes.
        // - openid profile: required to get an IdP to generate a user id token
        // - email: to get the email address and use that to check if email address is verified in IdP
        // - offline_access: to get a refresh token
        // 'ss_device:<guid>' is embedded so the IdP can enforce device-count limits without calling back to us.
        // 'ss_app:<type>' is embedded so the IdP can identify calling applications.
        private static string _getScope()
        {
            string scope = "openid profile email offline_access ss_device:" + DeviceIdentity.GetDeviceGuid();
            if (!string.IsNullOrEmpty(_applicationType))
            {
                scope += $" ss_app:{_applicationType}";
            }
            string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            if (!string.IsNullOrEmpty(version) && version.IndexOf(' ') < 0)
            {
                scope += $" ss_version:{version}";
            }
            string machineName = System.Environment.MachineName;
            if (!string.IsNullOrEmpty(machineName) && machineName.IndexOf(' ') < 0)
            {
                scope += $" ss_machine:{machineName}";
            }
            return scope;
        }

        // This method goes through the Login flow via device authorization flow.
        // It will be called from the client and accessed via an exposed static method.
        internal static void StartDeviceAuthFlow()
        {
            OnLoginAttemptStarted();

            var authenticationApiClient = _getAuthenticationApiClient();
            var deviceCodeResponse = authenticationApiClient.StartDeviceFlowAsync(new DeviceCodeRequest
            {
                ClientId = ClientId,
                Audience = AudienceUri,
                Scope = _getScope()
            }).Result;

            _deviceCodeResponse = deviceCodeResponse;
        }

        internal static async Task<bool> AttemptSignInViaPersistedAuthStateAndRefreshToken()
        {
            AuthProperties persistedAuthState = null;
            try
            {
                // fetch persisted AuthState from disk
                string serialized = _readDecryptedPersistedAuthStateFromDisk();

                // assign to nullable located in outer scope for use in catch block below
                persistedAuthState = JsonSerializer.Deserialize<AuthProperties>(serialized);

                /**
                 * Interesting Fact 1:
                 * If API validates the user's access token, but then calls the IdP to
                 * retrieve additional claims such as user info, we might see Access
                 * Denied in the API due to the IdP immediately incrementing the LWT
                 * after validating the access token successfully. 
                 * 
                 * Therefore, it is a best practice to retrieve the additional claim
                 * from the IdP *before* the API calls the IdP, else retrieving the
                 * additional claims manually might throw an exception anyway.
                 * 
                 * In our case, we don't have an API that calls the IdP. So we retrieve
                 * user info as soon as we obtain tokens.
                 */

                // attempt to get new tokens using refresh token
                var refreshTokenResponse = await _getAuthenticationApiClient().GetTokenAsync(new RefreshTokenRequest
                {
                    ClientId = ClientId,
                    RefreshToken = persistedAuthState.RefreshToken
                });

                await _ExchangeTokensAndUpdateAuthState(refreshTokenResponse);
                return true;
            }
            catch (Auth0.Core.Exceptions.ErrorApiException ex) when (ex.ApiError.Error == "invalid_grant" || ex.ApiError.Error == "invalid_request")
            {
                // The refresh token was rejected by the IdP; the persisted auth state
                // is left on disk and the sign in attempt is marked as failed.
                OnLoginAttemptFailed();
                return false;
            }
            catch
            {
                /**
                * If we are here we have a successful parse for persisted
                * tokens, where there will be an offline limit that allows us to
                * "validate" the user based on perceived time, i.e. if our current
                * local time is less than the offline limit we set, then we can
                * trust that the user is authenticated.
                */
                if (persistedAuthState != null && persistedAuthState.LicenseInfo != null)
                {
                    _usingLegacyLicense = true;
                    _setPropertiesOnSuccessfulAuth(persistedAuthState);
                    await _heartbeatAsync();
                    return true;
                }

                // update to an error state
                OnLoginAttemptFailed();
                return false;
            }
        }

        // Uses the persisted in-memory refresh token to obtain a new access token.
        // Used by mid-session heartbeat when the access token is stale or rejected.
        internal static async Task<bool> PRIVATE_TryRefreshAccessToken()
        {
            try
            {
                if (string.IsNullOrEmpty(_authState.RefreshToken))
                {
                    return false;
                }
                var refreshTokenResponse = await _getAuthenticationApiClient().GetTokenAsync(new RefreshTokenRequest
                {
                    ClientId = ClientId,
                    RefreshToken = _authState.RefreshToken
                });
                _authState.AccessToken = refreshTokenResponse.AccessToken;
                if (!string.IsNullOrEmpty(refreshTokenResponse.RefreshToken))
                {
                    _authState.RefreshToken = refreshTokenResponse.RefreshToken;
                }
                _updatePersistedAuthState();
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static async Task _ExchangeTokensAndUpdateAuthState(Auth0.AuthenticationApi.Models.AccessTokenResponse tokenResponse)
        {
            var userInfo = await _getAuthenticationApiClient().GetUserInfoAsync(tokenResponse.AccessToken);

            // username fallback
            var username = !userInfo.AdditionalClaims.ContainsKey("username") ? userInfo.PreferredUsername ?? userInfo.FullName : userInfo.AdditionalClaims["username"].ToString();

            string licenseInfoJsonFromIdP;
            if (userInfo.AdditionalClaims.ContainsKey("licenseInfo"))
            {
                licenseInfoJsonFromIdP = userInfo.AdditionalClaims["licenseInfo"].ToString();
            }
            else
            {
                licenseInfoJsonFromIdP = await _getLicenseInfoJsonString(tokenResponse.AccessToken, username);
            }

            var licenseInfo = JsonSerializer.Deserialize<LicenseInfo>(licenseInfoJsonFromIdP);

            var persistedAuthState = new AuthProperties
            {
                // specific fields from token response
                AccessToken = tokenResponse.AccessToken,
                IdToken = tokenResponse.IdToken,
                RefreshToken = tokenResponse.RefreshToken,

                // specific fields from user info
                Username = username ?? "Anonymous", // fallback
                AuthId = userInfo.UserId,
                Email = userInfo.Email ?? (licenseInfo != null ? licenseInfo.email : ""),

                // literally identical
                IsLoading = false,
                IsAuthenticated = true,
                ProfileImageUrl = userInfo.Picture,
                AuthAttempted = true,
                ErrorMessage = null,
                LicenseInfo = licenseInfo,
                ConnectionExpiryGracePeriod = DateTime.Now.AddDays(1), // allow offline mode for 24 hours
                LastRecordedSystemClock = DateTime.Now // prevent user from manipulating system clock
            };

            _setPropertiesOnSuccessfulAuth(persistedAuthState);
            await _heartbeatAsync();
            _updatePersistedAuthState();
        }

        /**
         * Returns a function that polls the IdP until the user has completed the
         * device authorization, the poller has been superseded by a newer one, or
         * an error occurs. The function returns the token response, or the error
         * that stopped the polling.
         */
        private static Func<Task<Tuple<AccessTokenResponse, Exception>>> _pollForDeviceAuthFlowCompletion(int pollerId, string deviceCode)
        {
            return async () =>
            {
                AccessTokenResponse tokenResponse = null;
                Exception error = null;
                while (tokenResponse == null)
                {
                    try
                    {
                        if (pollerId != _pollerId)
                        {
                            // If the poller being run is not the latest poller we have then stop polling
                            throw new Exception(_userAuthorizationCanceled);
                        }

                        tokenResponse = await _getAuthenticationApiClient().GetTokenAsync(new DeviceCodeTokenRequest
                        {
                            ClientId = ClientId,
                            DeviceCode = deviceCode
                        });
                    }
                    catch (Auth0.Core.Exceptions.ErrorApiException ex) when (ex.ApiError.Error == "authorization_pending")
                    {
                        Thread.Sleep(5000);
                    }
                    catch (Auth0.Core.Exceptions.RateLimitApiException)
                    {
                        Thread.Sleep(10000);
                    }
                    catch (Auth0.Core.Exceptions.ErrorApiException ex)
                    {
                        error = ex;
                        break;
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        break;
                    }
                }
                return new Tuple<AccessTokenResponse, Exception>(tokenResponse, error);
            };
        }

        internal static async Task<bool> AttemptSignInViaDeviceAuthorizationFlow()
        {
            var resultTuple = await Task.Run(_pollForDeviceAuthFlowCompletion(++_pollerId, _deviceCodeResponse.DeviceCode));
            if (resultTuple.Item2 != null)
            {
                if (resultTuple.Item2.Message == _userAuthorizationCanceled)
                {
                    return false;
                }
                throw resultTuple.Item2;
            }

            await _ExchangeTokensAndUpdateAuthState(resultTuple.Item1);

            Console.WriteLine($"Signed in as {_authState.Username}.");

            return true;
        }

        internal static async Task<bool> AttemptSignOutViaRefreshTokenRevocation(bool isConsole)
        {
            try
            {
                StopHeartbeatTimer();

                await _getAuthenticationApiClient().RevokeRefreshTokenAsync(new RevokeRefreshTokenRequest
                {
                    ClientId = ClientId,
                    RefreshToken = _authState.RefreshToken
                });

                if (!isConsole)
                {
                    // Redirect to logout URL on browser session only
                    System.Diagnostics.Process.Start(_getAuth0LogoutUrl());
                }

                _tryDeletePersistedAuthStateFromDisk();
                _usingLegacyLicense = false;
                _clearAuthState();

                Console.WriteLine("Signed out of PelbeRex locally. Go to the following url to complete the sign-out process:");
                Console.WriteLine(_getAuth0LogoutUrl());
                return true;

            }
            catch (System.Exception ex)
            {
                var errorMessage = ex?.InnerException == null ? $"{ex?.Message}" : $"{ex?.InnerException?.Message}";
                Console.WriteLine($"Error: {errorMessage}");
                return false;
            }
        }

        /**
        * @param accessToken A valid PelbeRex access token.
        * @param username The username of the user.
        */
        private static async Task<string> _getLicenseInfoJsonString(string accessToken, string username)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(10);
                httpClient.DefaultRequestHeaders.Authorization
                    = new AuthenticationHeaderValue("Bearer", accessToken);
                httpClient.DefaultRequestHeaders.Add("X-PelbeRex-Client-Version",
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                httpClient.DefaultRequestHeaders.Add("X-PelbeRex-Device-Guid",
                    DeviceIdentity.GetDeviceGuid());
                if (!string.IsNullOrEmpty(_applicationType))
                {
                    httpClient.DefaultRequestHeaders.Add("X-PelbeRex-Application-Type", _applicationType);
                }
                httpClient.DefaultRequestHeaders.Add("X-PelbeRex-Machine-Name", System.Environment.MachineName);

                var response = await httpClient.GetAsync($"https://{WebApiHost}/pelberex-license/user/{username}/license");
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().Result;
            }
        }

        //ProfileImage is a .NET bitmap object that represents the users profile image URL. It is null if the user is not authenticated or if the user does not have a profile image.
        private static Bitmap _profileImage;
        // Downloads and caches the user's profile image. Returns null if there is no profile image URL.
        internal static async Task<Bitmap> FetchProfileImage()
        {
            if (_profileImage != null)
            {
                return _profileImage;
            }
            var url = GetProfileImageUrl();
            if (url == null)
            {
                return null;
            }
            using (var webClient = new HttpClient())
            using (var stream = new MemoryStream(await webClient.GetByteArrayAsync(url)))
            {
                   _profileImage = new Bitmap(stream);
                   return _profileImage;
            }
        }

        // The URL to be used for Auth0 logouts.
        private static string _getAuth0LogoutUrl()
        {
            return $"https://{IdpDomain}/oidc/logout?id_token_hint={_authState.IdToken}&client_id={ClientId}";
        }

        internal static Bitmap GetProfileImage()
        {
           return _profileImage;
        }
        internal static string GetProfileImageUrl()
        {
            if (_authState == null)
            {
                return null;
            }
            return _authState.ProfileImageUrl;
        }

        /**
        * Will not perform any other necessary checks. Simple aggregation helpers.
        */
        internal static bool IsAuthenticated()
        {
            if (_authState == null)
            {
                return false;
            }
            return _authState.IsAuthenticated;
        }

        internal static string GetUsername()
        {
            if (_authState == null || string.IsNullOrWhiteSpace(_authState.Username))
            {
                return "Anonymous";
            }
            return _authState.Username;
        }
        internal static string GetUsernameInitial()
        {
            string username = GetUsername();

            if (!string.IsNullOrWhiteSpace(username))
            {
                return username.Substring(0, 1);
            }

            return "?";
        }

        internal static string GetEmail()
        {
            if (_authState == null || _authState.Email == null)
            {
                return null;
            }
            return _authState.Email;
        }

        internal static TimeSpan? GetLicenseTimespan()
        {
            if (_authState == null || _authState.LicenseInfo == null || !HasExpiryData())
            {
                return null;
            }
            var expiresOn = GetLicenseParsedExpiresOn();
            var now = DateTime.Now;
            var difference = expiresOn - now;
            return difference.Value;

        }

        internal static bool IsLicenseSubscribed()
        {
            if (_authState == null
                || _authState.LicenseInfo == null
                || !_authState.LicenseInfo.isSubscribed.HasValue)
            {
                return false;
            }
            return _authState.LicenseInfo.isSubscribed.Value;
        }

        internal static bool IsLicenseFreeTier()
        {
            if (_authState == null
                || _authState.LicenseInfo == null
                || !_authState.LicenseInfo.isFreeTier.HasValue)
            {
                return false;
            }
            return _authState.LicenseInfo.isFreeTier.Value;
        }

        internal static int GetLicenseMaxDevices()
        {
            if (_authState == null
                || _authState.LicenseInfo == null
                || !_authState.LicenseInfo.maxDevices.HasValue)
            {
                return 1; // defaults to 1
            }
            return _authState.LicenseInfo.maxDevices.Value;
        }

        internal static int GetLicenseMaxAuthorizedParallelJobs()
        {
            if (_authState == null
                || _authState.LicenseInfo == null
                || !_authState.LicenseInfo.maxJobs.HasValue)
            {
                return 4; // defaults to 4
            }
            return _authState.LicenseInfo.maxJobs.Value;
        }

        internal static bool GetLicenseAllowMultipleModelRuns()
        {
            if (_authState == null
                || _authState.LicenseInfo == null
                || !_authState.LicenseInfo.allowMultipleModelRuns.HasValue)
            {
                return false; // default to false
            }
            return _authState.LicenseInfo.allowMultipleModelRuns.Value;
        }

        internal static bool GetLicenseAllowSplitAndMerge()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || !_authState.LicenseInfo.allowSplitAndMerge.HasValue)
            {
                return true; // defaults to true
            }
            return _authState.LicenseInfo.allowSplitAndMerge.Value;
        }

        internal static bool GetLicenseShowAdvancedRunlogOptions()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || !_authState.LicenseInfo.showAdvancedRunlogOptions.HasValue)
            {
                return false; // defaults to not showing advanced runlog options
            }
            return _authState.LicenseInfo.showAdvancedRunlogOptions.Value;
        }
        public static bool GetLicenseCollectSessionAnalytics()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || !_authState.LicenseInfo.collectPelberexUserSessionAnalytics.HasValue)
            {
                return false;
            }
            return _authState.LicenseInfo.collectPelberexUserSessionAnalytics.Value;
        }
        public static bool GetLicenseCollectErrorAnalytics()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || !_authState.LicenseInfo.collectPelberexErrorAnalytics.HasValue)
            {
                return false;
            }
            return _authState.LicenseInfo.collectPelberexErrorAnalytics.Value;
        }
        internal static string GetLicenseEdition()
        {
            if (_authState == null
               || _authState.LicenseInfo == null)
            {
                return null;
            }
            return _authState.LicenseInfo.usageTierStringId;
        }
        /**
         * Gets the license's expiration date. If you need
         * to check the actual expiration datetime, use
         * GetLicenseParsedExpiresOn instead.
         */
        internal static string GetLicenseExpiresOn()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || _authState.LicenseInfo.expiresOn == null)
            {
                return null;
            }
            return _authState.LicenseInfo.expiresOn.Split('T')[0];
        }

        internal static string GetLicenseRenewsOn()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || _authState.LicenseInfo.renewsOn == null)
            {
                return null;
            }
            return _authState.LicenseInfo.renewsOn.Split('T')[0];
        }
        internal static bool IsTrialLicense()
        {
            if (_authState == null
               || _authState.LicenseInfo == null
               || !_authState.LicenseInfo.isTrial.HasValue)
            {
                return true; // treat as trial user
            }
            return _authState.LicenseInfo.isTrial.Value;
        }

        /**
         * Returns the parsed datetime of when the license expires.
         * Returns null if the license has not yet been set or the
         * date can't be parsed.
         */
        internal static DateTime? GetLicenseParsedExpiresOn()
        {
            string datetime = GetLicenseExpiresOn();
            if (datetime != null && DateTime.TryParse(datetime, out var parsed))
            {
                return parsed;
            }
            return null;
        }

        // Returns the parsed datetime of when the license renews.
        // Returns null if the license has not yet been set or the
        // date can't be parsed.
        internal static DateTime? GetLicenseParsedRenewsOn()
        {
            var datetime = GetLicenseRenewsOn();
            if (datetime != null && DateTime.TryParse(datetime, out var parsed))
            {
                return parsed;
            }
            return null;
        }

        internal static bool HasExpiryData()
        {
            return GetLicenseParsedExpiresOn().HasValue;
        }

        internal static bool LicenseHasRenewalData()
        {
            return GetLicenseParsedRenewsOn().HasValue;
        }
        internal static bool LicenseIsExpired()
        {
            var expirationDate = GetLicenseParsedExpiresOn();
            var currentDate = DateTime.Now;
            if (!expirationDate.HasValue)
            {
                return false;
            }
            return expirationDate < currentDate;
        }

        internal static string GetLicenseExpiringMessageSuffix(int dayCount)
        {
            if (dayCount == 0)
            {
                return "less than 24 hours";
            }
            return $"{dayCount} day{(dayCount > 1 ? "s" : "")}";
        }

        // The URI to prompt the user to go to in order to complete the 
        // device authentication flow.
        internal static string VerificationURI
        {
            get
            {
                return _deviceCodeResponse == null ? null : _deviceCodeResponse.VerificationUri;
            }
        }

        // The code the user should enter in verificationUri to authorize
        // the client.
        internal static string UserCode
        {
            get
            {
                return _deviceCodeResponse == null ? null : _deviceCodeResponse.UserCode;
            }
        }

        internal static void SetApplicationType(string applicationType)
        {
            _applicationType = applicationType;
        }

        private static void _startHeartbeatTimer()
        {
            lock (_heartbeatLock)
            {
                if (_heartbeatTimer != null)
                {
                    return; // already running
                }

                // 900,000 ms = 15 minutes
                _heartbeatTimer = new System.Threading.Timer(
                  async _ => await _heartbeatAsync(), null, 900000, 900000);
            }
        }

        private static async Task _heartbeatAsync()
        {
            try
            {
                await _sendHeartbeatAsync();
            }
            catch
            {
                // Silently continue; timer will retry next cycle
            }
        }

        internal static void StopHeartbeatTimer()
        {
            lock (_heartbeatLock)
            {
                if (_heartbeatTimer == null) return;

                _heartbeatTimer.Dispose();
                _heartbeatTimer = null;
            }
        }

        private static async Task _sendHeartbeatAsync()
        {
            try
            {
                if (!_authState.IsAuthenticated || string.IsNullOrEmpty(_authState.AccessToken))
                {
                    return;
                }

                var payload = new
                {
                    deviceGuid = DeviceIdentity.GetDeviceGuid(),
                    applicationType = _applicationType,
                    clientVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                    machineName = System.Environment.MachineName
                };
                string json = JsonSerializer.Serialize(payload);

                // Attempt with current access token.
                var result = await _attemptHeartbeat(json);

                // If unauthorized, try refreshing the access token once and retry.
                if (result.Item1 == HttpStatusCode.Unauthorized)
                {
                    bool refreshed = await PRIVATE_TryRefreshAccessToken();
                    if (refreshed)
                    {
                        result = await _attemptHeartbeat(json);
                    }
                }

                // Apply result.
                if (result.Item2 != null)
                {
                    var heartbeatResponse = JsonSerializer.Deserialize<HeartbeatResult>(result.Item2);
                    if (heartbeatResponse != null && _authState.LicenseInfo != null)
                    {
                        _authState.LicenseInfo.isMaxDevicesExceeded = heartbeatResponse.isMaxDevicesExceeded;
                    }
                }
            }
            catch { }
        }

        // Posts the heartbeat payload with the current access token.
        // Returns the status code and, on success, the response body.
        private static async Task<Tuple<HttpStatusCode, string>> _attemptHeartbeat(string json)
        {
            using (var httpClient = new HttpClient())
            {
                httpClient.Timeout = TimeSpan.FromSeconds(10);
                httpClient.DefaultRequestHeaders.Authorization
                    = new AuthenticationHeaderValue("Bearer", _authState.AccessToken);

                var content = new StringContent(json, Encoding.UTF8, "application/json");
                var response = await httpClient.PostAsync($"https://{WebApiHost}/pelberex-license/heartbeat", content);
                string responseBody = response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : null;

                return Tuple.Create(response.StatusCode, responseBody);
            }
        }

        public sealed class HeartbeatResult
        {
            public bool isMaxDevicesExceeded { get; set; }
        }

        public sealed class LicenseInfo
        {
            public int? userId { get; set; }
            public string username { get; set; }
            public string email { get; set; }
            public bool? isFreeTier { get; set; }
            public bool? isDisabled { get; set; }
            public bool? isTrial { get; set; }
            public bool? isSubscribed { get; set; }
            public string renewsOn { get; set; }
            public string expiresOn { get; set; }
            public string billingPeriodType { get; set; }
            public string usageTierStringId { get; set; }
            public int? maxDevices { get; set; }
            public bool? isMaxDevicesExceeded { get; set; }
            public int? maxJobs { get; set; }
            public bool? allowMultipleModelRuns { get; set; }
            public bool? allowSplitAndMerge { get; set; }
            public bool? showAdvancedRunlogOptions { get; set; }
            public bool? collectPelberexUserSessionAnalytics { get; set; }
            public bool? collectPelberexErrorAnalytics { get; set; }
        }

        public sealed class AuthProperties
        {
            // if a field is empty it is NULL, not an empty string.
            public string AccessToken { get; set; }
            public string IdToken { get; set; }
            public string RefreshToken { get; set; }
            public string Username { get; set; }
            public string AuthId { get; set; }
            public string Email { get; set; }
            public bool IsLoading { get; set; } = true;
            public bool IsAuthenticated { get; set; } = false;
            public string ProfileImageUrl { get; set; }
            public bool AuthAttempted { get; set; } = false;
            public string ErrorMessage { get; set; }
            public LicenseInfo LicenseInfo { get; set; }
            // Represents the maximum time a user can remain offline before
            // they are required to authenticate back into PelbeRex.
            // This is set to the time the instance tokens are persisted to disk,
            // plus one day (24 hours).
            public DateTime ConnectionExpiryGracePeriod { get; set; }
            // Represents the last recorded time a user has accessed SS.
            // No matter what we use the system clock set on the user
            // machine.
            public DateTime LastRecordedSystemClock { get; set; }
        }

        /*
        * A global pointer for the entire application to access our auth state.
        */
        private static readonly AuthProperties _authState = new AuthProperties();
        // If we're currently using a legacy license file.
        private static bool _usingLegacyLicense = false;
        internal static bool UsingLegacyLicense
        {
            get
            {
                return _usingLegacyLicense;
            }
        }

        internal static string SignUpUrl
        {
            get
            {
                return "https://login.vendor.example/authorize?response_type=token&client_id=YOUR_SIGNUP_CLIENT_ID&redirect_uri=https://cloud.vendor.example&action=signup";
            }
        }

        // The number of days remaining before the license expires at which point
        // the client should inform the user of the expiry.
        internal static int LicenseExpiryWarningDays
        {
            get
            {
                return 14;
            }
        }

        internal static string ManageDevicesUrl
        {
            get
            {
                string username = _authState?.Username;
                if (string.IsNullOrEmpty(username) || username == "Anonymous")
                {
                    return CloudUrl;
                }
                return $"{CloudUrl}/{Uri.EscapeDataString(username)}/settings?initialView=account";
            }
        }

        // ---

        // A function that determines if the application has a valid Auth State.
        internal static LicenseValidationStatus ValidateAuthState()
        {
            return _validateAuthState();

        }

        // Handlers fired on sign in and sign out.
        private static event EventHandler<EventArgs> _signInHandler;
        private static event EventHandler<EventArgs> _signOutHandler;

        #region Helpers

        // Validates whether the user is authenticated based on many different
        // use cases.
        //
        // Returns a status value describing the validity of the auth state.
        ///
        // ORDER OF VALIDATION OPERATIONS:
        ///
        // 1. Are we signed in? or did we already set a legacy license?
        // 2. Is our auth state disabled?
        // 3. Do our max devices check out?
        // 4. Are we offline? If so, are we within our offline grace period?
        // 5. Is our license expired?
        ///
        // IMPORTANT NOTE:
        ///
        // We are only interested in checking that our existing client auth
        // license state is valid at this point.
        ///
        // Therefore, it's important to remember that any internal property that
        // this function checks for must be a property that either:
        ///
        // 1.) We would never update from any call made in here, e.g. max jobs number
        // in licenseInfo
        ///
        // 2.) Or, the call that would update these internal properties is technically
        // more valid than the currently persisted auth state, as such auth states can
        // only be set for fields that expect the latest in-memory to be pushed to the
        // persisted auth state, e.g. LicenseInfo.isMaxDevicesExceeded by device activity
        // in PelbeRex
        ///
        // @returns The validity status
        private static LicenseValidationStatus _validateAuthState()
        {
            try
            {

                // 1.) Are we signed in? or did we already set a legacy license?
                if (!_authState.IsAuthenticated && _authState.LicenseInfo == null)
                {
                    return LicenseValidationStatus.Auth_NotSignedIn;
                }
                // 2.) Is our auth state disabled?
                if (_authState.LicenseInfo?.isDisabled == true)
                {
                    return LicenseValidationStatus.Auth_AccessDisabled;
                }
                // 3.) Do our max devices check out?
                if (_authState.LicenseInfo?.isMaxDevicesExceeded == true)
                {
                    return LicenseValidationStatus.Auth_MaxDevicesExceeded;
                }

                // 4.) Are we offline? (i.e. do we have grace period related fields set)
                if (_usingLegacyLicense)
                {
                    // NOT: Are we within our offline grace period, system clock, etc...?
                    if (DateTime.Now > _authState.ConnectionExpiryGracePeriod || DateTime.Now < _authState.LastRecordedSystemClock)
                    {
                        return LicenseValidationStatus.Auth_OfflineGracePeriodSurpassed;
                    }
                }

                // 5.) Is our license expired?
                if (!IsLicenseFreeTier())
                {
                    // has expiry data? if the user is in a payment grace period,
                    // IdP might still have renewal data, and we don't want to break
                    // the local experience for a user with a ticking license clock
                    // that has since been renewed.
                    if (HasExpiryData())
                    {
                        var currentTime = DateTime.Now;
                        var expirationTime = GetLicenseParsedExpiresOn();
                        if (currentTime > expirationTime)
                        {
                            return LicenseValidationStatus.Auth_LicenseExpired;
                        }
                    }
                    else
                    {
                        if (LicenseHasRenewalData())
                        {
                            var currentTime = DateTime.Now;
                            var renewalTime = GetLicenseParsedRenewsOn();
                            if (currentTime > renewalTime)
                            {
                                return LicenseValidationStatus.Auth_LicenseExpired;
                            }
                        }
                        else
                        {
                            return LicenseValidationStatus.Auth_FetchError;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return LicenseValidationStatus.Auth_FetchError;
            }

            return LicenseValidationStatus.OK;
        }
        #endregion

        #region Events

        /**
         * Uses the local license record to calculate the number of days
         * remaining, and sets a legacy auth state from it.
         */
        internal static void OnSignInWithLegacyLicenseFile()
        {
            _usingLegacyLicense = true;
            // Get the maximum number of days logged in the license file
            int maximumDaysLoggedInLicense = Licensing.GetMaximumDays();
            // Get the days consumed that are logged in the license file (the number of days
            // used up that are logged in the license file)
            int daysConsumedInLicense = Licensing.GetDaysConsumed();
            // Calculate the license file expires on datetime
            string expiresOn = Licensing.CalculateExpiresOn(maximumDaysLoggedInLicense - daysConsumedInLicense, DateTime.Now);
            _setPropertiesOnSuccessfulAuth(new AuthProperties
            {
                IsAuthenticated = true,
                Username = Licensing.GetUser() ?? "Anonymous",
                LicenseInfo = new LicenseInfo
                {
                    maxJobs = Licensing.GetMaxJobs(),
                    usageTierStringId = Licensing.GetEdition(),
                    allowMultipleModelRuns = true,
                    allowSplitAndMerge = !Licensing.GetBlockSplitAndMerge(),
                    showAdvancedRunlogOptions = false,
                    isTrial = false,
                    isFreeTier = false,
                    expiresOn = expiresOn
                }
            });
        }

        public static void AddSigninHandler(EventHandler<EventArgs> handler)
        {
            _signInHandler += handler;
        }

        /**
         * Utility for updating any fields in the auth state alone, without
         * doing additional things like fetching the persisted state from
         * disk, firing the sign in / sign out handlers, etc...
         */
        private static void _updateOnlyAuthState(AuthProperties newState)
        {
            _authState.AccessToken = newState.AccessToken;
            _authState.IdToken = newState.IdToken;
            _authState.RefreshToken = newState.RefreshToken;
            _authState.Username = newState.Username;
            _authState.AuthId = newState.AuthId;
            _authState.Email = newState.Email;
            _authState.IsLoading = newState.IsLoading;
            _authState.IsAuthenticated = newState.IsAuthenticated;
            _authState.ProfileImageUrl = newState.ProfileImageUrl;
            _authState.AuthAttempted = newState.AuthAttempted;
            _authState.ErrorMessage = newState.ErrorMessage;
            _authState.LicenseInfo = newState.LicenseInfo;
            _authState.ConnectionExpiryGracePeriod = newState.ConnectionExpiryGracePeriod;
            _authState.LastRecordedSystemClock = newState.LastRecordedSystemClock;
        }

        /**
         * Applies a successful auth result, starts the heartbeat timer and
         * fires the sign in handlers.
         */
        private static void _setPropertiesOnSuccessfulAuth(AuthProperties result)
        {
            _updateOnlyAuthState(result);

            _startHeartbeatTimer();

            _signInHandler?.Invoke(null, new EventArgs());
        }

        /**
        * Clears the auth state upon disconnect. Any signout behavior should be fired in the event listeners.
        */
        private static void _clearAuthState()
        {
            StopHeartbeatTimer();

            _updateOnlyAuthState(new AuthProperties());

            if (_profileImage != null)
            {
                _profileImage.Dispose();
                _profileImage = null;
            }

            _signOutHandler?.Invoke(null, new EventArgs());
        }
        /* 
        * Sets a state that indicates sign in is in progress. Clears any error messages and sets the state property.
        */
        internal static void OnLoginAttemptStarted()
        {
            _updateOnlyAuthState(new AuthProperties { IsLoading = true });
        }

        /* 
        * Sets a state that indicates sign in was attempted and failed, with an optional error message.
        */
        internal static void OnLoginAttemptFailed(string message = null)
        {
            _updateOnlyAuthState(new AuthProperties
            {
                AuthAttempted = true,
                ErrorMessage = message,
            });
        }
        #endregion

        #region AuthState File
        // Helper for retrieving auth state path.
        // The persistedDataFolder parameter determines if the path is in a user
        // folder or the shared data folder.
        private static string _resolveAuthStatePath(bool persistedDataFolder)
        {
            return Path.Combine(LocalApplicationData.GetFolderName(persistedDataFolder), PersistedAuthStateFilename);
        }

        // Attempts to delete the auth state on disk and fails silently.
        private static bool _tryDeletePersistedAuthStateFromDisk()
        {
            try
            {
                string authStateFilePath = _resolveAuthStatePath(true);
                if (File.Exists(authStateFilePath))
                {
                    File.Delete(authStateFilePath);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Attempts to update the auth state on disk. Must be called after sign in success.
        private static bool _updatePersistedAuthState()
        {
            try
            {
                var serialized = JsonSerializer.Serialize(_authState);
                _writeEncryptedPersistedAuthStateToDisk(serialized);
                return true;
            }
            catch
            {
                return false;
            }
        }

        // Returns the serialized auth state on success.
        // Throws if there is no persisted auth state.
        private static string _readDecryptedPersistedAuthStateFromDisk()
        {
            string serializedAuthState = _resolveAuthStatePath(true);
            if (!File.Exists(serializedAuthState))
            {
                throw new Exception("There was an error while trying to log you in. Please contact PelbeRex support at support@vendor.example.");
            }

            using (StreamReader sr = new StreamReader(serializedAuthState))
            {
                return Crypto.Decrypt(sr.ReadToEnd(), _key);
            }
        }

        private static void _writeEncryptedPersistedAuthStateToDisk(string serializedAuthState)
        {
            // get destination
            string location = _resolveAuthStatePath(true);

            // remove old tokens
            if (File.Exists(location))
            {
                File.Delete(location);
            }

            // encrypt sessionInfo
            string encryptedAuthState = Crypto.Encrypt(serializedAuthState, _key);

            // write to file in chosen location
            using (StreamWriter sw = new StreamWriter(location))
            {
                sw.Write(encryptedAuthState);
            }

            // mark this file as hidden
            File.SetAttributes(location, FileAttributes.Hidden);
        }
        #endregion
    }


}
