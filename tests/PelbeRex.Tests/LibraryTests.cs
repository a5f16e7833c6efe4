using System;
using System.Data.SQLite;
using System.IO;
using Xunit;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

namespace PelbeRex.Tests
{
    // Libraries, made and opened as a user makes and opens them: PelbeRex.Console.exe started from
    // the build folder (Core reads core.package.xml beside the entry assembly, which is the console
    // in its own process), with PELBEREX_SYSTEM_DATA pointing at a temporary folder. Where a test
    // needs a file that no command makes (dangling rows, an old or new library version), it writes
    // the rows with SQLite directly, then lets the console open the library.
    public class LibraryTests
    {
        // A library with one project (id 1) and the named scenarios (ids 1, 2, ...) in it.
        private static string CreateLibrary(string work, params string[] scenarios)
        {
            string lib = Path.Combine(work, "test.ssim");

            ConsoleOk(string.Format("--create --library --name=\"{0}\"", lib), work);
            Assert.Equal("Project Id is: 1", ConsoleOk(string.Format("--create --project --lib=\"{0}\" --name=\"My Project\"", lib), work));

            for (int i = 0; i < scenarios.Length; i++)
            {
                Assert.Equal("Scenario Id is: " + (i + 1), ConsoleOk(string.Format("--create --scenario --lib=\"{0}\" --tpid=1 --name=\"{1}\"", lib, scenarios[i]), work));
            }

            return lib;
        }

        // The Id and Name columns of --list --scenarios, one "Id,ProjectId,Name" a scenario.
        private static string[] ListScenarios(string lib, string work)
        {
            string[] lines = ConsoleOk(string.Format("--list --scenarios --lib=\"{0}\" --csv --noheaders", lib), work).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < lines.Length; i++)
            {
                string[] f = lines[i].Split(',');
                lines[i] = f[0] + "," + f[1] + "," + f[3];
            }

            return lines;
        }

        private static SQLiteConnection OpenSql(string lib)
        {
            SQLiteConnection c = new SQLiteConnection("Data Source=" + lib);
            c.Open();
            return c;
        }

        private static void Sql(string lib, params string[] statements)
        {
            using (SQLiteConnection c = OpenSql(lib))
            {
                foreach (string s in statements)
                {
                    using (SQLiteCommand cmd = new SQLiteCommand(s, c))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        private static long Count(string lib, string sql)
        {
            using (SQLiteConnection c = OpenSql(lib))
            {
                using (SQLiteCommand cmd = new SQLiteCommand(sql, c))
                {
                    return Convert.ToInt64(cmd.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void CreatedLibraryReopensWithItsProjectAndScenario()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Base case");

            Assert.True(File.Exists(lib));

            string[] projects = ConsoleOk(string.Format("--list --projects --lib=\"{0}\" --csv", lib), work).Split('\n');
            Assert.Equal("Id,Name,Owner,IsReadOnly,IsActive,DateLastModified", projects[0]);
            Assert.Equal(2, projects.Length);
            Assert.StartsWith("1,My Project,", projects[1]);

            Assert.Equal(new[] { "1,1,Base case" }, ListScenarios(lib, work));

            // A second open finds the same library, with the data folders named after it.
            string info = ConsoleOk(string.Format("--list --library --lib=\"{0}\"", lib), work);
            Assert.Contains("Name:             test", info);
            Assert.Contains("Data files:       " + lib + ".data", info);
        }

        [Fact]
        public void DeletedScenarioIsGoneAfterReopen()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "One", "Two");
            Sql(lib, "INSERT INTO core_Pipeline(ScenarioId, StageNameId, RunOrder) VALUES(1, 1, 1)", "INSERT INTO core_Pipeline(ScenarioId, StageNameId, RunOrder) VALUES(2, 1, 1)");

            ConsoleOk(string.Format("--delete --scenario --lib=\"{0}\" --sid=1 --force", lib), work);

            Assert.Equal(new[] { "2,1,Two" }, ListScenarios(lib, work));
            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_Scenario WHERE ScenarioId = 1"));
            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_Pipeline WHERE ScenarioId = 1"));
            Assert.Equal(1, Count(lib, "SELECT count(*) FROM core_Pipeline WHERE ScenarioId = 2"));

            Result again = TestPrograms.Console(string.Format("--delete --scenario --lib=\"{0}\" --sid=1 --force", lib), work);
            Assert.NotEqual(0, again.ExitCode);
            Assert.Equal("The scenario does not exist: 1", again.Error);
        }

        [Fact]
        public void BrokenIdsAreRemovedOnOpen()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Kept");

            // A scenario of a project that isn't there, a dependency on a scenario that isn't there,
            // a structure row of a missing scenario and a scenario sheet row of a missing scenario.
            Sql(lib,
                "INSERT INTO core_Scenario(ScenarioId, ProjectId, Name, IsReadOnly, RunStatus, MergeDependencies, IsActive) VALUES(50, 99, 'Orphan', 0, 0, 0, 0)",
                "INSERT INTO core_ScenarioDependency(ScenarioId, DependencyId, Priority) VALUES(1, 77, 1)",
                "INSERT INTO core_Structure(ParentObjectId, ChildObjectId, ChildObjectType) VALUES(1, 88, 3)",
                "INSERT INTO core_Pipeline(ScenarioId, StageNameId, RunOrder) VALUES(1, 1, 1)",
                "INSERT INTO core_Pipeline(ScenarioId, StageNameId, RunOrder) VALUES(66, 1, 1)");

            Assert.Equal(new[] { "1,1,Kept" }, ListScenarios(lib, work));

            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_Scenario WHERE ScenarioId = 50"));
            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_ScenarioDependency"));
            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_Structure WHERE ChildObjectId = 88"));
            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_Pipeline WHERE ScenarioId = 66"));
            Assert.Equal(1, Count(lib, "SELECT count(*) FROM core_Pipeline WHERE ScenarioId = 1"));
        }

        // The console checks a library's version before it opens it (PelbeRexConsole.
        // CreateStoreAndEnsureValid): 1.x and 2.x libraries without a legacy schema of at least 100
        // are too old; a 2.x library with one goes on to --update (which converts the libraries
        // below 3 that pass this check); a library made by a newer version than the running one
        // (a higher core package major.minor) is refused.
        [Fact]
        public void LibraryVersionsAreChecked()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Base case");
            Version running = typeof(PelbeRex.Core.Library).Assembly.GetName().Version;

            string newer = Path.Combine(work, "newer.ssim");
            File.Copy(lib, newer);
            Sql(newer, string.Format("UPDATE core_Package SET Version = '{0}.{1}.0' WHERE Name = 'core'", running.Major, running.Minor + 1));
            Result r = TestPrograms.Console(string.Format("--list --projects --lib=\"{0}\"", newer), work);
            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal(string.Format(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_VERSION_NOT_SUFFICIENT, running.Major, running.Minor + 1), r.Error);

            // A 2.x library: no core_PelbeRex table, a core_BasePackage table and its schema table.
            string old = Path.Combine(work, "old.ssim");
            File.Copy(lib, old);
            Sql(old, "DROP TABLE core_PelbeRex", "CREATE TABLE core_BasePackage(Name TEXT)", "CREATE TABLE core_Schema(SchemaVersion INTEGER)", "INSERT INTO core_Schema VALUES(99)");
            r = TestPrograms.Console(string.Format("--list --projects --lib=\"{0}\"", old), work);
            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_TOO_OLD_FOR_V3PLUS, r.Error);

            Sql(old, "UPDATE core_Schema SET SchemaVersion = 100");
            r = TestPrograms.Console(string.Format("--list --projects --lib=\"{0}\"", old), work);
            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal("The library has unapplied updates. Use the --update command and then try again.", r.Error);

            // The library itself still opens.
            Assert.StartsWith("1,My Project,", ConsoleOk(string.Format("--list --projects --lib=\"{0}\" --csv --noheaders", lib), work));
        }

        [Fact]
        public void AddingAndRemovingAPackageCreatesAndDropsItsTables()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "Base case");

