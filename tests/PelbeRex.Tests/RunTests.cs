using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using PelbeRex.Core;
using Xunit;
using TaskStatus = PelbeRex.Core.TaskStatus;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

namespace PelbeRex.Tests
{
    // Running scenarios. The library is made as a user makes it, through PelbeRex.Console.exe (the
    // test package installed by PelbeRex.PackageManager.exe, added with --add --package, its sheet
    // filled by --import). --run, --split and --merge are behind the sign-in check, which the
    // sign-in stand-in always refuses: from the command line they end with the refusal, and the
    // runs below begin behind the check, making the Core calls the console makes after it
    // (PipelineRunner -> Pipeline -> PipelineStage -> Transformer). Child consoles of a
    // multiprocessing run are real PelbeRex.Console.exe processes, which skip the check as child
    // processes do.
    [Collection("AuthState")]
    public class RunTests
    {
        // Core reads core.package.xml beside the entry assembly (see MakeConsoleEntryAssembly).
        public RunTests()
        {
            MakeConsoleEntryAssembly();
        }

        // A library with the test package, one project, and one scenario (Id 1) whose Numbers sheet
        // holds the given values and whose pipeline has the package's stage.
        private static string CreateLibrary(string work, params string[] values)
        {
            return CreateLibrary(work, false, values);
        }

        // With conda, the package's transformer names a conda environment file (condaEnv).
        private static string CreateLibrary(string work, bool conda, params string[] values)
        {
            string folder = CopyTestPackage(work, "testpkg");

            if (conda)
            {
                string packageXml = Path.Combine(folder, "package.xml");
                File.WriteAllText(packageXml, File.ReadAllText(packageXml).Replace("programArguments=\"double.py\"", "programArguments=\"double.py\" condaEnv=\"testpkg.yml\" condaEnvVersion=\"1\""));
                File.WriteAllText(Path.Combine(folder, "testpkg.yml"), "name: testpkg\ndependencies:\n  - python=3\n");
            }

            InstallPackage(work, folder, "testpkg.ssimpkg");

            string lib = Path.Combine(work, "test.ssim");
            ConsoleOk(string.Format("--create --library --name=\"{0}\"", lib), work, true);
            ConsoleOk(string.Format("--add --package --lib=\"{0}\" --pkg=testpkg", lib), work, true);
            Assert.Equal("Project Id is: 1", ConsoleOk(string.Format("--create --project --lib=\"{0}\" --name=P", lib), work, true));
            // A new library's maximum is the number of processors less one; the licence's default allows 4.
            Import(work, lib, "core_Multiprocessing", "EnableMultiprocessing,MaximumJobs\nNo,2\n");
            Assert.Equal(1, AddScenario(work, lib, "S", values));

            return lib;
        }

        private static int AddScenario(string work, string lib, string name, params string[] values)
        {
            string id = ConsoleOk(string.Format("--create --scenario --lib=\"{0}\" --tpid=1 --name={1}", lib, name), work, true).Replace("Scenario Id is: ", "");

            Import(work, lib, "testpkg_Numbers", "Value,Doubled\n" + string.Join("", values.Select(v => v + ",\n")), "--sid=" + id);
            Import(work, lib, "core_Pipeline", "StageNameId,RunOrder\nDouble the values,1\n", "--sid=" + id);

            return int.Parse(id);
        }

        private static void Import(string work, string lib, string sheet, string csv, string target = "")
        {
            string file = Path.Combine(work, sheet + ".csv");
            File.WriteAllText(file, csv);
            ConsoleOk(string.Format("--import --lib=\"{0}\" --sheet={1} --file=\"{2}\" {3}", lib, sheet, file, target), work, true);
        }

        // A library opened as the console opens it, with the system data folder its Main sets
        // from PELBEREX_SYSTEM_DATA (which child consoles inherit).
        private static Library OpenLibrary(string work, string lib)
        {
            Environment.SetEnvironmentVariable("PELBEREX_SYSTEM_DATA", Path.Combine(work, "sysdata"));
            CoreShared.SetCustomSystemEnvironment();

            Library library = new Session().OpenLibrary(lib);
            Assert.True(library.Status != LibraryStatus.GeneralFailure, library.StatusMessage);
            return library;
        }

