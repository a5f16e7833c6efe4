/*
 * Drives AuthState through its public calls and checks each verdict that ValidateAuthState
 * returns. Where a signed-in state is needed, the private static state is written by reflection.
 * The three signed-in cases each move one date against DateTime.Now: licence expiry, end of the
 * grace period, and the last recorded clock. Licensing's refusal of a legacy licence file is
 * checked as well.
 */
using System;
using System.IO;
using System.Reflection;
using PelbeRex.Process;
using PelbeRex.Process.Auth;
using Xunit;

namespace PelbeRex.Tests
{
    // The rules of the sign-in check, through AuthState's own code. AuthState is static, so these
    // tests share one collection and each sets the whole state it checks. A signed-in state can't be
    // had without the sign-in service, which refuses every sign-in here, so the tests that need one
    // put it in place through AuthState's own private state update.
    [Collection("AuthState")]
    public class AuthStateTests : IDisposable
    {
        /// <summary>
        /// xUnit disposes each test's instance after that test runs. This resets AuthState to
        /// signed out with the legacy flag cleared, so the next test in the shared collection
        /// starts from that state.
        /// </summary>
        public void Dispose()
        {
            AuthState.StopHeartbeatTimer();
            AuthState.OnLoginAttemptFailed();
            SetUsingLegacyLicense(false);
        }

        private static void SetState(AuthState.AuthProperties state, bool usingLegacyLicense)
        {
            // Both reflection lookups go by member name and pass null as the target because the
            // members are static. If a member is renamed, GetMethod or GetField returns null and
            // the call throws.
            typeof(AuthState).GetMethod("_updateOnlyAuthState", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { state });
            SetUsingLegacyLicense(usingLegacyLicense);
        }

        private static void SetUsingLegacyLicense(bool value)
        {
            typeof(AuthState).GetField("_usingLegacyLicense", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, value);
        }

        private static AuthState.AuthProperties SignedIn(string expiresOn, DateTime gracePeriodEnd, DateTime lastClock)
        {
            return new AuthState.AuthProperties
            {
                IsAuthenticated = true,
                Username = "tester",
                LicenseInfo = new AuthState.LicenseInfo { isFreeTier = false, expiresOn = expiresOn },
                ConnectionExpiryGracePeriod = gracePeriodEnd,
                LastRecordedSystemClock = lastClock
            };
        }

        private static string Date(DateTime d)
        {
            // Invariant culture keeps the text the same whatever the machine's culture; the result
            // has whole seconds and no time zone.
            return d.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
        }

        [Fact]
        public void NotSignedIn()
        {
            AuthState.OnLoginAttemptFailed();
            SetUsingLegacyLicense(false);

            Assert.Equal(LicenseValidationStatus.Auth_NotSignedIn, AuthState.ValidateAuthState());
        }

        [Fact]
        public async System.Threading.Tasks.Task SignInServiceRefusesEverySignIn()
        {
            // Both ways of signing in fail here, and neither leaves AuthState signed in.
            Assert.ThrowsAny<Exception>(() => AuthState.StartDeviceAuthFlow());
            Assert.False(await AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken());
            Assert.False(AuthState.IsAuthenticated());
            Assert.Equal(LicenseValidationStatus.Auth_NotSignedIn, AuthState.ValidateAuthState());
        }

        [Fact]
        public void ExpiredLicenseIsRefused()
        {
            DateTime now = DateTime.Now;
            // The grace period ends tomorrow and the clock was last seen an hour ago, so only the
            // licence date, two days past, can give LicenseExpired.
            SetState(SignedIn(Date(now.AddDays(-2)), now.AddDays(1), now.AddHours(-1)), false);

            Assert.Equal(LicenseValidationStatus.Auth_LicenseExpired, AuthState.ValidateAuthState());
        }

        [Fact]
        public void OfflinePastGracePeriodIsRefused()
        {
            DateTime now = DateTime.Now;
            // The licence is good for 30 more days, but the grace period ended an hour ago while
            // the legacy flag is on.
            SetState(SignedIn(Date(now.AddDays(30)), now.AddHours(-1), now.AddDays(-2)), true);

            Assert.Equal(LicenseValidationStatus.Auth_OfflineGracePeriodSurpassed, AuthState.ValidateAuthState());
        }

        [Fact]
        public void ClockTurnedBackIsRefused()
        {
            DateTime now = DateTime.Now;
            // The last recorded clock is an hour ahead of now, which reads as the clock turned
            // back and gives the same status as a passed grace period.
            SetState(SignedIn(Date(now.AddDays(30)), now.AddDays(1), now.AddHours(1)), true);

            Assert.Equal(LicenseValidationStatus.Auth_OfflineGracePeriodSurpassed, AuthState.ValidateAuthState());
        }

        [Fact]
        public void LegacyLicenseFileIsRefused()
        {
            // The file holds plain text: the machine check fails, the licence version is legacy or
            // older, and installing throws without leaving a licence file.
            string file = Path.Combine(TestPaths.NewTempFolder(), "license.lic");
            File.WriteAllText(file, "licence");

            Assert.Equal(LicenseValidationStatus.MachineCodeInvalid, Licensing.ValidateLicense());
            Assert.True(Licensing.GetLicenseVersion() <= Licensing.LicenseVersionLegacy);
            Assert.ThrowsAny<Exception>(() => Licensing.InstallLicenseFile(file));
            Assert.False(File.Exists(Licensing.GetLicenseFileName()));
        }
    }
}
