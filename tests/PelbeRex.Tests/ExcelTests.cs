using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PelbeRex.Core;
using Xunit;

namespace PelbeRex.Tests
{
    // The Excel data provider (core_excel, in PelbeRex.Excel) on the Excel stand-in. Excel is not
    // installed here (Session.ExcelInstalled is false, as on a machine without Excel), so the
    // console refuses the provider with the code's message. With ExcelInstalled set, a data sheet
    // is exported to .xlsx and imported back into another scenario, as the console's --export and
    // --import do it (CreateDataProvider, Export; GetData, Import, Save).
    [Collection("AuthState")]
    public class ExcelTests
    {
        private static bool IsMono => Type.GetType("Mono.Runtime") != null;

        // Core finds core.package.xml beside the entry assembly: as in RunTests, the console
        // program is made the entry assembly of the test domain.
        public ExcelTests()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
            {
                AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(TestPaths.BinFolder, "PelbeRex.Console.exe"), new[] { "--version" });
            }
        }

        private static int Run(string exeName, string arguments, string work, out string output, out string error)
        {
            string exe = Path.Combine(TestPaths.BinFolder, exeName);

            ProcessStartInfo psi = IsMono
                ? new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
                : new ProcessStartInfo(exe, arguments);

            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.WorkingDirectory = work;
            psi.EnvironmentVariables["PELBEREX_SYSTEM_DATA"] = Path.Combine(work, "sysdata");

            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                Task<string> err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd().Trim().Replace("\r", "");
                p.WaitForExit();
                error = err.Result.Trim();
                return p.ExitCode;
            }
        }

        private static string ConsoleOk(string arguments, string work)
        {
            string output;
            string error;
            Assert.True(Run("PelbeRex.Console.exe", arguments, work, out output, out error) == 0, arguments + " -> " + error + output);
            return output;
        }

        // A library with the test package, one project and two scenarios; the first scenario's
        // Numbers sheet holds the given CSV rows.
        private static string CreateLibrary(string work, string numbersCsv)
        {
            string folder = Path.Combine(work, "testpkg");
            Directory.CreateDirectory(folder);

            for (DirectoryInfo d = new DirectoryInfo(TestPaths.BinFolder); d != null; d = d.Parent)
            {
                string source = Path.Combine(d.FullName, "tests", "data", "testpkg");

                if (Directory.Exists(source))
                {
                    foreach (string file in Directory.GetFiles(source))
                    {
                        File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
                    }

                    break;
                }
            }

            string output;
            string error;
            string sysData = string.Format("--sysdata=\"{0}\"", Path.Combine(work, "sysdata"));
            string packageFile = Path.Combine(work, "testpkg.ssimpkg");
            Assert.Equal(0, Run("PelbeRex.PackageManager.exe", string.Format("{0} --create=\"{1}\" --file=\"{2}\"", sysData, folder, packageFile), work, out output, out error));
            Assert.Equal(0, Run("PelbeRex.PackageManager.exe", string.Format("{0} --finstall=\"{1}\"", sysData, packageFile), work, out output, out error));

            string lib = Path.Combine(work, "test.ssim");
            ConsoleOk(string.Format("--create --library --name=\"{0}\"", lib), work);
            ConsoleOk(string.Format("--add --package --lib=\"{0}\" --pkg=testpkg", lib), work);
            ConsoleOk(string.Format("--create --project --lib=\"{0}\" --name=P", lib), work);
            ConsoleOk(string.Format("--create --scenario --lib=\"{0}\" --tpid=1 --name=S1", lib), work);
            ConsoleOk(string.Format("--create --scenario --lib=\"{0}\" --tpid=1 --name=S2", lib), work);

            string numbers = Path.Combine(work, "numbers.csv");
            File.WriteAllText(numbers, numbersCsv);
            ConsoleOk(string.Format("--import --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid=1", lib, numbers), work);

            return lib;
        }

        [Fact]
        public void ExcelExportFromTheCommandLineIsRefusedWithoutExcel()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Value,Doubled\n1,2\n");
            string xlsx = Path.Combine(work, "numbers.xlsx");

            string output;
            string error;
            int exitCode = Run("PelbeRex.Console.exe", string.Format("--export --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid=1", lib, xlsx), work, out output, out error);

            Assert.NotEqual(0, exitCode);
            Assert.Equal("Excel is not installed on this machine. Please install it and then try again.", error);
            Assert.False(File.Exists(xlsx));
        }

        [Fact]
        public void DataSheetRoundTripsThroughAnXlsxFile()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Value,Doubled\n1.5,3\n-2,\n0.001,7\n");
            string xlsx = Path.Combine(work, "numbers.xlsx");

            Environment.SetEnvironmentVariable("PELBEREX_SYSTEM_DATA", Path.Combine(work, "sysdata"));
            CoreShared.SetCustomSystemEnvironment();

            Session session = new Session();
            Assert.False(session.ExcelInstalled);
            typeof(Session).GetProperty("ExcelInstalled").GetSetMethod(true).Invoke(session, new object[] { true });

            Library library = session.OpenLibrary(lib);

            try
            {
                DataProvider exporter = library.CreateDataProvider("core_excel");
                exporter.Export(xlsx, library.Scenarios[1].GetDataSheet("testpkg_Numbers"));
                Assert.True(File.Exists(xlsx));

                DataSheet target = library.Scenarios[2].GetDataSheet("testpkg_Numbers");
                target.GetData();
                library.CreateDataProvider("core_excel").Import(xlsx, target, DataTransferMethod.Overwrite);
                library.Save();
            }
            finally
            {
                library.Dispose();
            }

            string csv = Path.Combine(work, "s2.csv");
            ConsoleOk(string.Format("--export --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid=2", lib, csv), work);
            Assert.Equal(new[] { "Value,Doubled", "-2,", "0.001,7", "1.5,3" }, File.ReadAllText(csv).Replace("\r", "").Trim().Split('\n'));
        }
    }
}
