/*
 * Signs the console in to or out of pelberex.com, handling an existing license file along the way.
 * Sign-in asks the user to confirm first, and removes any license file if they agree. It then
 * tries the persisted auth state and refresh token, and falls back to the device authorization
 * flow only when that fails. Sign-out runs the same refresh-token attempt to decide whether there
 * is a session to revoke or only a license file to remove. Either method returns false when the
 * user declines a prompt.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ColumnExport;
using PelbeRex.Core;
using PelbeRex.Process;
using PelbeRex.Process.Auth;
using Console = System.Console;

namespace PelbeRexConsoleApp
{
    /// <summary>
    /// Command line class for PelbeRex
    /// </summary>
    partial class ConsoleCommands : PelbeRexConsole
    {
        async Task<bool> SignInAsync()
        {
            // A license file and an account sign-in are treated as exclusive, so continuing
            // removes the file before any network attempt.
            if (File.Exists(Licensing.GetLicenseFileName()))
            {
                if (!PromptUserYesNo("You are already signed in to PelbeRex with a license file. Would you like to remove it and continue signing in using your pelberex.com credentials?"))
                {
                    return false;
                }

                Licensing.RemoveLicenseFile();
            }
            else
            {
                if (!PromptUserYesNo("Authenticate PelbeRex Console using your pelberex.com credentials?"))
                {
                    return false;
                }
            }

            // A successful refresh skips the device flow entirely and ends at the "Already signed
            // in" message.
            if (!await AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken())
            {
                try
                {
                    AuthState.StartDeviceAuthFlow();

                    Console.WriteLine("First copy your one-time code: " + AuthState.UserCode);
                    Console.WriteLine("Then go to the following url on any device to continue signing in:");
                    Console.WriteLine(AuthState.VerificationURI);
                    Console.WriteLine("Awaiting sign-in...");

                    var res = await AuthState.AttemptSignInViaDeviceAuthorizationFlow();

                    if (res)
                    {
                        // Validation errors are only printed, and the device-flow result is still
                        // returned, so true can come back even when validation threw.
                        try
                        {
                            ValidateAuthState();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }

                    return res;
                }
                catch (Exception e)
                {
                    // Uses the inner exception's message first, then the outer one, then an empty
                    // string, and passes the same text to OnLoginAttemptFailed.
                    var errorMessage = "Error: " + (e?.InnerException?.Message ?? e?.Message ?? "");

                    Console.WriteLine(errorMessage);
                    AuthState.OnLoginAttemptFailed(errorMessage);

                    return false;
                }
            }

            Console.WriteLine("Already signed in as " + AuthState.GetUsername() + ".");

            return true;
        }

        async Task<bool> SignOutAsync()
        {
            // Waits synchronously for the refresh-token sign-in, whose result chooses between the
            // revoke path and the license-file path.
            var attempt = Task.Run(async () => await AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken()).Result;
            if (!attempt)
            {
                if (File.Exists(Licensing.GetLicenseFileName()))
                {
                    if (!PromptUserYesNo("You are not signed in to pelberex.com, but a license file was found. Remove it?"))
                    {
                        return false;
                    }

                    // Removing only the license file counts as a successful sign-out.
                    Licensing.RemoveLicenseFile();
                    Console.WriteLine("License file removed successfully.");
                    return true;
                }
                else
                {
                    Console.WriteLine("You are not signed in.");

                    return false;
                }
            }

            if (!PromptUserYesNo("Sign out of pelberex.com?"))
            {
                return false;
            }

            // If revocation fails, the resource message is printed and false is returned.
            var success = await AuthState.AttemptSignOutViaRefreshTokenRevocation(true);
            if (!success)
            {
                Console.WriteLine(PelbeRex.Core.Properties.Resources.CORE_AUTH_CANNOT_SIGNOUT);
            }
            return success;
        }
    }
}