        // What --run does after the sign-in check (RunPipelines, QueueScenarioPipelines): the
        // library opened on a new Session, one pipeline a scenario with a stage a pipeline row.
        private static List<Pipeline> RunBehindSignIn(string work, string lib, params int[] scenarioIds)
        {
            Library library = OpenLibrary(work, lib);

            try
            {
                List<Scenario> scenarios = scenarioIds.Select(id => library.Scenarios[id]).ToList();
                PipelineRunner runner = new PipelineRunner(library, scenarios);
                library.ActiveProject = scenarios.First().Project;

                // The checks made before the pipelines are queued: conda settings, the parallel job
                // limit, and no other model run while the licence allows only one.
                if (library.UseConda())
                {
                    CoreShared.CreateCondaSettings();
                }

                Assert.True(library.GetConfiguredParallelJobs() <= PelbeRex.Process.Auth.AuthState.GetLicenseMaxAuthorizedParallelJobs());
                // The run lock is the machine's: a run of another test process waits here for its end.
                for (int i = 0; i < 240 && !CoreShared.CanDoMultipleModelRuns(); i++)
                {
                    System.Threading.Thread.Sleep(500);
                }

                Assert.True(CoreShared.CanDoMultipleModelRuns(), "Another model run on this machine holds the run lock.");

                using (DataStore store = library.CreateDataStore())
                {
                    foreach (Scenario scenario in scenarios)
                    {
                        Pipeline pipeline = new Pipeline(scenario, store, runner) { IsConsoleProcess = true };

                        foreach (int stageId in CoreShared.GetPipelineStageIds(scenario, store))
                        {
                            PipelineStage stage = new PipelineStage(pipeline);
                            stage.InitFromStage(stageId, store);
                            pipeline.Stages.Add(stage);
                        }

                        runner.Pipelines.Add(pipeline);
                    }
                }

                runner.Run();
                return runner.Pipelines;
            }
            finally
            {
                library.Dispose();
            }
        }

        private static string Export(string work, string lib, int scenarioId)
        {
            string file = Path.Combine(work, "export-" + scenarioId + ".csv");
            ConsoleOk(string.Format("--export --lib=\"{0}\" --sheet=testpkg_Numbers --file=\"{1}\" --sid={2}", lib, file, scenarioId), work, true);
            return File.ReadAllText(file).Replace("\r", "");
        }

        [Fact]
        public void RunFromTheCommandLineIsRefusedBySignIn()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "1");

