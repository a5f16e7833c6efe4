/*
 * Console entry point that prepares the process, registers a sign-in handler, runs the console
 * commands on the arguments and returns 0, or prints the error message to standard error and
 * returns -1, then stops the heartbeat timer and ends the analytics session whether or not it
 * failed.
 */
using System;
using PelbeRex.Core;
using PelbeRex.Process;
using PelbeRex.Process.Auth;
using PelbeRex.Analytics;

namespace Launcher
{
    class CommandLineRunner
    {
        static Int32 Main(String[] args)
        {
            Int32 exitCode = 0;

            try
            {
                CoreShared.SetNoSystemDialogsErrorMode();
                CoreShared.SetCustomSystemEnvironment();
                AuthState.SetApplicationType("CONSOLE");
                // Registered before the commands run, so it is in place for any sign-in they
                // trigger.
                AuthState.AddSigninHandler(AnalyticsManager.Configure);
                new PelbeRexConsoleApp.ConsoleCommands(args);
            }

            catch (AuthException authEx)
            {
                // Only the message is printed, without the stack trace.
                Console.Error.WriteLine(authEx.Message);
                exitCode = -1;
            }

            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                exitCode = -1;
            }

            finally
            {
                // Runs after success and after either caught failure, before the exit code is
                // returned.
                AuthState.StopHeartbeatTimer();
                AnalyticsManager.EndAnalyticsSession();
            }

            return exitCode;
        }
    }
}
