/*
 * Runs the visualization console's chart, map and image jobs as separate processes against one
 * shared library, and checks their CSV output and the files they write. The class fixture builds
 * that library once, inside a throwaway application domain that first ran the visualization
 * console. It passes the work folder and package folder in, and the library path, project id and
 * result ids out, through the domain's data. VizLibrary fills two result scenarios with numbers
 * from fixed formulas, so each expected value below can be traced back to FillResults and
 * WriteRaster. Each test creates its own chart, map or image in that library under the fixture's
 * project id.
 */
using System;
using System.Collections.Generic;
using System.Data;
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
    // The visualization console's jobs, each run as a user runs it: PelbeRex.VizConsole.exe started
    // from the build folder on a library with two result scenarios (see VizLibrary below), with
    // PELBEREX_SYSTEM_DATA pointing at the folder where the test package is installed.
    public class VizConsoleTests : IClassFixture<VizConsoleTests.Fixture>
    {
        /// <summary>
        /// xUnit builds this once for the whole class; the tests reach the library only through its
        /// read-only fields.
        /// </summary>
        public sealed class Fixture
        {
            public readonly string Work;
            public readonly string Library;
            public readonly int ProjectId;
            public readonly int[] Results;

            // Core finds core.package.xml beside the entry assembly, which a test has not: the
            // library is made in an application domain that ran a program of the build folder.
            public Fixture()
            {
                // Work gets a fresh random folder. It holds sysdata, the library file and the
                // files the tests write, such as chart CSVs and facets.csv.
                Work = TestPaths.NewTempFolder();
                // The domain's ApplicationBase is the build folder, so it loads the programs and
                // Core from there.
                AppDomain domain = AppDomain.CreateDomain("VizLibrary", null, new AppDomainSetup { ApplicationBase = TestPaths.BinFolder });

                try
                {
                    // Runs the console's Main with no arguments only to make it this domain's
                    // entry assembly; its output and exit code are not checked.
                    domain.ExecuteAssembly(Path.Combine(TestPaths.BinFolder, "PelbeRex.VizConsole.exe"), new string[0]);
                    // CreateInDomain reads the "work" and "package" keys, so they must be set
                    // before the callback runs.
                    domain.SetData("work", Work);
                    domain.SetData("package", TestPackageFolder());
                    // The callback runs inside the domain and stores "library", "project" and
                    // "results", which are read back just below.
                    domain.DoCallBack(VizLibrary.CreateInDomain);

                    Library = (string)domain.GetData("library");
                    ProjectId = (int)domain.GetData("project");
                    Results = (int[])domain.GetData("results");
                }
                finally
                {
                    // Unloading in finally drops the domain even when building the library fails;
                    // the library file stays in Work for the console processes.
                    AppDomain.Unload(domain);
                }
            }
        }

        private readonly Fixture m_Fixture;

        public VizConsoleTests(Fixture fixture)
        {
            m_Fixture = fixture;
        }

        /// <summary>
        /// Every job gets --lib appended last, PELBEREX_SYSTEM_DATA pointing at Work/sysdata (where
        /// Create installed the package) and MONO_IOMAP=all. There is no time limit and input stays
        /// open. exeName lets the main console run against the same library.
        /// </summary>
        private Result Run(string arguments, string exeName = "PelbeRex.VizConsole.exe")
        {
            string args = string.Format("{0} --lib=\"{1}\"", arguments, m_Fixture.Library);
            return Start(exeName, args, m_Fixture.Work, false, Timeout.Infinite, SystemData, Path.Combine(m_Fixture.Work, "sysdata"), "MONO_IOMAP", "all");
        }

        private string RunOk(string arguments, string exeName = "PelbeRex.VizConsole.exe")
        {
            // A non-zero exit code fails the test with the arguments and the error output;
            // otherwise this returns the trimmed output.
            return Ok(Run(arguments, exeName), arguments).Out;
        }

        // "Chart Id is: 4" gives 4.
        private int CreateItem(string kind, string name)
        {
            // int.Parse throws FormatException if the output does not end with a number after its
            // last space.
            string output = RunOk(string.Format("--{0} --create --pid={1} --name=\"{2}\"", kind, m_Fixture.ProjectId, name));
            return int.Parse(output.Substring(output.LastIndexOf(' ') + 1));
        }

        private string Sids
        {
            // For example, two ids joined by a comma, in creation order: Results[0] is the scale 1
            // result and Results[1] the scale 2 one.
            get { return string.Join(",", m_Fixture.Results); }
        }

        private static string[] Lines(string output)
        {
            // Output is already trimmed and has no carriage returns, so there is no trailing empty
            // entry; an empty output gives a single empty string.
            return output.Split('\n');
        }

        [Fact]
        public void ChartDataFromResults()
        {
            int cid = CreateItem("chart", "Amounts");
            string chart = " --cid=" + cid;

            RunOk("--chart --set --variable-y --var=testpkg_Amount" + chart);
            Assert.Equal("Variable,DisaggregateBy,IncludeDataFor\ntestpkg_Amount,N/A,N/A", RunOk("--chart --list --criteria-y --csv" + chart));
            // Chart listing columns: id, name, the publish and read-only flags (as
            // ChartSetAndDelete shows), then the chart type. A new chart shows No,No,Line.
            Assert.Contains(cid + ",Amounts,No,No,Line", RunOk("--chart --list --charts --csv --pid=" + m_Fixture.ProjectId));

            // One panel; each point is the sum over both strata, for each result, iteration and
            // timestep: (10 + it + ts) + (20 + it + ts), doubled in the second result.
            string file = Path.Combine(m_Fixture.Work, "chart-" + cid + ".csv");
            RunOk("--chart --list --data --sids=" + Sids + " --file=\"" + file + "\"" + chart);
            string[] data = File.ReadAllLines(file);

            Assert.Equal("PanelId,ScenarioId,TransformerId,Iteration,Series,XValue,YValue", data[0]);
            // Header plus 2 results × 2 iterations × 3 timesteps = 13 lines, ordered by result,
            // then iteration, then timestep.
            Assert.Equal(13, data.Length);
            int s1 = m_Fixture.Results[0], s2 = m_Fixture.Results[1];
            // Result 1, iteration 1, timestep 1: (10+1+1) + (20+1+1) = 12 + 22 = 34. XValue is the
            // timestep.
            Assert.Equal("0," + s1 + ",,1,Y,1,34.00", data[1]);
            // data[6] is the last row of the first result, iteration 2 and timestep 3: 15 + 25 =
            // 40.
            Assert.Equal("0," + s1 + ",,2,Y,3,40.00", data[6]);
            // The first row of the second result has scale 2: 2 × 34 = 68.
            Assert.Equal("0," + s2 + ",,1,Y,1,68.00", data[7]);
        }

        [Fact]
        public void ChartCriteriaFiltersAndDisaggregation()
        {
            int cid = CreateItem("chart", "By stratum");
            string chart = " --cid=" + cid;
            string var = " --var=testpkg_Amount --col=StratumId";

            RunOk("--chart --set --variable-y --var=testpkg_Amount" + chart);
            // One line per stratum, id first and name last. The ids come from the library's
            // sequence, so they are read here rather than fixed.
            string[] strata = Lines(RunOk("--chart --list --filter --csv --noheaders" + var + chart));
            Assert.Equal(2, strata.Length);
            string north = strata[0].Split(',')[0], south = strata[1].Split(',')[0];
            Assert.EndsWith(",North", strata[0]);

            // Disaggregating by stratum gives a panel a stratum, and one for blanks.
            RunOk("--chart --set --disagg-y" + var + chart);
            // Criteria columns: variable, the disaggregation column in upper case, and the include
            // filter.
            Assert.Equal("testpkg_Amount,STRATUMID,N/A", RunOk("--chart --list --criteria-y --csv --noheaders" + chart));
            string[] panels = Lines(RunOk("--chart --list --panels --csv --noheaders" + chart));
            Assert.Equal(new[]
            {
                "0,testpkg_Amount,Test Package Amount,North,([STRATUMID]=" + north + "),N/A",
                "1,testpkg_Amount,Test Package Amount,South,([STRATUMID]=" + south + "),N/A",
                "2,testpkg_Amount,Test Package Amount,(Blank),([STRATUMID] IS NULL),N/A",
            }, panels);

            // Without --file the data is printed instead, with the header at data[0].
            string[] data = Lines(RunOk("--chart --list --data --sids=" + m_Fixture.Results[0] + chart));
            // Panel 0 (North), iteration 1, timestep 1: 10 + 1 + 1 = 12.
            Assert.Equal("0," + m_Fixture.Results[0] + ",,1,Y,1,12.00", data[1]);
            // Panel 1 takes data[7] to data[12]; its last row is South, iteration 2, timestep 3:
            // 20 + 2 + 3 = 25.
            Assert.Equal("1," + m_Fixture.Results[0] + ",,2,Y,3,25.00", data[12]);
            // No data for blanks: charted as zero (the chart's PanelNoDataAsZero).
            Assert.Equal("2," + m_Fixture.Results[0] + ",,,Y,1,0.00", data[13]);

            // Including only the south stratum filters the data to it.
            RunOk("--chart --set --include-y --ids=" + south + var + chart);
            // The include shows up both in the criteria and as an IN filter on the only panel
            // left.
            Assert.Equal("testpkg_Amount,STRATUMID,STRATUMID=" + south, RunOk("--chart --list --criteria-y --csv --noheaders" + chart));
            Assert.Equal("0,testpkg_Amount,Test Package Amount,South,([STRATUMID]=" + south + "),([StratumId] IN (" + south + "))",
                RunOk("--chart --list --panels --csv --noheaders" + chart));
            data = Lines(RunOk("--chart --list --data --sids=" + m_Fixture.Results[0] + chart));
            // Header plus South's 2 iterations × 3 timesteps.
            Assert.Equal(7, data.Length);
            Assert.Equal("0," + m_Fixture.Results[0] + ",,2,Y,3,25.00", data[6]);

            // North on the x axis against south: sorted by x.
            RunOk("--chart --set --variable-x --var=testpkg_Amount" + chart);
            RunOk("--chart --set --include-x --ids=" + north + var + chart);
            data = Lines(RunOk("--chart --list --data --sids=" + m_Fixture.Results[0] + chart));
            // X is North's amount and Y is South's: iteration 1, timestep 1 gives X = 12 and Y =
            // 22; data[6] (iteration 2, timestep 3) gives 15 and 25.
            Assert.Equal("0," + m_Fixture.Results[0] + ",,1,Y,12,22.00", data[1]);
            Assert.Equal("0," + m_Fixture.Results[0] + ",,2,Y,15,25.00", data[6]);

            // Clearing brings back one panel.
            RunOk("--chart --clear --criteria-x" + chart);
            RunOk("--chart --clear --include-y --ids=" + south + var + chart);
            RunOk("--chart --clear --disagg-y" + var + chart);
            // Each clear undoes one earlier set: the x criteria, the include and the
            // disaggregation. The y criteria return to N/A and the x criteria print nothing.
            Assert.Equal("testpkg_Amount,N/A,N/A", RunOk("--chart --list --criteria-y --csv --noheaders" + chart));
            Assert.Equal("", RunOk("--chart --list --criteria-x --csv --noheaders" + chart));
        }

        [Fact]
        public void ChartSetAndDelete()
        {
            int cid = CreateItem("chart", "To delete");
            string chart = " --cid=" + cid;

            RunOk("--chart --set --name=Renamed" + chart);
            RunOk("--chart --set --publish=yes" + chart);
            RunOk("--chart --set --readonly=yes" + chart);
            Assert.Contains(cid + ",Renamed,Yes,Yes,Line", RunOk("--chart --list --charts --csv --pid=" + m_Fixture.ProjectId));

            // The delete message ends with the chart's id, and the chart is then gone from the
            // listing.
            Assert.Equal("Chart deleted: " + cid, RunOk("--chart --delete --force" + chart));
            Assert.DoesNotContain(cid + ",Renamed", RunOk("--chart --list --charts --csv --pid=" + m_Fixture.ProjectId));
        }

        [Fact]
        public void MapPanelsExtractBandsThroughGdal()
        {
            int mid = CreateItem("map", "Rasters");
            string map = " --mid=" + mid;

            // Variables row: variable, kind Raster, output sheet testpkg_OutputRaster, file column
            // FileName, then N/A twice.
            Assert.Contains("testpkg_Raster,Raster,testpkg_OutputRaster,FileName,N/A,N/A", RunOk("--map --list --variables --csv --pid=" + m_Fixture.ProjectId));
            RunOk("--map --set --variable --var=testpkg_Raster" + map);
            Assert.Equal("Variable\ntestpkg_Raster", RunOk("--map --list --criteria --csv" + map));

            // The map's three facet rows, arranged anew, go in through the console's import.
            string facets = "Rasters,0,1,1\nRasters,1,0,2\nRasters,2,0,3";
            // The MapId column holds the map's name. The rows go in as written, after a header
            // line.
            File.WriteAllText(Path.Combine(m_Fixture.Work, "facets.csv"), "MapId,Variable,ArrangeIn,Order\n" + facets + "\n");
            string sheet = " --sheet=core_MapFacet --file=facets.csv --pid=" + m_Fixture.ProjectId;
            // Import and export run through the main console with the same --lib. The export
            // writes facets.csv again, and the check strips carriage returns before looking for
            // the three rows.
            RunOk("--import" + sheet, "PelbeRex.Console.exe");
            RunOk("--export --force" + sheet, "PelbeRex.Console.exe");
            Assert.Contains(facets, File.ReadAllText(Path.Combine(m_Fixture.Work, "facets.csv")).Replace("\r", ""));


            // Default: the first iteration and the last timestep (band 2 of the iteration's file),
            // one row a result scenario.
            string[] panels = Lines(RunOk("--map --list --panels --csv --noheaders --sids=" + Sids + map));
            // Two lines, one for each result scenario named in Sids.
            Assert.Equal(2, panels.Length);

            for (int r = 0; r < 2; r++)
            {
                string[] f = panels[r].Split(',');
                // Fields: variable, kind, sheet, scenario id, iteration 1, timestep 2, row index
                // r, "0", status OK and kind Raster; f[10] is the file path.
                Assert.Equal(new[] { "testpkg_Raster", "Raster", "testpkg_OutputRaster", m_Fixture.Results[r].ToString(), "1", "2", r.ToString(), "0", "OK", "Raster" }, f.Take(10));
                // The panel's file holds only band 2 taken from the iteration's two-band file;
                // ReadCell asserts that it has one band.
                Assert.Equal("raster-it1-band2.tif", Path.GetFileName(f[10]));
                // Result r has scale r+1, so iteration 1 has base (r+1)*100+1 and band 2 holds
                // base*10+2: 1012 for r = 0 and 2012 for r = 1.
                Assert.Equal((r + 1) * 1000 + 12, ReadCell(f[10]));
            }

            string[] second = Lines(RunOk("--map --list --panels --csv --noheaders --iter=2 --sids=" + m_Fixture.Results[1] + map));
            // Iteration 2 of the second result: base 2*100+2 = 202, so band 2 holds 2022.
            Assert.Equal(2012 + 10, ReadCell(second[0].Split(',')[10]));

            RunOk("--map --set --name=Renamed" + map);
            RunOk("--map --set --readonly=yes" + map);
            // Map listing: id, name, publish No, read-only Yes.
            Assert.Contains(mid + ",Renamed,No,Yes", RunOk("--map --list --maps --csv --pid=" + m_Fixture.ProjectId));
            RunOk("--map --set --readonly=no" + map);
            RunOk("--map --clear --variable --var=testpkg_Raster" + map);
            // With the variable cleared only the header "Variable" remains.
            Assert.Equal("Variable", RunOk("--map --list --criteria --csv" + map));
            Assert.Equal("Map deleted: " + mid, RunOk("--map --delete --force" + map));
        }

        [Fact]
        public void ImagePanels()
        {
            int iid = CreateItem("image", "Pictures");
            string image = " --iid=" + iid;

            RunOk("--image --set --variable --var=testpkg_Picture" + image);
            // For iteration 2 of the second result the default is the last timestep with an image,
            // timestep 2, so there is one panel.
            string[] panels = Lines(RunOk("--image --list --panels --csv --noheaders --iter=2 --sids=" + m_Fixture.Results[1] + image));
            string[] f = panels.Single().Split(',');
            Assert.Equal("OK", f[8]);
            Assert.Equal("Image", f[9]);
            // f[10] is the stored picture's own path under
            // <library>.data/Scenario-<id>/testpkg_OutputImage, as FillResults wrote it.
            Assert.Equal(Path.Combine(m_Fixture.Library + ".data", "Scenario-" + m_Fixture.Results[1], "testpkg_OutputImage", "picture-it2-ts2.png"), f[10]);

            RunOk("--image --set --publish=yes" + image);
            // Image listing: id, name, publish Yes, read-only No.
            Assert.Contains(iid + ",Pictures,Yes,No", RunOk("--image --list --images --csv --pid=" + m_Fixture.ProjectId));
            RunOk("--image --clear --criteria" + image);
            Assert.Equal("Variable", RunOk("--image --list --criteria --csv" + image));
            Assert.Equal("Image deleted: " + iid, RunOk("--image --delete --force" + image));
        }

        [Fact]
        public void MistakesPrintTheirMessage()
        {
            // Each mistake fails with exactly its message on the error output; the first case is a
            // chart id that does not exist.
            Result r = Run("--chart --list --panels --cid=9999");
            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal("The chart Id is not valid: 9999", r.Error);

            r = Run("--map --create --pid=" + m_Fixture.ProjectId);
            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal("The --name argument is required.", r.Error);

            int cid = CreateItem("chart", "Mistakes");
            // StratumId is testpkg_Amount's filter column; a column it lacks is refused with its
            // name quoted.
            r = Run("--chart --set --disagg-y --var=testpkg_Amount --col=Nope --cid=" + cid);
            Assert.Equal("The chart filter column 'Nope' is not valid for variable 'testpkg_Amount'.", r.Error);

            r = Run("--chart --list --data --sids=9999 --cid=" + cid);
            Assert.Equal("The scenario does not exist: 9999.", r.Error);
        }

        // The value of the top-left cell of a one-band raster, read through GDAL.
        private static int ReadCell(string fileName)
        {
            // Registers the drivers so Open can read the GeoTIFF; calling it again after
            // WriteRaster does no harm to the check.
            Gdal.AllRegister();

            using (Dataset ds = Gdal.Open(fileName, Access.GA_ReadOnly))
            using (Band band = ds.GetRasterBand(1))
            {
                Assert.Equal(1, ds.RasterCount);
                int[] cell = new int[1];
                // Reads a 1 × 1 window at column 0, row 0 into an int buffer. Every cell of a band
                // holds the same value, so this one cell stands for the whole band.
                band.ReadRaster(0, 0, 1, 1, cell, 1, 1, 0, 0);
                return cell[0];
            }
        }
    }

    // A library for the visualization console, made through Core's own API as the console makes
    // one (create, add package, project, scenario, result scenario): the test package installed from
    // a copy of tests/data/testpkg into work/sysdata, two strata, and two result scenarios whose
    // output sheets hold amounts, a two-band GeoTIFF written through GDAL, and a PNG.
    internal static class VizLibrary
    {
        /// <summary>
        /// Decoded from Base64 and written as each picture file's bytes; the tests check only the
        /// pictures' paths.
        /// </summary>
        public const string PngBase64 = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        public static void CreateInDomain()
        {
            // Runs inside the fixture's domain; the "work" and "package" keys are set before
            // DoCallBack.
            AppDomain domain = AppDomain.CurrentDomain;
            int projectId;
            int[] resultIds;

            domain.SetData("library", Create((string)domain.GetData("work"), (string)domain.GetData("package"), out projectId, out resultIds));
            domain.SetData("project", projectId);
            domain.SetData("results", resultIds);
        }

        public static string Create(string work, string packageFolder, out int projectId, out int[] resultIds)
        {
            // This must come before the install, so the package lands in work/sysdata, the folder
            // the console runs point at.
            CoreShared.SetCustomSystemDataLocation(Path.Combine(work, "sysdata"));

            string copy = Path.Combine(work, "testpkg");
            Directory.CreateDirectory(copy);

            foreach (string file in Directory.GetFiles(packageFolder))
            {
                // Overwrite is on, so files already in work/testpkg are replaced.
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
            }

            PelbeRex.Core.PackageManager packageManager = new PelbeRex.Core.PackageManager();
            packageManager.InstallFromFolder(copy, true);

            // The library is work/viz.ssim; its spatial and image files go under viz.ssim.data
            // beside it.
            string fileName = Path.Combine(work, "viz.ssim");
            Session session = new Session();
            Library library = session.CreateLibrary(fileName);
            // The package must already be installed for GetDefaultInstalledPackage to find it.
            library.AddPackage(packageManager.GetDefaultInstalledPackage("testpkg"));

            Project project = library.CreateProject("Definitions", null, null, false);
            library.Projects.Add(project);
            library.SetActiveProject(project);

            // Strata are added to the project's sheet with ids from the library's sequence, then
            // marked changed.
            DataTable strata = project.GetDataSheet("testpkg_Stratum").GetData();
            strata.Rows.Add(NewStratum(strata, library, "North"));
            strata.Rows.Add(NewStratum(strata, library, "South"));
            Changed(project.GetDataSheet("testpkg_Stratum"));

            // The scenario is added to both the library's and the project's lists and saved before
            // any result scenario is made from it.
            Scenario scenario = library.CreateScenario("Base", null, null, project);
            library.Scenarios.Add(scenario);
            project.Scenarios.Add(scenario);
            library.SetSimpleMode(false);
            library.Save();

            projectId = project.Id;
            resultIds = new int[2];

            // Result r gets scale r+1, so Results[1] holds double the amounts of Results[0].
            for (int r = 0; r < 2; r++)
            {
                Scenario result = library.CreateResultScenario(scenario);
                resultIds[r] = result.Id;
                FillResults(result, r + 1, strata);
            }

            // The second save writes the result data. Disposing before returning lets only the
            // path leave the domain.
            library.Save();
            library.Dispose();

            return fileName;
        }

        // Amount = scale * (10 * stratum number + iteration + timestep), for iterations 1-2,
        // timesteps 1-3 and the two strata; one raster and one image a timestep and iteration.
        private static void FillResults(Scenario result, int scale, DataTable strata)
        {
            // Rows: 2 iterations × 3 timesteps × strata count. For example, scale 2, North,
            // iteration 1, timestep 1 gives 2 × (10+1+1) = 24.
            DataTable amounts = result.GetDataSheet("testpkg_OutputAmount").GetData();

            for (int it = 1; it <= 2; it++)
            {
                for (int ts = 1; ts <= 3; ts++)
                {
                    for (int s = 0; s < strata.Rows.Count; s++)
                    {
                        DataRow row = amounts.NewRow();
                        row["Iteration"] = it;
                        row["Timestep"] = ts;
                        row["StratumId"] = strata.Rows[s]["StratumId"];
                        row["Amount"] = scale * (10 * (s + 1) + it + ts);
                        amounts.Rows.Add(row);
                    }
                }
            }

            Changed(result.GetDataSheet("testpkg_OutputAmount"));

            DataSheet rasterSheet = result.GetDataSheet("testpkg_OutputRaster");
            DataTable rasters = rasterSheet.GetData();
            // The rows store only file names, so files are written into these folders, which the
            // image test expects under Scenario-<id>.
            string rasterFolder = Spatial.GetSpatialDataFolderName(rasterSheet, true);
            DataSheet imageSheet = result.GetDataSheet("testpkg_OutputImage");
            DataTable images = imageSheet.GetData();
            string imageFolder = Spatial.GetSpatialDataFolderName(imageSheet, true);

            // One two-band file an iteration: band b holds timestep b.
            for (int it = 1; it <= 2; it++)
            {
                string rasterName = "raster-it" + it + ".tif";
                // One file for each iteration, with base scale*100+it; for example, result 2,
                // iteration 1 gives base 201.
                WriteRaster(Path.Combine(rasterFolder, rasterName), scale * 100 + it);

                // Only timesteps 1 and 2 get raster and image rows, so the map and image defaults
                // take timestep 2, while amounts run to timestep 3.
                for (int ts = 1; ts <= 2; ts++)
                {
                    DataRow row = rasters.NewRow();
                    row["Iteration"] = it;
                    row["Timestep"] = ts;
                    row["FileName"] = rasterName;
                    row["Band"] = ts;
                    rasters.Rows.Add(row);

                    string imageName = "picture-it" + it + "-ts" + ts + ".png";
                    File.WriteAllBytes(Path.Combine(imageFolder, imageName), Convert.FromBase64String(PngBase64));
                    DataRow imageRow = images.NewRow();
                    imageRow["Iteration"] = it;
                    imageRow["Timestep"] = ts;
                    imageRow["FileName"] = imageName;
                    images.Rows.Add(imageRow);
                }
            }

            Changed(rasterSheet);
            Changed(imageSheet);
        }

        // A 3 x 2 GeoTIFF with two bands; cell value = baseValue * 10 + band.
        public static void WriteRaster(string fileName, int baseValue)
        {
            Gdal.AllRegister();

            using (Driver driver = Gdal.GetDriverByName("GTiff"))
            using (Dataset ds = driver.Create(fileName, 3, 2, 2, DataType.GDT_Int32, null))
            {
                // Top-left corner at (0, 2), one-unit pixels, y decreasing downward: the grid
                // covers x 0–3 and y 0–2.
                ds.SetGeoTransform(new double[] { 0, 1, 0, 2, 0, -1 });

                for (int b = 1; b <= 2; b++)
                {
                    int[] cells = new int[6];

                    for (int i = 0; i < cells.Length; i++)
                    {
                        // Every cell of band b is baseValue*10+b: base 101 gives 1011 in band 1
                        // and 1012 in band 2.
                        cells[i] = baseValue * 10 + b;
                    }

                    using (Band band = ds.GetRasterBand(b))
                    {
                        // Writes the whole 3 × 2 band from the buffer, row by row.
                        band.WriteRaster(0, 0, 3, 2, cells, 3, 2, 0, 0);
                    }
                }

                // Flushes the bands to disk before the dataset is disposed.
                ds.FlushCache();
            }
        }

        private static void Changed(DataSheet sheet)
        {
            // Called once for each edited sheet (strata, amounts, rasters, images), after its rows
            // are added.
            sheet.Changes.Add(new ChangeRecord(sheet, "Test data"));
        }

        // A sheet that validates others takes its ids from the library's sequence.
        private static DataRow NewStratum(DataTable table, Library library, string name)
        {
            // The row is returned unattached; the caller adds it. The id comes from the library's
            // sequence, and the amounts rows copy it from the table.
            DataRow row = table.NewRow();
            row["StratumId"] = library.GetNextSequenceId();
            row["Name"] = name;
            return row;
        }
    }
}
