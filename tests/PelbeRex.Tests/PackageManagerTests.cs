using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace PelbeRex.Tests
{
    // The package manager's jobs, each run as a user runs it: PelbeRex.PackageManager.exe started
    // from the build folder (its Main reads the command line from the process), with a temporary
    // --sysdata folder. The package is the test package in tests/data/testpkg; online installs come
    // from the package index stand-in, started by the test on a free port of 127.0.0.1.
    public class PackageManagerTests
    {
        private sealed class Result
        {
            public int ExitCode;
            public string Out;
            public string Error;
        }

        private static bool IsMono => Type.GetType("Mono.Runtime") != null;

        private static ProcessStartInfo StartInfo(string exeName, string arguments, string workingFolder)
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

        private static Result Run(string arguments, string workingFolder, string indexUrl = null)
        {
            ProcessStartInfo psi = StartInfo("PelbeRex.PackageManager.exe", arguments, workingFolder);

            psi.EnvironmentVariables.Remove("PELBEREX_PACKAGE_INDEX_URL");

            if (indexUrl != null)
            {
                psi.EnvironmentVariables["PELBEREX_PACKAGE_INDEX_URL"] = indexUrl;
            }

            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                Task<string> error = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                return new Result { ExitCode = p.ExitCode, Out = output.Trim(), Error = error.Result.Trim() };
            }
        }

        private static Result RunOk(string arguments, string workingFolder, string indexUrl = null)
        {
            Result r = Run(arguments, workingFolder, indexUrl);
            Assert.True(r.ExitCode == 0, arguments + " -> " + r.Error);
            return r;
        }

        private static string TestPackageFolder()
        {
            for (DirectoryInfo d = new DirectoryInfo(TestPaths.BinFolder); d != null; d = d.Parent)
            {
                string folder = Path.Combine(d.FullName, "tests", "data", "testpkg");

                if (Directory.Exists(folder))
                {
                    return folder;
                }
            }

            throw new DirectoryNotFoundException("tests/data/testpkg");
        }

        // A copy of the test package, since --create writes a .metadata file into the folder.
        private static string CopyTestPackage(string work, string version = "1.0.0")
        {
            string folder = Path.Combine(work, "testpkg-" + version);
            Directory.CreateDirectory(folder);

            foreach (string file in Directory.GetFiles(TestPackageFolder()))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            }

            string packageXml = Path.Combine(folder, "package.xml");
            File.WriteAllText(packageXml, File.ReadAllText(packageXml).Replace("version=\"1.0.0\"", "version=\"" + version + "\""));

            return folder;
        }

        private static string CreatePackageFile(string work, string fileName)
        {
            string packageFile = Path.Combine(work, fileName);
            RunOk(string.Format("--create=\"{0}\" --file=\"{1}\"", CopyTestPackage(work), packageFile), work);
            Assert.True(File.Exists(packageFile));
            return packageFile;
        }

        private static string SysData(string work)
        {
            return string.Format("--sysdata=\"{0}\"", Path.Combine(work, "sysdata"));
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        [Fact]
        public void CreateAndShowMetadata()
        {
            string work = TestPaths.NewTempFolder();
            string folder = CopyTestPackage(work);

            RunOk(string.Format("--create=\"{0}\"", folder), work);
            string packageFile = Path.Combine(work, "testpkg-1.0.0.ssimpkg");
            Assert.True(File.Exists(packageFile));
            Assert.True(File.Exists(Path.Combine(folder, ".metadata")));

            Result again = Run(string.Format("--create=\"{0}\"", folder), work);
            Assert.NotEqual(0, again.ExitCode);
            Assert.Equal("The package output file exists: " + packageFile, again.Error);
            RunOk(string.Format("--create=\"{0}\" --force", folder), work);

            string[] lines = RunOk(string.Format("--metadata=\"{0}\"", packageFile), work).Out.Split('\n');
            Assert.Equal("Package:  testpkg", lines[0].Trim());
            Assert.Equal("Version:  1.0.0", lines[1].Trim());
            Assert.Equal("BuiltFor: 3", lines[2].Trim());
        }

        [Fact]
        public void InstallFromFileAndListInstalled()
        {
            string work = TestPaths.NewTempFolder();
            string packageFile = CreatePackageFile(work, "testpkg.ssimpkg");

            Assert.Equal("No installed packages found.", RunOk(SysData(work) + " --installed", work).Out);
            RunOk(SysData(work) + string.Format(" --finstall=\"{0}\"", packageFile), work);

            string installed = Path.Combine(work, "sysdata", "Packages", "testpkg", "1.0.0");
            Assert.True(File.Exists(Path.Combine(installed, "double.py")));
            Assert.Equal("Name,Version,Description,Location,Status\n" +
                "testpkg,1.0.0,Doubles the values of one data sheet," + installed + ",OK",
                RunOk(SysData(work) + " --installed --csv", work).Out.Replace("\r", ""));

            Result again = Run(SysData(work) + string.Format(" --finstall=\"{0}\"", packageFile), work);
            Assert.NotEqual(0, again.ExitCode);
            Assert.Equal("Version '1.0.0' of the package 'testpkg' is already installed. Remove it first, or use the 'force' argument.", again.Error);
        }

        [Fact]
        public void InstallFromFolderRefersToIt()
        {
            string work = TestPaths.NewTempFolder();
            string folder = CopyTestPackage(work, "1.1.0");

            RunOk(SysData(work) + string.Format(" --xinstall=\"{0}\"", folder), work);

            string output = RunOk(SysData(work) + " --installed --csv", work).Out;
            Assert.Contains("testpkg,1.1.0,Doubles the values of one data sheet," + folder + ",OK", output);
        }

        [Fact]
        public void RemoveOneVersionThenAll()
        {
            string work = TestPaths.NewTempFolder();
            string packageFile = CreatePackageFile(work, "testpkg.ssimpkg");

            RunOk(SysData(work) + string.Format(" --finstall=\"{0}\"", packageFile), work);
            RunOk(SysData(work) + string.Format(" --xinstall=\"{0}\"", CopyTestPackage(work, "1.1.0")), work);

            RunOk(SysData(work) + " --remove=testpkg --version=1.0.0", work);
            string output = RunOk(SysData(work) + " --installed --csv", work).Out;
            Assert.DoesNotContain("testpkg,1.0.0", output);
            Assert.Contains("testpkg,1.1.0", output);

            Result missing = Run(SysData(work) + " --remove=testpkg --version=1.0.0", work);
            Assert.Equal("The package is not installed.", missing.Error);

            RunOk(SysData(work) + " --removeall=testpkg", work);
            Assert.Equal("No installed packages found.", RunOk(SysData(work) + " --installed", work).Out);
            Assert.Equal("No 'testpkg' packages are installed.", Run(SysData(work) + " --removeall=testpkg", work).Error);
        }

        [Fact]
        public void ShowLocations()
        {
            string work = TestPaths.NewTempFolder();

            Assert.Equal("Location is: " + Path.Combine(work, "sysdata", "Packages"), RunOk(SysData(work) + " --location", work).Out);
            Assert.Equal("http://127.0.0.1:8765/index.xml", RunOk("--rlocation", work).Out);
            Assert.Equal("http://127.0.0.1:1234/index.xml", RunOk("--rlocation", work, "http://127.0.0.1:1234/index.xml").Out);
        }

        [Fact]
        public void AvailableAndInstallFromIndexServer()
        {
            string work = TestPaths.NewTempFolder();
            string served = Path.Combine(work, "served");
            Directory.CreateDirectory(served);
            CreatePackageFile(served, "testpkg-1.0.0.ssimpkg");

            int port = FreePort();
            string indexUrl = string.Format("http://127.0.0.1:{0}/index.xml", port);

            using (System.Diagnostics.Process server = System.Diagnostics.Process.Start(StartInfo("PackageIndexServer.exe", string.Format("{0} \"{1}\"", port, served), work)))
            {
                try
                {
                    // The server prints its address once it listens.
                    Assert.StartsWith("Package index: " + indexUrl, server.StandardOutput.ReadLine());

                    Assert.Equal("Name,Version,Description,Url\ntestpkg,1.0.0,Doubles the values of one data sheet,N/A",
                        RunOk(SysData(work) + " --available --csv", work, indexUrl).Out.Replace("\r", ""));

                    Result noVersion = Run(SysData(work) + " --install=testpkg --version=2.0.0", work, indexUrl);
                    Assert.Equal("Version '2.0.0' of the package 'testpkg' was not found.", noVersion.Error);

                    RunOk(SysData(work) + " --install=testpkg --version=1.0.0", work, indexUrl);
                    Assert.Contains("testpkg,1.0.0,Doubles the values of one data sheet," + Path.Combine(work, "sysdata", "Packages", "testpkg", "1.0.0") + ",OK",
                        RunOk(SysData(work) + " --installed --csv", work).Out);
                }
                finally
                {
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void AvailableWithoutIndexServerFails()
        {
            string work = TestPaths.NewTempFolder();
            string indexUrl = string.Format("http://127.0.0.1:{0}/index.xml", FreePort());

            Result r = Run(SysData(work) + " --available", work, indexUrl);
            Assert.NotEqual(0, r.ExitCode);

            // The program prints the message of the failed download of the index, nothing else.
            WebException e = Assert.Throws<WebException>(() => new WebClient().DownloadString(indexUrl));
            Assert.Equal(e.Message, r.Error);
            Assert.Equal("", r.Out);
        }
    }
}
