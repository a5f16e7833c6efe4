/*
 * UI-side checks around sign-in and licensing: confirming sign-out, a blocking sign-in from stored
 * state, validating the account license or a legacy license file with a dialog or message for each
 * failing status, and clamping a library's parallel job count to the licensed maximum. Both
 * expiry-warning paths share one static flag, so the warning appears at most once per process,
 * whichever license kind is in use. The two validation methods report their failures and
 * exceptions to the user and turn them into a false return.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelbeRex.Core.Properties;
using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRex.Core.Forms.Auth
{
    internal class Shared
    {
        private static bool _licenseExpiringWarningAlreadyShown;

        internal static bool ConfirmSignOut()
        {
            string CAPTION = "Confirm Sign Out";
            string TEXT = "Are you sure you want to sign out? You will also be signed out of accounts.example in your browser, and PelbeRex will close.";

            // Only an explicit No declines. Any other result from the message box counts as
            // confirmation.
            if (CoreFormsShared.ApplicationMessageBox(CAPTION, TEXT, MessageBoxButtons.YesNo) == DialogResult.No)
            {
                return false;
            }

            return true;
        }

        internal static void TryAuth0SignIn(WinFormSession session, string statusMessage)
        {
            try
            {
                // The status message is set before the blocking wait and cleared in finally, so it
                // disappears even when the attempt throws. A fault surfaces from Wait as an
                // AggregateException.
                session.SetStatusMessageWithEvents(statusMessage);
                Task.Run(() => AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken()).Wait();
            }
            finally
            {
                session.SetStatusMessageWithEvents(null);
            }
        }

        /// <summary>
        /// Returns true only for status OK. Every other status, including ones not handled below,
        /// returns false, as does any exception, which is shown in a message box.
        /// </summary>
        internal static bool TestForValidAuthLicense(Form parent)
        {
            try
            {
                LicenseValidationStatus STATUS = AuthState.ValidateAuthState();

                if (STATUS == LicenseValidationStatus.Auth_FetchError)
                {
                    CoreFormsShared.InformationMessageBox(Resources.CORE_AUTH_FETCH_ERROR);
                    return false;
                }

                // Only OK from the account-disabled dialog signs out and exits. Any other answer
                // returns false and leaves the session as it is.
                if (STATUS == LicenseValidationStatus.Auth_AccessDisabled)
                {
                    AccountDisabledForm accountDisabledForm = new AccountDisabledForm();
                    DialogResult RESULT = accountDisabledForm.ShowDialog(parent);

                    if (RESULT == DialogResult.OK)
                    {
                        AuthState.AttemptSignOutViaRefreshTokenRevocation(false).Wait();
                        if (AuthState.IsAuthenticated())
                        {
                            CoreFormsShared.ErrorMessageBox(Resources.CORE_AUTH_CANNOT_SIGNOUT);
                        }
                        // Application.Exit only asks the message loops to close and then returns,
                        // so the caller still receives false.
                        Application.Exit();
                    }
                    return false;
                }

                // Unlike the disabled and expired cases, this exits whatever the dialog returns.
                if (STATUS == LicenseValidationStatus.Auth_MaxDevicesExceeded)
                {
                    MaxDevicesExceededForm maxDevicesExceededForm = new MaxDevicesExceededForm();
                    maxDevicesExceededForm.ShowDialog(parent);

                    Application.Exit();
                    return false;
                }

                if (STATUS == LicenseValidationStatus.Auth_OfflineGracePeriodSurpassed)
                {
                    CoreFormsShared.InformationMessageBox(Resources.CORE_AUTH_OFFLINE_GRACE_PERIOD_SURPASSED);
                    return false;
                }

                if (STATUS == LicenseValidationStatus.Auth_LicenseExpired)
                {
                    LicenseExpiredForm licenseExpiredForm = new LicenseExpiredForm();
                    DialogResult RESULT = licenseExpiredForm.ShowDialog(parent);

                    if (RESULT == DialogResult.OK)
                    {
                        AuthState.AttemptSignOutViaRefreshTokenRevocation(false).Wait();
                        if (AuthState.IsAuthenticated())
                        {
                            CoreFormsShared.ErrorMessageBox(Resources.CORE_AUTH_CANNOT_SIGNOUT);
                        }
                        Application.Exit();
                    }
                    return false;
                }

                if (STATUS == LicenseValidationStatus.OK)
                {
                    // The expiry warning applies only to licenses that are neither subscribed nor
                    // free tier. TimeSpan.Days truncates, so 2 days 23 hours counts as 2, and a
                    // negative span also passes the threshold test.
                    if (!AuthState.IsLicenseSubscribed() && !AuthState.IsLicenseFreeTier())
                    {
                        TimeSpan? TIMESPAN = AuthState.GetLicenseTimespan();
                        if (TIMESPAN != null && TIMESPAN.Value.Days <= AuthState.LicenseExpiryWarningDays)
                        {
                            // The flag is set before the dialog opens, so a later call, even one
                            // made while the dialog is showing, cannot open another.
                            if (!_licenseExpiringWarningAlreadyShown)
                            {
                                _licenseExpiringWarningAlreadyShown = true;

                                LicenseExpiringSoonForm licenseExpiringSoonForm = new LicenseExpiringSoonForm(TIMESPAN.Value.Days);
                                licenseExpiringSoonForm.ShowDialog(parent);
                            }
                        }
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                CoreFormsShared.ExceptionMessageBox(exception);
            }

            return false;
        }

        /// <summary>
        /// Returns false with no message when no license file exists. The object from
        /// Synchronizer.Create is disposed on every return path.
        /// </summary>
        internal static bool TestForValidLegacyLicense()
        {
            try
            {
                using (Synchronizer SYNCHRONIZER = Synchronizer.Create())
                {
                    if (File.Exists(Licensing.GetLicenseFileName()))
                    {
                        // A version at or below LicenseVersionLegacy is rejected with the same
                        // expired message as an expired license.
                        if (Licensing.GetLicenseVersion() <= Licensing.LicenseVersionLegacy)
                        {
                            CoreFormsShared.ErrorMessageBox(string.Format(Resources.CORE_AUTH_ACCOUNT_EXPIRED, "license"));
                            return false;
                        }

                        LicenseValidationStatus STATUS = Licensing.ValidateLicense();

                        if (STATUS == LicenseValidationStatus.Auth_LicenseExpired)
                        {
                            CoreFormsShared.ErrorMessageBox(string.Format(Resources.CORE_AUTH_ACCOUNT_EXPIRED, "license"));
                            return false;
                        }

                        if (STATUS == LicenseValidationStatus.MachineCodeInvalid)
                        {
                            CoreFormsShared.ErrorMessageBox(Resources.CORE_AUTH_MACHINE_CODE_INVALID);
                            return false;
                        }

                        // Every status other than the two rejected above, OK included, is
                        // accepted, and the license data file is updated before returning true.
                        Licensing.UpdateLicenseDataFile();
                        return true;
                    }
                }
            }
            catch (Exception exception)
            {
                CoreFormsShared.ExceptionMessageBox(exception);
            }

            return false;
        }

        /// <summary>
        /// Clamps the requested count, then writes it to the library. For a request of 8 with a
        /// licensed maximum of 4, the user sees the limit dialog, 4 is stored and 4 is returned.
        /// </summary>
        internal static int WarnUserAndUpdateJobAmountIfLicenseLimitExceeded(Library lib, Form parent, int jobAmount, bool withSave = true)
        {   
            int JOB_AMOUNT = WarnUserIfLicenseLimitExceeded(parent, jobAmount);
            UpdateLibraryConfiguredParallelJobs(lib, JOB_AMOUNT, withSave);

            return JOB_AMOUNT;
        }

        private static int WarnUserIfLicenseLimitExceeded(Form parent, int jobAmount)
        {   
            int MAX_AUTHORIZED_JOBS = AuthState.GetLicenseMaxAuthorizedParallelJobs();

            if (jobAmount > MAX_AUTHORIZED_JOBS)
            {
                MaxJobsExceededForm jobsExceededForm = new MaxJobsExceededForm();
                jobsExceededForm.Initialize(MAX_AUTHORIZED_JOBS);

                jobsExceededForm.ShowDialog(parent);
               
                return MAX_AUTHORIZED_JOBS;
            }

            return jobAmount;
        }

        private static void UpdateLibraryConfiguredParallelJobs(Library lib, int jobAmount, bool withSave)
        {
            // When the count is unchanged, nothing is saved and no options-changed event is
            // raised. When withSave is false, the new count is still set and the event still
            // fires, and saving is left to the caller.
            if (jobAmount != lib.GetConfiguredParallelJobs())
            {
                lib.SetConfiguredParallelJobs(jobAmount);

                if (withSave)
                {
                    lib.Save();
                }

                lib.RaiseMPOptionsChanged();
            }
        }

        internal static void ShowLegacyLicenseExpiringWarningIfApplicable(Form parent)
        {
            if (AuthState.UsingLegacyLicense)
            {
                int TOTAL_DAYS = Licensing.GetMaximumDays();
                int DAYS_CONSUMED = Licensing.GetDaysConsumed();
                // For example, 365 maximum days with 360 consumed leaves 5. The dialog opens when
                // that is within the warning threshold and the shared flag is unset.
                int DAYS_LEFT = TOTAL_DAYS - DAYS_CONSUMED;

                if (DAYS_LEFT <= AuthState.LicenseExpiryWarningDays)
                {
                    if (!_licenseExpiringWarningAlreadyShown)
                    {
                        _licenseExpiringWarningAlreadyShown = true;

                        LicenseExpiringSoonForm licenseExpiringSoonForm = new LicenseExpiringSoonForm(DAYS_LEFT);
                        licenseExpiringSoonForm.ShowDialog(parent);
                    }
                }
            }
        }
    }
}
