/*
 * Builds a result scenario holding two single-band rasters inside a separate application domain,
 * then runs the console's multiband commands on it and checks the outcome through SQLite and GDAL.
 * The constructor runs the visualization console in that domain, hands over the work folder as
 * domain data, runs CreateInDomain there and reads back the library path and result id before
 * unloading the domain. Tests then compare the sheet records from Rows and the cell values from
 * ReadBands before and after a command.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using OSGeo.GDAL;
using PelbeRex.Core;
using Xunit;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

namespace PelbeRex.Tests
{
    // Multibanding from the console, as a user runs it: PelbeRex.Console.exe --multiband on a result
    // scenario whose raster sheet holds two single-band files (timesteps 1 and 2 of iteration 1),
    // merged by PelbeRex.Multiband.exe. Each test has its own library.
    public class MultibandTests
    {
        private readonly string m_Work;
        private readonly string m_Library;
        private readonly int m_ResultId;

        // Core finds core.package.xml beside the entry assembly (see VizConsoleTests).
        public MultibandTests()
        {
            m_Work = TestPaths.NewTempFolder();
            // ApplicationBase is the build folder, so the domain loads the PelbeRex assemblies
            // from there.
            AppDomain domain = AppDomain.CreateDomain("MultibandLibrary", null, new AppDomainSetup { ApplicationBase = TestPaths.BinFolder });

            try
            {
                // Executing the program first, with no arguments, gives the domain its entry
                // assembly before any Core code runs in the callback.
                domain.ExecuteAssembly(Path.Combine(TestPaths.BinFolder, "PelbeRex.VizConsole.exe"), new string[0]);
                domain.SetData("work", m_Work);
                // The work folder goes in before DoCallBack and the results come out after it,
                // because the static CreateInDomain reaches the test only through domain data.
                domain.DoCallBack(CreateInDomain);
                m_Library = (string)domain.GetData("library");
                m_ResultId = (int)domain.GetData("result");
            }
            finally
            {
                // Unloading in finally drops the domain even when the callback throws.
                AppDomain.Unload(domain);
            }
        }

        private static void CreateInDomain()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            string work = (string)domain.GetData("work");
            // Console passes this same sysdata folder to the console process, so the package
            // installed here is the one it finds.
            CoreShared.SetCustomSystemDataLocation(Path.Combine(work, "sysdata"));

            // The test package, its raster column given the file name code that multibanding needs
            // (unless package.xml already names one).
            string copy = Path.Combine(work, "testpkg");
            Directory.CreateDirectory(copy);
            DirectoryInfo d = new DirectoryInfo(TestPaths.BinFolder);

            // Climbs from the build folder until an ancestor holds tests/data/testpkg.
            while (!Directory.Exists(Path.Combine(d.FullName, "tests", "data", "testpkg")))
            {
                d = d.Parent;
            }

            foreach (string file in Directory.GetFiles(Path.Combine(d.FullName, "tests", "data", "testpkg")))
            {
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
            }

            string xml = Path.Combine(copy, "package.xml");
            string text = File.ReadAllText(xml);
            // If package.xml has no filenameCode, one is added beside bandColumn="Band"; its
            // "raster" matches the start of the file names written below.
            File.WriteAllText(xml, text.Contains("filenameCode") ? text : text.Replace("bandColumn=\"Band\"", "bandColumn=\"Band\" filenameCode=\"raster\""));

            PelbeRex.Core.PackageManager packageManager = new PelbeRex.Core.PackageManager();
            packageManager.InstallFromFolder(copy, true);

            string fileName = Path.Combine(work, "mb.ssim");
            Library library = new Session().CreateLibrary(fileName);
            library.AddPackage(packageManager.GetDefaultInstalledPackage("testpkg"));
            Project project = library.CreateProject("Definitions", null, null, false);
            library.Projects.Add(project);
            library.SetActiveProject(project);
            Scenario scenario = library.CreateScenario("Base", null, null, project);
            library.Scenarios.Add(scenario);
            project.Scenarios.Add(scenario);
            // This save stores the project and Base scenario before a result scenario is made from
            // Base.
            library.Save();

            Scenario result = library.CreateResultScenario(scenario);
            DataSheet sheet = result.GetDataSheet("testpkg_OutputRaster");
            DataTable rasters = sheet.GetData();
            // DataFolder rebuilds this same folder from the library path and result id, so the
            // tests look where the files were written.
            string folder = Spatial.GetSpatialDataFolderName(sheet, true);

            for (int ts = 1; ts <= 2; ts++)
            {
                // For ts 1 and 2 this gives raster.it1.ts1.tif with cells of 10 and
                // raster.it1.ts2.tif with cells of 20; the rows leave Band empty.
                string name = "raster.it1.ts" + ts + ".tif";
                WriteRaster(Path.Combine(folder, name), 10 * ts);
                DataRow row = rasters.NewRow();
                row["Iteration"] = 1;
                row["Timestep"] = ts;
                row["FileName"] = name;
                rasters.Rows.Add(row);
            }

            // The change record is added before the second Save, the save that must store the two
            // raster rows Rows later reads.
            sheet.Changes.Add(new ChangeRecord(sheet, "Test data"));
            library.Save();
            domain.SetData("library", fileName);
            domain.SetData("result", result.Id);
            library.Dispose();
        }

        // A 3 x 2 one-band GeoTIFF whose cells all hold the value.
        private static void WriteRaster(string fileName, int value)
        {
            Gdal.AllRegister();

            using (Driver driver = Gdal.GetDriverByName("GTiff"))
            using (Dataset ds = driver.Create(fileName, 3, 2, 1, DataType.GDT_Int32, null))
            using (Band band = ds.GetRasterBand(1))
            {
                // Origin (0, 2) with cells 1 wide and -1 high, so the 3 x 2 grid covers x 0 to 3
                // and y 0 to 2.
                ds.SetGeoTransform(new double[] { 0, 1, 0, 2, 0, -1 });
                // Six copies of the value fill the whole 3 x 2 band in one write.
                band.WriteRaster(0, 0, 3, 2, Enumerable.Repeat(value, 6).ToArray(), 3, 2, 0, 0);
                ds.FlushCache();
            }
        }

        // The top-left cell of each band, read through GDAL.
        private static int[] ReadBands(string fileName)
        {
            Gdal.AllRegister();

            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            {
                int[] values = new int[ds.RasterCount];

                // GDAL numbers bands from 1, so band b goes to slot b - 1; a one-band file gives a
                // single value.
                for (int b = 1; b <= values.Length; b++)
                {
                    using (Band band = ds.GetRasterBand(b))
                    {
                        int[] cell = new int[1];
                        band.ReadRaster(0, 0, 1, 1, cell, 1, 1, 0, 0);
                        values[b - 1] = cell[0];
                    }
                }

                return values;
            }
        }

        private void Console(string arguments)
        {
            string args = string.Format("--multiband {0} --lib=\"{1}\" --sid={2}", arguments, m_Library, m_ResultId);
            // The sysdata path given under SystemData matches the one CreateInDomain used, and
            // MONO_IOMAP is set to all.
            Ok(Start("PelbeRex.Console.exe", args, m_Work, false, Timeout.Infinite, SystemData, Path.Combine(m_Work, "sysdata"), "MONO_IOMAP", "all"), arguments);
        }

        private string DataFolder => Path.Combine(m_Library + ".data", "Scenario-" + m_ResultId, "testpkg_OutputRaster");

        // The raster sheet's records as "timestep:file:band", read from the library.
        private string Rows()
        {
            // Rows ordered by Timestep are joined with spaces; a null Band becomes empty, so an
            // unbanded row ends in ':', as in "1:raster.it1.ts1.tif:".
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + m_Library))
            using (SQLiteCommand cmd = new SQLiteCommand("select group_concat(Timestep || ':' || FileName || ':' || ifnull(Band, ''), ' ') from " +
                "(select * from testpkg_OutputRaster where ScenarioId=" + m_ResultId + " order by Timestep)", c))
            {
                c.Open();
                return (string)cmd.ExecuteScalar();
            }
        }

        [Fact]
        public void ApplyMergesTheTimestepsIntoOneFile()
        {
            Assert.Equal("1:raster.it1.ts1.tif: 2:raster.it1.ts2.tif:", Rows());
            Console("--mbapply --mbgroup=Timestep");

            // After the apply both timesteps point at raster.it1.tif as bands 1 and 2, with a .vrt
            // of the same name beside it, and band 1 holds 10 and band 2 holds 20.
            Assert.Equal("1:raster.it1.tif:1 2:raster.it1.tif:2", Rows());
            string merged = Path.Combine(DataFolder, "raster.it1.tif");
            Assert.True(File.Exists(Path.ChangeExtension(merged, "vrt")));
            Assert.False(File.Exists(Path.Combine(DataFolder, "raster.it1.ts1.tif")));
            Assert.Equal(new[] { 10, 20 }, ReadBands(merged));
        }

        [Fact]
        public void RemoveSplitsTheBandsAgain()
        {
            Console("--mbapply --mbgroup=Timestep");
            Console("--mbremove");

            // Removing restores each row's single file name and clears Band, deletes the merged
            // file, and leaves each single file with one band of its own value.
            Assert.Equal("1:raster.it1.ts1.tif: 2:raster.it1.ts2.tif:", Rows());
            Assert.False(File.Exists(Path.Combine(DataFolder, "raster.it1.tif")));
            Assert.Equal(new[] { 10 }, ReadBands(Path.Combine(DataFolder, "raster.it1.ts1.tif")));
            Assert.Equal(new[] { 20 }, ReadBands(Path.Combine(DataFolder, "raster.it1.ts2.tif")));
        }
    }
}
