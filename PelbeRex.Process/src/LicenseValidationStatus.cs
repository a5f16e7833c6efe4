namespace PelbeRex.Process
{
    /// <summary>
    /// The result of a sign-in check (AuthState.ValidateAuthState) or of a legacy licence file
    /// check (Licensing.ValidateLicense).
    /// </summary>
    public enum LicenseValidationStatus
    {
        OK,
        Auth_NotSignedIn,
        Auth_AccessDisabled,
        Auth_MaxDevicesExceeded,
        Auth_OfflineGracePeriodSurpassed,
        Auth_LicenseExpired,
        Auth_FetchError,
        MachineCodeInvalid
    }
}
