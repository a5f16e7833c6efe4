using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace PelbeRex.Tests
{
    // Where the build put the programs (the tests run from that same folder).
    internal static class TestPaths
    {
        public static string BinFolder => Path.GetDirectoryName(typeof(TestPaths).Assembly.Location);

        public static string NewTempFolder()
        {
            string f = Path.Combine(Path.GetTempPath(), "pelberex-tests", Path.GetRandomFileName());
            Directory.CreateDirectory(f);
            return f;
        }

        // A folder of the source tree (tests/data/<name>, stubs/<name>), found from the build folder.
        public static string SourceFolder(string parent, string name)
        {
            for (DirectoryInfo d = new DirectoryInfo(BinFolder); d != null; d = d.Parent)
            {
                string folder = Path.Combine(d.FullName, parent, name);

                if (Directory.Exists(folder))
                {
                    return folder;
                }
            }

            throw new DirectoryNotFoundException(Path.Combine(parent, name));
        }

        public static string TestDataFolder(string name)
        {
            return SourceFolder(Path.Combine("tests", "data"), name);
        }

        public static string TestPackageFolder()
        {
            return TestDataFolder("testpkg");
        }

        // A copy of the test package in work/<folderName> (--create writes a .metadata file into
        // the folder); with a version, package.xml names that version.
        public static string CopyTestPackage(string work, string folderName, string version = null)
        {
            string folder = Path.Combine(work, folderName);
            Directory.CreateDirectory(folder);

            foreach (string file in Directory.GetFiles(TestPackageFolder()))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            if (version != null)
            {
                string packageXml = Path.Combine(folder, "package.xml");
                File.WriteAllText(packageXml, File.ReadAllText(packageXml).Replace("version=\"1.0.0\"", "version=\"" + version + "\""));
            }

            return folder;
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    // What a program of the build folder did: its exit code and its output and error output
    // (trimmed, without carriage returns).
    internal sealed class Result
    {
        public int ExitCode;
        public string Out;
        public string Error;
    }

    // The programs of the build folder, started as a user starts them (under mono when the tests
    // run under Mono).
    internal static class TestPrograms
    {
        public const string SystemData = "PELBEREX_SYSTEM_DATA";

        public static bool IsMono => Type.GetType("Mono.Runtime") != null;

        // The Studio's main window shown and painted as a user sees it, behind the sign-in check:
        // Mono's flag that Shown was raised is set first, so that OnShown and its check do not run.
        public static void ShowBehindSignIn(System.Windows.Forms.Form form)
        {
            typeof(System.Windows.Forms.Form).GetField("shown_raised", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, true);
            form.Opacity = 1;
            form.Show();
        }

        public static ProcessStartInfo StartInfo(string exeName, string arguments, string workingFolder)
        {
            string exe = Path.Combine(TestPaths.BinFolder, exeName);

            ProcessStartInfo psi = IsMono
                ? new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
                : new ProcessStartInfo(exe, arguments);

            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.WorkingDirectory = workingFolder;

            return psi;
        }

        // Starts exeName in workingFolder. environment holds name, value pairs: a value is set in
        // the program's environment, a null value takes the name out of it. With closeInput, the
        // program's input is redirected and closed; a timeout (ms) kills the program and throws.
        public static Result Start(string exeName, string arguments, string workingFolder, bool closeInput, int timeout, params string[] environment)
        {
            ProcessStartInfo psi = StartInfo(exeName, arguments, workingFolder);
            psi.RedirectStandardInput = closeInput;

            for (int i = 0; i < environment.Length; i += 2)
            {
                psi.EnvironmentVariables.Remove(environment[i]);

                if (environment[i + 1] != null)
                {
                    psi.EnvironmentVariables[environment[i]] = environment[i + 1];
                }
            }

            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                if (closeInput)
                {
                    p.StandardInput.Close();
                }

                Task<string> error = p.StandardError.ReadToEndAsync();
                Task<string> output = p.StandardOutput.ReadToEndAsync();

                if (!p.WaitForExit(timeout))
                {
                    p.Kill();
                    throw new TimeoutException(arguments);
                }

                return new Result { ExitCode = p.ExitCode, Out = output.Result.Replace("\r", "").Trim(), Error = error.Result.Replace("\r", "").Trim() };
            }
        }

        // A program with PELBEREX_SYSTEM_DATA pointing at work/sysdata.
        public static Result Run(string exeName, string arguments, string work)
        {
            return Start(exeName, arguments, work, false, Timeout.Infinite, SystemData, Path.Combine(work, "sysdata"));
        }

        public static Result Console(string arguments, string work)
        {
            return Run("PelbeRex.Console.exe", arguments, work);
        }

        // The program ended well: else the failure names the arguments (if given), the error
        // output and, withOutput, the output.
        public static Result Ok(Result r, string arguments = null, bool withOutput = false)
        {
            Assert.True(r.ExitCode == 0, (arguments == null ? "" : arguments + " -> ") + r.Error + (withOutput ? r.Out : ""));
            return r;
        }

        public static string ConsoleOk(string arguments, string work, bool withOutput = false)
        {
            return Ok(Console(arguments, work), arguments, withOutput).Out;
        }

        // A package folder made into work/<packageFileName> and installed in work/sysdata by the
        // package manager.
        public static void InstallPackage(string work, string folder, string packageFileName)
        {
            string sysData = string.Format("--sysdata=\"{0}\"", Path.Combine(work, "sysdata"));
            string packageFile = Path.Combine(work, packageFileName);
            Assert.Equal(0, Run("PelbeRex.PackageManager.exe", string.Format("{0} --create=\"{1}\" --file=\"{2}\"", sysData, folder, packageFile), work).ExitCode);
            Assert.Equal(0, Run("PelbeRex.PackageManager.exe", string.Format("{0} --finstall=\"{1}\"", sysData, packageFile), work).ExitCode);
        }

        // Core reads core.package.xml and names the program folder beside the entry assembly. The
        // test domain has none, so the console program is made its entry assembly, as in the
        // console's own process, by running its Main once in this domain (--version, which only
        // prints the version).
        public static void MakeConsoleEntryAssembly()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(TestPaths.BinFolder, "PelbeRex.Console.exe"), new[] { "--version" });
            }
        }
    }
}
