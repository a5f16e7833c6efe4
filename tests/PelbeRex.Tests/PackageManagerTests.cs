/*
 * Drives the package manager program through its command line and checks its exact text output and
 * error messages. Run starts it with an optional index URL and RunOk also checks the result;
 * CreatePackageFile builds a package file from a fresh copy of the test package, and SysData
 * points a call at the test's own system data folder. Later calls in a test see the installs made
 * by earlier ones in the same sysdata folder.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

namespace PelbeRex.Tests
{
    // The package manager's jobs, each run as a user runs it: PelbeRex.PackageManager.exe started
    // from the build folder (its Main reads the command line from the process), with a temporary
    // --sysdata folder. The package is the test package in tests/data/testpkg; online installs come
    // from the package index stand-in, started by the test on a free port of 127.0.0.1.
    public class PackageManagerTests
    {
        private static Result Run(string arguments, string workingFolder, string indexUrl = null)
        {
            // The index URL is passed under the name PELBEREX_PACKAGE_INDEX_URL; when it is null,
            // --rlocation in ShowLocations prints the program's default.
            return Start("PelbeRex.PackageManager.exe", arguments, workingFolder, false, Timeout.Infinite, "PELBEREX_PACKAGE_INDEX_URL", indexUrl);
        }

        private static Result RunOk(string arguments, string workingFolder, string indexUrl = null)
        {
            // Returns the result so callers can read its Out text.
            return Ok(Run(arguments, workingFolder, indexUrl), arguments);
        }

        private static string CreatePackageFile(string work, string fileName)
        {
            string packageFile = Path.Combine(work, fileName);
            // --file names the output, so the package lands at work/fileName instead of a name
            // made from the folder.
            RunOk(string.Format("--create=\"{0}\" --file=\"{1}\"", CopyTestPackage(work, "testpkg-1.0.0", "1.0.0"), packageFile), work);
            Assert.True(File.Exists(packageFile));
            return packageFile;
        }

        private static string SysData(string work)
        {
            // With this flag installs land in work/sysdata/Packages/<name>/<version>.
            return string.Format("--sysdata=\"{0}\"", Path.Combine(work, "sysdata"));
        }

        [Fact]
        public void CreateAndShowMetadata()
        {
            string work = TestPaths.NewTempFolder();
            string folder = CopyTestPackage(work, "testpkg-1.0.0", "1.0.0");

            // Without --file the package is written in work, named after the folder plus .ssimpkg,
            // and a .metadata file is written into the source folder.
            RunOk(string.Format("--create=\"{0}\"", folder), work);
            string packageFile = Path.Combine(work, "testpkg-1.0.0.ssimpkg");
            Assert.True(File.Exists(packageFile));
            Assert.True(File.Exists(Path.Combine(folder, ".metadata")));

            // A second create onto the same file fails until --force is given.
            Result again = Run(string.Format("--create=\"{0}\"", folder), work);
            Assert.NotEqual(0, again.ExitCode);
            Assert.Equal("The package output file exists: " + packageFile, again.Error);
            RunOk(string.Format("--create=\"{0}\" --force", folder), work);

            // The first three lines give name, version and BuiltFor; Trim drops padding and
            // line-end characters.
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
            // Carriage returns are removed so the expected text can use '\n' alone.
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
            string folder = CopyTestPackage(work, "testpkg-1.1.0", "1.1.0");

            RunOk(SysData(work) + string.Format(" --xinstall=\"{0}\"", folder), work);

            string output = RunOk(SysData(work) + " --installed --csv", work).Out;
            // A folder install refers to the folder in place: Location is the copied source
            // folder, not a path under sysdata.
            Assert.Contains("testpkg,1.1.0,Doubles the values of one data sheet," + folder + ",OK", output);
        }

        [Fact]
        public void RemoveOneVersionThenAll()
        {
            string work = TestPaths.NewTempFolder();
            string packageFile = CreatePackageFile(work, "testpkg.ssimpkg");

            RunOk(SysData(work) + string.Format(" --finstall=\"{0}\"", packageFile), work);
            // Version 1.0.0 comes from a file and 1.1.0 from a folder, so both kinds of install
            // are present when one version is removed.
            RunOk(SysData(work) + string.Format(" --xinstall=\"{0}\"", CopyTestPackage(work, "testpkg-1.1.0", "1.1.0")), work);

            RunOk(SysData(work) + " --remove=testpkg --version=1.0.0", work);
            string output = RunOk(SysData(work) + " --installed --csv", work).Out;
            Assert.DoesNotContain("testpkg,1.0.0", output);
            Assert.Contains("testpkg,1.1.0", output);

            Result missing = Run(SysData(work) + " --remove=testpkg --version=1.0.0", work);
            Assert.Equal("The package is not installed.", missing.Error);

            RunOk(SysData(work) + " --removeall=testpkg", work);
            Assert.Equal("No installed packages found.", RunOk(SysData(work) + " --installed", work).Out);
            // With nothing left, a second --removeall reports that no testpkg packages are
            // installed.
            Assert.Equal("No 'testpkg' packages are installed.", Run(SysData(work) + " --removeall=testpkg", work).Error);
        }

        [Fact]
        public void ShowLocations()
        {
            string work = TestPaths.NewTempFolder();

            Assert.Equal("Location is: " + Path.Combine(work, "sysdata", "Packages"), RunOk(SysData(work) + " --location", work).Out);
            Assert.Equal("http://127.0.0.1:8765/index.xml", RunOk("--rlocation", work).Out);
            // A URL given to the program is printed as it is, in place of the default shown just
            // above.
            Assert.Equal("http://127.0.0.1:1234/index.xml", RunOk("--rlocation", work, "http://127.0.0.1:1234/index.xml").Out);
        }

        [Fact]
        public void AvailableAndInstallFromIndexServer()
        {
            string work = TestPaths.NewTempFolder();
            string served = Path.Combine(work, "served");
            Directory.CreateDirectory(served);
            CreatePackageFile(served, "testpkg-1.0.0.ssimpkg");

            // A port that is free now serves both the server and the URL the program is given.
            int port = FreePort();
            string indexUrl = string.Format("http://127.0.0.1:{0}/index.xml", port);

            using (System.Diagnostics.Process server = System.Diagnostics.Process.Start(StartInfo("PackageIndexServer.exe", string.Format("{0} \"{1}\"", port, served), work)))
            {
                try
                {
                    // The server prints its address once it listens.
                    Assert.StartsWith("Package index: " + indexUrl, server.StandardOutput.ReadLine());

                    // The index lists testpkg 1.0.0 from the served folder, with Url shown as N/A.
                    Assert.Equal("Name,Version,Description,Url\ntestpkg,1.0.0,Doubles the values of one data sheet,N/A",
                        RunOk(SysData(work) + " --available --csv", work, indexUrl).Out.Replace("\r", ""));

                    Result noVersion = Run(SysData(work) + " --install=testpkg --version=2.0.0", work, indexUrl);
                    Assert.Equal("Version '2.0.0' of the package 'testpkg' was not found.", noVersion.Error);

                    RunOk(SysData(work) + " --install=testpkg --version=1.0.0", work, indexUrl);
                    // An install from the index lands in the same sysdata Packages path as a file
                    // install.
                    Assert.Contains("testpkg,1.0.0,Doubles the values of one data sheet," + Path.Combine(work, "sysdata", "Packages", "testpkg", "1.0.0") + ",OK",
                        RunOk(SysData(work) + " --installed --csv", work).Out);
                }
                finally
                {
                    // Kill runs in finally so the server stops even when an assertion fails, and
                    // WaitForExit lets it end before the process object is disposed.
                    server.Kill();
                    server.WaitForExit();
                }
            }
        }

        [Fact]
        public void AvailableWithoutIndexServerFails()
        {
            string work = TestPaths.NewTempFolder();
            // No server is started, so nothing listens on the free port and the index download
            // fails.
            string indexUrl = string.Format("http://127.0.0.1:{0}/index.xml", FreePort());

            Result r = Run(SysData(work) + " --available", work, indexUrl);
            Assert.NotEqual(0, r.ExitCode);

            // The program prints the message of the failed download of the index, nothing else.
            WebException e = Assert.Throws<WebException>(() => new WebClient().DownloadString(indexUrl));
            // The expected text comes from the same failed download in the test's own process, so
            // it matches whatever message WebClient gives on this machine.
            Assert.Equal(e.Message, r.Error);
            Assert.Equal("", r.Out);
        }
    }
}
