namespace PelbeRex.Process.Auth
{
    /// <summary>
    /// Whether the sign-in service can be reached for sign-in and sign-out.
    /// </summary>
    internal static class AuthContext
    {
        /// <summary>
        /// The sign-in service's endpoints are fixed in AuthState (its identity provider domain
        /// and client), not read from settings, so sign-in is always configured and its checks
        /// always apply.
        /// </summary>
        internal static bool Configured
        {
            get
            {
                return true;
            }
        }
    }
}
