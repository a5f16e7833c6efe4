using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using PelbeRex.Core;
using Xunit;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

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
        // Core finds core.package.xml beside the entry assembly: as in RunTests, the console
        // program is made the entry assembly of the test domain.
        public ExcelTests()
        {
            MakeConsoleEntryAssembly();
        }

        // A library with the test package, one project and two scenarios; the first scenario's
        // Numbers sheet holds the given CSV rows.
        private static string CreateLibrary(string work, string numbersCsv)
        {
            InstallPackage(work, CopyTestPackage(work, "testpkg"), "testpkg.ssimpkg");

            string lib = Path.Combine(work, "test.ssim");
            ConsoleOk(string.Format("--create --library --name=\"{0}\"", lib), work, true);
            ConsoleOk(string.Format("--add --package --lib=\"{0}\" --pkg=testpkg", lib), work, true);
            ConsoleOk(string.Format("--create --project --lib=\"{0}\" --name=P", lib), work, true);
            ConsoleOk(string.Format("--create --scenario --lib=\"{0}\" --tpid=1 --name=S1", lib), work, true);
            ConsoleOk(string.Format("--create --scenario --lib=\"{0}\" --tpid=1 --name=S2", lib), work, true);

            string numbers = Path.Combine(work, "numbers.csv");
            File.WriteAllText(numbers, numbersCsv);
            ConsoleOk(string.Format("--import --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid=1", lib, numbers), work, true);

            return lib;
        }

        [Fact]
        public void ExcelExportFromTheCommandLineIsRefusedWithoutExcel()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Value,Doubled\n1,2\n");
            string xlsx = Path.Combine(work, "numbers.xlsx");

            Result r = Run("PelbeRex.Console.exe", string.Format("--export --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid=1", lib, xlsx), work);

            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal("Excel is not installed on this machine. Please install it and then try again.", r.Error);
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
            ConsoleOk(string.Format("--export --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid=2", lib, csv), work, true);
            Assert.Equal(new[] { "Value,Doubled", "-2,", "0.001,7", "1.5,3" }, File.ReadAllText(csv).Replace("\r", "").Trim().Split('\n'));
        }
    }
}