            Result r = TestPrograms.Console(string.Format("--run --lib=\"{0}\" --sid=1", lib), work);
            Assert.NotEqual(0, r.ExitCode);
            Assert.Equal("You are not signed in.", r.Error);
            Assert.Equal("You are not signed in.", TestPrograms.Console(string.Format("--split --lib=\"{0}\" --sid=1", lib), work).Error);
            File.WriteAllText(Path.Combine(work, "Jobs.xml"), "<Description/>");
            Assert.Equal("You are not signed in.", TestPrograms.Console(string.Format("--merge --cfg=\"{0}\"", Path.Combine(work, "Jobs.xml")), work).Error);
            Assert.DoesNotContain("Yes", ConsoleOk(string.Format("--list --scenarios --lib=\"{0}\" --csv", lib), work, true).Split('\n').Skip(1).Select(l => l.Split(',')[7]));
        }

        [Fact]
        public void RunDoublesTheValuesIntoAResultScenario()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "1", "2.5", "10");

            Pipeline pipeline = RunBehindSignIn(work, lib, 1).Single();
            Assert.True(pipeline.Status == TaskStatus.Success, pipeline.PipelineRunError + "\n" + pipeline.ResultScenario.RunLog);

            int resultId = pipeline.ResultScenario.Id;
            Assert.NotEqual(1, resultId);
            Assert.Equal("Value,Doubled\n1,2\n2.5,5\n10,20\n", Export(work, lib, resultId));
            Assert.Equal("Value,Doubled\n1,\n2.5,\n10,\n", Export(work, lib, 1));

            string[] scenarios = ConsoleOk(string.Format("--list --scenarios --lib=\"{0}\" --csv", lib), work, true).Split('\n');
            Assert.Equal(3, scenarios.Length);
            Assert.StartsWith(resultId + ",1,1,S (", scenarios[2]);
            Assert.Equal("Yes", scenarios[2].Split(',')[7]);
            Assert.Contains("Doubling 3 values", ConsoleOk(string.Format("--list --runlog --lib=\"{0}\" --sid={1}", lib, resultId), work, true));
        }

        [Fact]
        public void MultiprocessingRunsChildConsolesAndMerges()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "1", "2");
            int second = AddScenario(work, lib, "S2", "3", "4", "5");
            Import(work, lib, "core_Multiprocessing", "EnableMultiprocessing,MaximumJobs,EnableMultiScenario\nYes,2,Yes\n");

            List<Pipeline> pipelines = RunBehindSignIn(work, lib, 1, second);

            foreach (Pipeline p in pipelines)
            {
                Assert.True(p.Status == TaskStatus.Success, p.PipelineRunError + "\n" + p.ResultScenario.RunLog);
                Assert.True(p.ForceMultiProcessing);
            }

            Assert.Equal("Value,Doubled\n1,2\n2,4\n", Export(work, lib, pipelines[0].ResultScenario.Id));
            Assert.Equal("Value,Doubled\n3,6\n4,8\n5,10\n", Export(work, lib, pipelines[1].ResultScenario.Id));
        }

        // --split, a run of each job library, then --merge --cfg=Jobs.xml: what the three commands
        // do after the sign-in check (SplitScenario, RunPipelines, MergeJobsIntoScenario).
        [Fact]
        public void SplitRunJobsThenMerge()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "7", "8");
            string jobFolder = Path.Combine(work, "jobs");
            Directory.CreateDirectory(jobFolder);
            int partialId;

            using (Library library = OpenLibrary(work, lib))
            {
                Scenario scenario = library.Scenarios[1];
                Transformer transformer = library.CreateTransformer("testpkg_Double", scenario, scenario);
                transformer.JobFolderName = jobFolder;
                transformer.Split(library.GetMaxParallelJobs());
                partialId = transformer.PartialScenarioId.Value;
            }

            string jobs = Path.Combine(jobFolder, "Jobs.xml");
            ParallelJobConfig config = new ParallelJobConfig();
            config.Load(jobs);
            Assert.Equal(lib, config.SourceLibraryName);
            Assert.Equal(1, config.SourceScenarioId);
            Assert.Equal(new[] { Path.Combine(jobFolder, "Job-1.ssim") }, config.Jobs.Select(j => j.Library));

            foreach (ParallelJob job in config.Jobs)
            {
                Assert.Equal(TaskStatus.Success, RunBehindSignIn(work, job.Library, partialId).Single().Status);
            }

            int resultId;

            using (Library library = OpenLibrary(work, config.SourceLibraryName))
            {
                Scenario result = library.CreateResultScenario(library.Scenarios[config.SourceScenarioId]);
                Transformer transformer = library.CreateTransformer("testpkg_Double", result, result);
                transformer.JobFolderName = jobFolder;
                transformer.MergeRunLogs();
                library.Save();
                transformer.Merge();
                Assert.NotEqual(RunStatus.Failure, result.RunStatus);
                resultId = result.Id;
            }

            Assert.Equal("Value,Doubled\n7,14\n8,16\n", Export(work, lib, resultId));
        }

        // A script that fails (here: the installed script replaced by one that exits with an error)
        // makes a failed run, with the program's error output in the message.
        [Fact]
        public void FailingScriptIsAFailedRun()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "1");
            File.WriteAllText(Path.Combine(work, "sysdata", "Packages", "testpkg", "1.0.0", "double.py"), "import sys\nsys.exit('no doubling today')\n");

            Pipeline pipeline = RunBehindSignIn(work, lib, 1).Single();
            Assert.Equal(TaskStatus.Failure, pipeline.Status);
            Assert.Contains("The external program failed.", pipeline.PipelineRunError);
            Assert.Contains("no doubling today", pipeline.PipelineRunError);
        }

        // The number of jobs is the library's maximum, limited by the licence's (without a licence,
        // its default of 4); 1 while multiprocessing is off.
        [Fact]
        public void JobCountIsLimitedByTheLicenceDefault()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "1");

            using (Library library = OpenLibrary(work, lib))
            {
                Assert.Equal(1, library.GetMaxParallelJobs());
            }

            Import(work, lib, "core_Multiprocessing", "EnableMultiprocessing,MaximumJobs\nYes,3\n");

            using (Library library = OpenLibrary(work, lib))
            {
                Assert.Equal(3, library.GetMaxParallelJobs());
            }

            Import(work, lib, "core_Multiprocessing", "EnableMultiprocessing,MaximumJobs\nYes,10\n");

            using (Library library = OpenLibrary(work, lib))
            {
                Assert.Equal(10, library.GetConfiguredParallelJobs());
                Assert.Equal(4, library.GetMaxParallelJobs());
            }
        }

        // Conda through the stand-in in stubs/conda (a copy of it is the conda folder): the
        // console's conda commands, then a run that uses the package's conda environment.
        [Fact]
        public void CondaCommandsAndARunInTheEnvironment()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, true, "4");
            string conda = Path.Combine(work, "conda");

            foreach (string file in Directory.GetFiles(SourceFolder("stubs", "conda"), "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(conda, file.Substring(SourceFolder("stubs", "conda").Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            // --createenv in the form of the help's example, on the test package.
            string createEnvironment = ConsoleOk("--conda --help", work, true).Split('\n').Select(line => line.Trim())
                .Single(line => line.StartsWith("--conda --createenv")).Replace("helloworldConda", "testpkg");

            Assert.Equal("No conda configuration yet.", ConsoleOk("--conda --config", work, true));
            Assert.Equal("You must install conda manually when running under Mono.", TestPrograms.Console("--conda --install", work).Error);
            Assert.Equal("No conda installation found. Install conda using --install or set the path to your conda installation using --path=name.",
                TestPrograms.Console(createEnvironment, work).Error);

            Assert.Equal("Conda path successfully set.", ConsoleOk(string.Format("--conda --path=\"{0}\"", conda), work, true));
            Assert.Equal("Conda path is currently: " + conda, ConsoleOk("--conda --config", work, true));

            Assert.StartsWith("Creating conda environment.", ConsoleOk(createEnvironment, work, true));
            string environment = Path.Combine(conda, "envs", "testpkg-1", "testpkg");
            Assert.True(File.Exists(Path.Combine(environment, "bin", "python3")));
            Assert.Equal("The conda environment for package 'testpkg' either already exists or this package does not use conda environments.",
                ConsoleOk(createEnvironment, work, true));

            Import(work, lib, "core_Option", "UseConda\nYes\n");
            Pipeline pipeline = RunBehindSignIn(work, lib, 1).Single();
            Assert.True(pipeline.Status == TaskStatus.Success, pipeline.PipelineRunError + "\n" + pipeline.ResultScenario.RunLog);
            Assert.Contains("Conda environment: testpkg.yml-1", pipeline.ResultScenario.RunLog);
            Assert.Equal("Value,Doubled\n4,8\n", Export(work, lib, pipeline.ResultScenario.Id));

            Assert.Equal("Conda path successfully removed.", ConsoleOk("--conda --clear", work, true));
            Assert.StartsWith("Conda path is currently: ", ConsoleOk("--conda --config", work, true));
            Assert.NotEqual("Conda path is currently: " + conda, ConsoleOk("--conda --config", work, true));
        }

        // Stages run in the pipeline's run order, whatever the order of its rows; each stage runs
        // the transformers of its stage values.
        [Fact]
        public void StagesRunInRunOrder()
        {
            string work = TestPaths.NewTempFolder();
            string lib = CreateLibrary(work, "3");

            // A second stage of the project, running the same transformer.
            using (Library library = OpenLibrary(work, lib))
            {
                DataSheet names = library.Projects[1].GetDataSheet("core_StageName");
                DataTable table = names.GetData();
                DataRow row = table.NewRow();
                row["Name"] = "Second";
                row["DisplayName"] = "Second";
                row["TransformerId"] = table.Rows[0]["TransformerId"];
                table.Rows.Add(row);
                names.Changes.Add(new ChangeRecord(library, "Test"));
                library.Save();
            }

            using (Library library = OpenLibrary(work, lib))
            {
                DataTable names = library.Projects[1].GetDataSheet("core_StageName").GetData();
                DataSheet values = library.Projects[1].GetDataSheet("core_StageValue");
                DataTable table = values.GetData();
                DataRow row = table.NewRow();
                row["StageNameId"] = names.Rows[1]["StageNameId"];
                row["TransformerId"] = names.Rows[1]["TransformerId"];
                row["RunOrder"] = 1;
                table.Rows.Add(row);
                values.Changes.Add(new ChangeRecord(library, "Test"));
                library.Save();
            }

            Import(work, lib, "core_Pipeline", "StageNameId,RunOrder\nSecond,2\nDouble the values,1\n", "--sid=1");

            using (Library library = OpenLibrary(work, lib))
            using (DataStore store = library.CreateDataStore())
            {
                DataTable names = library.Projects[1].GetDataSheet("core_StageName").GetData(store);
                Dictionary<int, string> byId = names.Rows.Cast<DataRow>().ToDictionary(r => Convert.ToInt32(r["StageNameId"]), r => (string)r["Name"]);

                Assert.Equal(new[] { "Double the values", "Second" }, CoreShared.GetPipelineStageIds(library.Scenarios[1], store).Select(id => byId[id]));
            }

            Pipeline pipeline = RunBehindSignIn(work, lib, 1).Single();
            Assert.True(pipeline.Status == TaskStatus.Success, pipeline.PipelineRunError + "\n" + pipeline.ResultScenario.RunLog);
            Assert.Equal(2, pipeline.Stages.Count);
            Assert.Equal(2, pipeline.ResultScenario.RunLog.Split(new[] { "START TRANSFORMER: Double the values" }, StringSplitOptions.None).Length - 1);
            Assert.Equal("Value,Doubled\n3,6\n", Export(work, lib, pipeline.ResultScenario.Id));
        }
    }
}
