/*
 * Prepares the environment, hands the arguments to CommandHost, and returns 0, or prints any
 * exception's message and returns -1.
 */
using System;

using PelbeRex.Core;

namespace Startup
{
    class AppLauncher
    {
        private static int Main(string[] args)
        {
            try
            {
                CoreShared.SetCustomSystemEnvironment();

                new CommandHost(args);

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }

            // Reached only after an exception is caught, since the try block otherwise returns 0.
            return -1;
        }
    }
}
