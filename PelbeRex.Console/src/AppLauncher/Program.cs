/*
 * Sets process-wide modes, hooks analytics to sign-in, then lets CommandHost handle the arguments,
 * returning 0, or -1 after printing any exception's message.
 */
using System;
using PelbeRex.Analytics;
using PelbeRex.Core;
using PelbeRex.Process.Auth;
using CommandLine;

namespace AppLauncher
{
    class Launcher
    {
        private static int Main(string[] args)
        {
            int exitCode = 0;

            try
            {
                CoreShared.SetNoSystemDialogsErrorMode();
                CoreShared.SetCustomSystemEnvironment();
                // Registered before CommandHost runs, so a sign-in raised while commands run can
                // configure analytics.
                AuthState.AddSigninHandler((sender, e) => AnalyticsManager.Configure(sender, e));
                new CommandHost(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                exitCode = -1;
            }
            finally
            {
                // Runs on success and failure alike, closing the analytics session even when setup
                // throws.
                AnalyticsManager.EndAnalyticsSession();
            }

            return exitCode;
        }
    }
}
