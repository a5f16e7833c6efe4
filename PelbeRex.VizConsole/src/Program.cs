/*
 * Sets up the core environment and builds the command-line application, returning 0, or -1 after
 * printing any exception's message.
 */
using System;

namespace PelbeRex.VizConsole {
	class Program {
		static int Main(string[] args) {
			try {
				PelbeRex.Core.CoreShared.SetCustomSystemEnvironment();
				new CommandLineApplication(args);
				return 0;
			} catch (Exception ex) {
				Console.Error.WriteLine(ex.Message);
			}
			return -1;
		}
	}
}