            // The test package, made from a copy (--create writes into the folder) and installed in
            // the temporary system data folder.
            InstallPackage(work, CopyTestPackage(work, "testpkg"), "x.ssimpkg");

            const string packageTables = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name LIKE 'testpkg!_%' ESCAPE '!'";
            Assert.Equal(0, Count(lib, packageTables));

            ConsoleOk(string.Format("--add --package --pkg=testpkg --lib=\"{0}\"", lib), work);
            Assert.Equal(5, Count(lib, packageTables));
            Assert.Equal(1, Count(lib, "SELECT count(*) FROM core_Package WHERE Name = 'testpkg' AND Version = '1.0.0'"));
            Assert.Contains("Scenario,testpkg,testpkg_Numbers,Numbers,", ConsoleOk(string.Format("--list --datasheets --lib=\"{0}\" --csv", lib), work));

            ConsoleOk(string.Format("--remove --package --pkg=testpkg --lib=\"{0}\" --force", lib), work);
            Assert.Equal(0, Count(lib, packageTables));
            Assert.Equal(0, Count(lib, "SELECT count(*) FROM core_Package WHERE Name = 'testpkg'"));
            Assert.DoesNotContain("testpkg_", ConsoleOk(string.Format("--list --datasheets --lib=\"{0}\" --csv", lib), work));
            Assert.Equal(new[] { "1,1,Base case" }, ListScenarios(lib, work));
        }

        // A 2.x library's chart table goes through the chart steps that --update runs on such a
        // library: 0.101 rebuilds it, 0.102 renames it, 0.104 rebuilds it again from its rows. Every
        // chart keeps its id, its panel title font and its panel axis font.
        [Fact]
        public void ChartUpdatesKeepEachChartAndItsPanelFonts()
        {
            string lib = Path.Combine(TestPaths.NewTempFolder(), "charts.ssim");
            Sql(lib,
                "CREATE TABLE STime_Chart(ChartID, ProjectID, Name, IsReadOnly, ChartType, TimestepsLine, TimestepsColumn, IterationType, Iteration, ErrorBarType, ErrorBarMinPercentile, ErrorBarMaxPercentile, ChartTitleLeft, ChartTitleBottom, ChartTitleFont, ChartShowLegend, ChartLegendFont, ShowScenarioID, PanelYAxisSameScale, PanelYAxisMinZero, PanelShowToolTips, PanelShowTitles, PanelFixedYAxisIntervals, PanelNoDataAsZero, PanelShowDataPoints, PanelTitleFont, PanelAxisFont, Criteria, LayoutName)",
                "INSERT INTO STime_Chart(ChartID, PanelTitleFont, PanelAxisFont) VALUES(1, 'Title font', 'Axis font')");

            using (PelbeRex.Core.DataStore store = PelbeRex.Core.Session.CreateDataStore(lib))
            {
                foreach (string step in new[] { "Update_0_101", "Update_0_102", "Update_0_104" })
                {
                    typeof(PelbeRex.Core.Library).Assembly.GetType("PelbeRex.Core.STimeUpdates").GetMethod(step).Invoke(null, new object[] { store });
                }
            }

            Assert.Equal(1, Count(lib, "SELECT count(*) FROM corestime_Charts WHERE ChartID = 1 AND PanelTitleFont = 'Title font' AND PanelAxisFont = 'Axis font'"));
        }
    }
}
