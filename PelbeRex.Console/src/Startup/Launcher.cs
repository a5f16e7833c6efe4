/*
 * Process entry point that sets error mode and environment, registers analytics setup for sign-in,
 * then passes the arguments to r5juF1Qi3u7q00c7lG.CommandHost.
 */
using System;
using PelbeRex.Analytics;
using PelbeRex.Core;
using PelbeRex.Process.Auth;


namespace Startup
{
    class Launcher
    {
        static int Main(string[] args)
        {
            int exitCode = 0;


            try
            {
                CoreShared.SetNoSystemDialogsErrorMode();
                CoreShared.SetCustomSystemEnvironment();
                // Registered before the host is built, so the handler is in place for anything the
                // host does.
                AuthState.AddSigninHandler(AnalyticsManager.Configure);
                new r5juF1Qi3u7q00c7lG.CommandHost(args);

            }
            catch (Exception oex)
            {
                Console.Error.WriteLine(oex.Message);
                // Only the exception message reaches stderr, and the process exits with -1.
                exitCode = -1;
            }
            finally
            {
                // Runs on success and failure alike.
                AnalyticsManager.EndAnalyticsSession();
            }

            return exitCode;
        }
    }
}
