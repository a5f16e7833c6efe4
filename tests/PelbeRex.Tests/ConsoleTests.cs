/*
 * These tests run PelbeRex.Console.exe as a separate process and judge each job by its exit code,
 * standard output and error text. ConsoleFixture builds and installs the test package once per
 * class into a shared system data folder by starting the package manager. Each test instance gets
 * its own fresh work folder, so every test creates its own libraries there. Small helpers turn
 * console output into values: Ok and Fails check the exit code, Id reads a new item's id, and Csv,
 * Numbers, Rows and Tree shape listings for comparison.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static PelbeRex.Tests.TestPaths;
using static PelbeRex.Tests.TestPrograms;

namespace PelbeRex.Tests
{
    // Once for the class: a system data folder with the test package (tests/data/testpkg) built by
    // the package manager and installed from the file as 1.0.0, plus a 1.1.0 of it for --update.
    public sealed class ConsoleFixture
    {
        /// <summary>
        /// The field initializer runs before the constructor, so the constructor can use the parent
        /// of this folder as its work folder.
        /// </summary>
        public readonly string SysData = Path.Combine(TestPaths.NewTempFolder(), "sysdata");

        public ConsoleFixture()
        {
            string work = Path.GetDirectoryName(SysData);

            foreach (string version in new[] { "1.0.0", "1.1.0" })
            {
                // Each version gets its own copy of the package source in a folder named after the
                // version, so the two builds do not overwrite each other.
                string folder = CopyTestPackage(work, "testpkg-" + version, version);
                string file2 = Path.Combine(work, "testpkg-" + version + ".ssimpkg");

                // Ok here is the static TestPrograms helper for a Result. Passing null for sysData
                // removes the environment variable, so the package manager is steered only by its
                // --create, --sysdata and --finstall switches.
                Ok(ConsoleTests.Start("PelbeRex.PackageManager.exe", string.Format("--create=\"{0}\" --file=\"{1}\"", folder, file2), work, null));
                Ok(ConsoleTests.Start("PelbeRex.PackageManager.exe", string.Format("--sysdata=\"{0}\" --finstall=\"{1}\"", SysData, file2), work, null));
            }
        }
    }

    // The console's jobs (shared/JOBS.md 1-9, 13-15, 17), each run as a user runs it:
    // PelbeRex.Console.exe started from the build folder on libraries that it made itself, with
    // PELBEREX_SYSTEM_DATA pointing at the fixture's system data. Prompts are answered by --force
    // (stdin is not a terminal here).
    public class ConsoleTests : IClassFixture<ConsoleFixture>
    {
        /// <summary>
        /// The trailing space lets the prefix be joined straight onto the rest of an argument
        /// string.
        /// </summary>
        private const string L = "--lib=lib.ssim ";
        private readonly string m_SysData;
        /// <summary>
        /// xUnit builds a new instance for each test, so each test writes into its own empty
        /// folder.
        /// </summary>
        private readonly string m_Work = TestPaths.NewTempFolder();

        public ConsoleTests(ConsoleFixture fixture)
        {
            m_SysData = fixture.SysData;
        }

        // A program of the build folder with PELBEREX_SYSTEM_DATA set to sysData (or taken out),
        // its input closed and three minutes to end.
        internal static Result Start(string exeName, string arguments, string workingFolder, string sysData)
        {
            // The argument true closes input and 180000 ms is the time limit. The trailing pairs
            // set MONO_IOMAP to all and the system data variable to sysData.
            return TestPrograms.Start(exeName, arguments, workingFolder, true, 180000, "MONO_IOMAP", "all", SystemData, sysData);
        }

        private Result Run(string arguments)
        {
            return Start("PelbeRex.Console.exe", arguments, m_Work, m_SysData);
        }

        private string Ok(string arguments)
        {
            Result r = Run(arguments);
            // The error text goes into the failure message, so a failing command shows why it
            // failed.
            Assert.True(r.ExitCode == 0, arguments + " -> " + r.Error);
            return r.Out;
        }

        // A mistake that the code checks prints its message and exits -1 (255 under Mono).
        private void Fails(string arguments, string message)
        {
            Result r = Run(arguments);
            // Masking keeps the low byte: -1 reported as 0xFFFFFFFF on Windows and 255 under Mono
            // both give 255.
            Assert.Equal(255, r.ExitCode & 0xFF);
            Assert.Equal(message, r.Error);
        }

        private static int Id(string output)
        {
            // This takes the text after the last space, so output ending "... 7" gives 7; it
            // throws if the last word is not a number.
            return int.Parse(output.Substring(output.LastIndexOf(' ') + 1));
        }

        private string[] Csv(string arguments)
        {
            // With headers on, index 0 is the header row, which is why some asserts read index 1
            // or 2.
            return Ok(arguments + " --csv").Split('\n');
        }

        private string Numbers(object sid, string lib = "lib.ssim")
        {
            // This builds its own --lib instead of using L, so data can also be read from src.ssim
            // or a restored library.
            return Ok("--export --sheet=testpkg_Numbers --lib=" + lib + " --sid=" + sid);
        }

        private int Rows(object sid)
        {
            // The header line is counted: NewLibrary's two rows give 3, and appending them again
            // gives 5.
            return Numbers(sid).Split('\n').Length;
        }

        // The library tree with the guide lines and indents taken off each line.
        private string Tree(string lib)
        {
            // Stripping depth lets asserts check which lines follow each other, not how deeply
            // they are nested.
            return string.Join("\n", Ok("--list --library --tree --lib=" + lib).Split('\n').Select(l => l.TrimStart(' ', '|')));
        }

        private string P(string name)
        {
            return Path.Combine(m_Work, name);
        }

        // A library with the test package, its numbers in scenario 1 and strata in project 1.
        private void NewLibrary(string name = "lib.ssim")
        {
            // --initdef gives project 1 (Definitions) and scenario 1, which the tests rely on.
            Ok("--create --library --initdef --name=" + name);
            Ok("--add --package --pkg=testpkg --ver=1.0.0 --lib=" + name);
            // The first row leaves Doubled empty, and exports later show it kept as an empty
            // field.
            File.WriteAllText(P("nums.csv"), "Value,Doubled\n1.5,\n2,4\n");
            Ok("--import --lib=" + name + " --sheet=testpkg_Numbers --file=nums.csv --sid=1");
        }

        [Fact]
        public void Job01_BannerHelpVersion()
        {
            // With no arguments the console prints only its banner and exits 0.
            Assert.StartsWith("PelbeRex System Console Version ", Ok(""));
            Assert.Contains("--list       Lists items.", Ok("--help"));
            Assert.Matches(@"^Version is: \d+\.\d+\.\d+$", Ok("--version"));
        }

        [Fact]
        public void Job02_CreateLibrary()
        {
            Ok("--create --library --name=lib.ssim --initdef");
            Assert.True(File.Exists(P("lib.ssim")));
            // Index 1 skips the header; the next call uses --noheaders, so its first row is at
            // index 0.
            Assert.StartsWith("1,Definitions,", Csv(L + "--list --projects")[1]);
            Assert.StartsWith("1,1,,New Scenario,", Csv(L + "--list --scenarios --noheaders")[0]);

            // Recreating an existing library needs --force. Without --initdef the new library has
            // no projects, so the next listing is empty.
            Fails("--create --library --name=lib.ssim", "The Library already exists. Use --force to overwrite.");
            Ok("--create --library --name=lib.ssim --force");
            Assert.Equal("", Ok(L + "--list --projects --csv --noheaders"));

            // A path that only holds the letters of the child process switch starts no child.
            Directory.CreateDirectory(P("ppid"));
            Ok("--create --library --name=ppid/lib.ssim");
        }

        [Fact]
        public void Job03_CreateItems()
        {
            Ok("--create --library --name=lib.ssim --initdef");
            // Id reads each new item's id from the create command's output; --tpid names a parent
            // project and --tfid a parent folder.
            int p = Id(Ok(L + "--create --project --name=P2"));
            int f = Id(Ok(L + "--create --folder --name=F1 --tpid=1"));
            int f2 = Id(Ok(L + "--create --folder --name=F2 --tfid=" + f));
            int s = Id(Ok(L + "--create --scenario --name=S2 --tpid=" + p));
            int s3 = Id(Ok(L + "--create --scenario --name=\"S 3\" --tfid=" + f));
            int r = Id(Ok(L + "--create --result --sid=1 --name=R1"));

            string tree = Tree("lib.ssim");
            // F2 sits inside F1 and is empty, so S 3, the other child of F1, is the line after it
            // once indents are gone.
            Assert.Contains("+- Folder [" + f + "]: F1\n+- Folder [" + f2 + "]: F2\n+- Scenario [" + s3 + "]: S 3", tree);
            // Result scenarios are shown as Result(N) in the tree.
            Assert.Contains("Result(N) [" + r + "]: R1", tree);
            Assert.Contains("+- Project [" + p + "]: P2\n+- Scenario [" + s + "]: S2", tree);
            Fails(L + "--create --folder --name=x", "You must specify a parent project or folder Id.");
        }

        [Fact]
        public void Job04_DeleteItems()
        {
            NewLibrary();
            int f = Id(Ok(L + "--create --folder --name=F --tpid=1"));
            int s = Id(Ok(L + "--create --scenario --name=InF --tfid=" + f));
            int p = Id(Ok(L + "--create --project --name=P"));

            // --includepk puts the primary key first in each row; Skip(1) drops the header, so
            // rows[0]'s first field is a key.
            string[] rows = Csv(L + "--export --sheet=testpkg_Numbers --sid=1 --includepk").Skip(1).ToArray();
            Ok(L + "--delete --data --sheet=testpkg_Numbers --sid=1 --force --ids=" + rows[0].Split(',')[0]);
            // After one row is deleted by key, only the second row is left, compared without its
            // key column.
            Assert.Equal(new[] { "Value,Doubled", rows[1].Substring(rows[1].IndexOf(',') + 1) }, Numbers(1).Split('\n'));
            // Without --ids every row of the scenario's sheet is deleted, leaving only the header.
            Ok(L + "--delete --data --sheet=testpkg_Numbers --sid=1 --force");
            Assert.Equal("Value,Doubled", Numbers(1));

            // Deleting the folder takes its scenario with it, so deleting that scenario afterwards
            // fails.
            Ok(L + "--delete --folder --force --fid=" + f);
            Fails(L + "--delete --scenario --force --sid=" + s, "The scenario does not exist: " + s);
            Ok(L + "--delete --project --force --pid=" + p);
            Ok(L + "--delete --scenario --force --sid=1");
            // Only the id and name columns are compared, since the rest of each row holds values
            // that vary.
            Assert.Equal(new[] { "1,Definitions" }, Csv(L + "--list --projects --noheaders").Select(l => string.Join(",", l.Split(',').Take(2))));

            Ok(L + "--delete --library --force");
            Assert.False(File.Exists(P("lib.ssim")));
        }

        [Fact]
        public void Job05_List()
        {
            NewLibrary();
            // Index 2 is the row after the header and the core package.
            Assert.Equal("testpkg,Doubles the values of one data sheet,1.0.0,1.0000,OK", Csv(L + "--list --packages")[2]);
            Assert.Contains("Scenario,testpkg,testpkg_Numbers,Numbers,No,N/A,N/A", Csv(L + "--list --datasheets"));
            Assert.Contains("Library,core,core_Backup,Backup,Yes,N/A,N/A", Csv(L + "--list --datasheets --includesys --scope=Library"));
            Assert.Equal("Value,Double,No,Yes,Decimal,None,N/A,N/A,No,N/A", Csv(L + "--list --columns --sheet=testpkg_Numbers --noheaders")[2]);
            Assert.Contains("testpkg_Double,Double the values,testpkg,Yes", Csv(L + "--list --transformers --noheaders"));
            Assert.Contains("Yes,testpkg,testpkg_Numbers,Numbers,No,[1] New Scenario", Csv(L + "--list --datasources --sid=1"));
            Assert.Contains("core_json,JSON", Csv(L + "--list --dataproviders"));
            // The update log's first entry is core at version 3.0.0.
            Assert.StartsWith("core,3.0.0,", Csv(L + "--list --updatelog --noheaders")[0]);
            // Empty listings print only the header row, or nothing at all for published sheets.
            Assert.Equal("Id,Name,Priority", Ok(L + "--list --dependencies --sid=1 --csv"));
            Assert.Equal("", Ok(L + "--list --pubsheets --csv"));
            Assert.Equal("Description", Ok(L + "--list --description"));
            int r = Id(Ok(L + "--create --result --sid=1 --name=R"));
            // A run log can only be listed for a result scenario.
            Assert.Equal("RunLog", Ok(L + "--list --runlog --sid=" + r));
            Fails(L + "--list --runlog --sid=1", "The scenario is not a result scenario: 1");

            // With --file the listing goes to the file as space-separated text, and nothing is
            // printed to standard output.
            Assert.Equal("", Ok(L + "--list --folders --file=folders.txt"));
            Assert.Equal("Id  Name  ProjectId  ParentId  Owner  IsReadOnly  LastModified", File.ReadAllText(P("folders.txt")).Trim());
        }

        [Fact]
        public void Job06_LibraryPackages()
        {
            NewLibrary();
            int s2 = Id(Ok(L + "--create --scenario --name=S2 --tpid=1"));
            int s3 = Id(Ok(L + "--create --scenario --name=S3 --tpid=1"));
            // Priorities follow the order of the ids given in --dids.
            Ok(L + "--add --dependency --sid=1 --dids=" + s2 + "," + s3);
            Assert.Equal(new[] { s2 + ",S2,1", s3 + ",S3,2" }, Csv(L + "--list --dependencies --sid=1 --noheaders"));
            Ok(L + "--remove --dependency --sid=1 --force --did=" + s2);
            // After s2 is removed, s3's priority drops from 2 to 1.
            Assert.Equal(s3 + ",S3,1", Ok(L + "--list --dependencies --sid=1 --csv --noheaders"));

            Ok(L + "--add --pubsheet --sheet=testpkg_Numbers --order=1");
            // Only scenario-scoped sheets can be published; Stratum is imported per project with
            // --pid elsewhere, so it is refused.
            Fails(L + "--add --pubsheet --sheet=testpkg_Stratum", "Only scenario scoped datasheets can be published.");
            Assert.Equal("testpkg_Numbers,1", Ok(L + "--list --pubsheets --csv --noheaders"));
            Ok(L + "--remove --pubsheet --sheet=testpkg_Numbers --force");
            Assert.Equal("", Ok(L + "--list --pubsheets --csv --noheaders"));

            Ok(L + "--remove --package --pkg=testpkg --force");
            // Only core is left, and removing core is refused.
            Assert.Equal("core", Ok(L + "--list --packages --csv --noheaders").Split(',')[0]);
            Fails(L + "--remove --package --pkg=core --force", "The core package cannot be removed.");
            Fails(L + "--add --package --pkg=nopkg", "No packages named 'nopkg' are installed.");
        }

        [Fact]
        public void Job07_SetProperties()
        {
            NewLibrary();
            int f = Id(Ok(L + "--create --folder --name=F --tpid=1"));
            // The C# text passes a backslash and an n, which the console stores as a line break,
            // as the description listing shows.
            Ok(L + "--setprop --name=MyLib --owner=me --description=\"line1\\nline2\" --useconda=yes");
            Ok(L + "--setprop --pid=1 --name=Proj --owner=bob");
            Ok(L + "--setprop --sid=1 --name=\"Base case\" --owner=al --readonly=yes --mergedeps=yes --ignoredeps=testpkg_Numbers");
            Ok(L + "--setprop --fid=" + f + " --name=Fold --readonly=yes");

            string library = Ok(L + "--list --library");
            Assert.Contains("Name:             MyLib", library);
            Assert.Contains("Owner:            me", library);
            Assert.Contains("Use Conda:        Yes", library);
            Assert.Equal("Description\nline1\nline2", Ok(L + "--list --description"));
            Assert.StartsWith("1,Proj,bob,", Csv(L + "--list --projects --noheaders")[0]);
            Assert.StartsWith("1,1,,Base case,al,Yes,testpkg_Numbers,No,Yes,", Csv(L + "--list --scenarios --noheaders")[0]);
            Assert.StartsWith(f + ",Fold,1,N/A,N/A,Yes,", Csv(L + "--list --folders --noheaders")[0]);

            // The literal DBNull.Value clears the field, and the listing then shows it empty.
            Ok(L + "--setprop --sid=1 --ignoredeps=DBNull.Value");
            Assert.StartsWith("1,1,,Base case,al,Yes,,", Csv(L + "--list --scenarios --noheaders")[0]);
            Fails(L + "--setprop --sid=1", "At least one property is required.");
            // --active is refused for this scenario with the message the console gives.
            Fails(L + "--setprop --sid=1 --active=yes", "The scenario with ID 1 cannot be published.");
        }

        [Fact]
        public void Job08_CopyAndMove()
        {
            NewLibrary();
            int f = Id(Ok(L + "--create --folder --name=F --tpid=1"));
            // Copy commands name the source with --slib; without --tlib the copy lands in the same
            // library.
            int s = Id(Ok("--copy --scenario --slib=lib.ssim --sid=1 --name=InFolder --tfid=" + f));
            Assert.Contains("+- Folder [" + f + "]: F\n+- Scenario [" + s + "]: InFolder", Tree("lib.ssim"));
            Assert.Equal(Numbers(1), Numbers(s));

            int p = Id(Ok("--copy --project --slib=lib.ssim --pid=1 --name=ProjCopy --copychildren"));
            string tree = Tree("lib.ssim");
            Assert.Contains("+- Project [" + p + "]: ProjCopy", tree);
            // --copychildren copies folder F with its scenario, so InFolder now appears twice.
            Assert.Equal(2, tree.Split('\n').Count(l => l.EndsWith("]: InFolder")));

            int e = Id(Ok(L + "--create --folder --name=E --tpid=1"));
            // --targetroot places the copy at the top of the library, where it can hold a project;
            // a project under folder F is refused.
            int root = Id(Ok("--copy --folder --slib=lib.ssim --fid=" + e + " --name=Root --targetroot"));
            Ok(L + "--move --project --pid=" + p + " --tfid=" + root);
            Assert.Contains("+- Folder [" + root + "]: Root\n+- Project [" + p + "]: ProjCopy", Tree("lib.ssim"));
            Fails(L + "--move --project --pid=1 --tfid=" + f, "A project cannot be a child of another project.");

            int s2 = Id(Ok(L + "--create --scenario --name=Loose --tpid=1"));
            Ok(L + "--move --scenario --sid=" + s2 + " --tfid=" + f);
            // The moved scenario lands inside F after InFolder.
            Assert.Contains("]: InFolder\n+- Scenario [" + s2 + "]: Loose", Tree("lib.ssim"));
            // A scenario cannot move to another project.
            Fails(L + "--move --scenario --sid=1 --tpid=" + p, "A scenario cannot change projects.");

            Ok("--create --library --name=other.ssim");
            Ok("--copy --scenario --slib=lib.ssim --tlib=other.ssim --sid=1 --name=Cross");
            // other.ssim was made without --initdef, so the copied scenario is its first and gets
            // id 1.
            Assert.Contains("+- Scenario [1]: Cross", Tree("other.ssim"));
        }

        [Fact]
        public void Job09_ImportAndExport()
        {
            NewLibrary();
            Ok(L + "--export --sheet=testpkg_Numbers --sid=1 --file=out.csv");
            // Carriage returns are removed so the comparison holds on Windows line endings.
            Assert.Equal("Value,Doubled\n1.5,\n2,4", File.ReadAllText(P("out.csv")).Replace("\r", "").Trim());
            // Export refuses to overwrite an existing file.
            Fails(L + "--export --sheet=testpkg_Numbers --sid=1 --file=out.csv", "The output file exists: " + P("out.csv"));

            Ok(L + "--import --sheet=testpkg_Numbers --file=out.csv --sid=1 --append");
            // Appending the file's two rows to the two already there gives a header plus 4 rows.
            Assert.Equal(5, Rows(1));
            // --queryonly prints the SQL the export would run, filtered to the scenario.
            Assert.Equal("SELECT [testpkg_Numbers].Value AS Value, [testpkg_Numbers].Doubled AS Doubled FROM [testpkg_Numbers] WHERE [testpkg_Numbers].ScenarioId=1",
                Ok(L + "--export --sheet=testpkg_Numbers --sid=1 --queryonly"));

            // A JSON export imported into a new scenario gives the same rows as the source.
            Ok(L + "--export --sheet=testpkg_Numbers --sid=1 --file=n.json");
            int s2 = Id(Ok(L + "--create --scenario --name=S2 --tpid=1"));
            Ok(L + "--import --sheet=testpkg_Numbers --file=n.json --sid=" + s2);
            Assert.Equal(Numbers(1), Numbers(s2));

            Directory.CreateDirectory(P("bulk"));
            // A bulk export writes one CSV per sheet, named after the sheet.
            Ok(L + "--export --bulk --folder=bulk --sid=1");
            Assert.True(File.Exists(Path.Combine(P("bulk"), "testpkg_Numbers.csv")));
            Directory.CreateDirectory(P("in"));
            File.Copy(Path.Combine(P("bulk"), "testpkg_Numbers.csv"), Path.Combine(P("in"), "testpkg_Numbers.csv"));
            int s3 = Id(Ok(L + "--create --scenario --name=S3 --tpid=1"));
            // The bulk import reads the folder's CSV files by sheet name, so s3 gets scenario 1's
            // four rows.
            Ok(L + "--import --bulk --folder=in --sid=" + s3);
            Assert.Equal(5, Rows(s3));

            // --copy-scenario imports into a new scenario named Copied, whose id ends the output.
            // The copy ends with 5 rows and s3 is unchanged.
            string copied = Ok(L + "--import --bulk --folder=in --sid=" + s3 + " --copy-scenario --name=Copied");
            Assert.Equal(5, Rows(Id(copied)));
            Assert.Equal(5, Rows(s3));
        }

        [Fact]
        public void Job13_Publish()
        {
            NewLibrary();
            Ok(L + "--add --pubsheet --sheet=testpkg_Numbers --order=1");
            // Publishing writes library.json, whose LibraryName is the file name without .ssim,
            // and one .ssimbak backup. Publishing again into the same folder is allowed.
            Assert.Equal("Library successfully published to: " + P("pub"), Ok(L + "--publish --folder=pub"));
            string json = File.ReadAllText(Path.Combine(P("pub"), "library.json"));
            Assert.Contains("\"LibraryName\":\"lib\"", json);
            Assert.Single(Directory.GetFiles(P("pub"), "*.ssimbak"));
            Ok(L + "--publish --folder=pub");

            // Without --folder the output goes to a lib folder inside lib.ssim.publish.
            Assert.Equal("Library successfully published to: " + Path.Combine(P("lib.ssim.publish"), "lib"), Ok(L + "--publish"));
            Directory.CreateDirectory(P("mine"));
            File.WriteAllText(Path.Combine(P("mine"), "keep.txt"), "x");
            // A folder holding other files is refused.
            Fails(L + "--publish --folder=mine", "Invalid attempt to overwrite existing non-publish folder: " + P("mine"));
        }

        [Fact]
        public void Job14_ExternalReferences()
        {
            NewLibrary("src.ssim");
            NewLibrary();
            // The local rows are cleared before the reference points at scenario 1 of src.ssim,
            // listed with its full path.
            Ok(L + "--delete --data --sheet=testpkg_Numbers --sid=1 --force");
            Ok(L + "--extref --createref --sid=1 --sheet=testpkg_Numbers --reftype=Library --refpath=src.ssim --refarg=1");
            Assert.Equal("1,testpkg_Numbers,Library," + P("src.ssim") + " (Scenario 1)", Ok(L + "--extref --listref --csv --noheaders"));

            // Localizing copies the referenced data in and drops the reference, so the rows match
            // the source.
            Ok(L + "--extref --localize --sid=1 --sheet=testpkg_Numbers");
            Assert.Equal("", Ok(L + "--extref --listref --sid=1 --csv --noheaders"));
            Assert.Equal(Numbers(1, "src.ssim"), Numbers(1));

            // Externalizing moves the sheet's data into a zip under lib.ssim.extdata; localizing
            // with only --sid brings back the header and two rows.
            Ok(L + "--extref --externalize --sid=1 --sheet=testpkg_Numbers");
            string zip = Path.Combine(P("lib.ssim.extdata"), "Scenario-1", "testpkg_Numbers.zip");
            Assert.Equal("1,testpkg_Numbers,ExtData," + zip, Ok(L + "--extref --listref --csv --noheaders"));
            Assert.True(File.Exists(zip));
            Ok(L + "--extref --localize --sid=1");
            Assert.Equal(3, Rows(1));

            // Creating a URL reference succeeds with an address that serves nothing, and
            // --deleteref removes it again.
            Ok(L + "--extref --createref --sid=1 --sheet=testpkg_Numbers --reftype=Url --refpath=http://127.0.0.1:9/x.zip");
            Ok(L + "--extref --deleteref --sid=1 --sheet=testpkg_Numbers --force");
            Assert.Equal("", Ok(L + "--extref --listref --csv --noheaders"));
            Fails(L + "--extref --createref --sid=1 --sheet=testpkg_Numbers --reftype=Bogus --refpath=x", "The --reftype must be 'Url', 'ExtData', or 'Library'.");
        }

        [Fact]
        public void Job15_Maintenance()
        {
            NewLibrary();
            // The backup goes into lib.ssim.backup; Single also asserts that exactly one backup
            // was made.
            Assert.Equal("Backup complete.", Ok(L + "--backup"));
            string backup = Directory.GetFiles(P("lib.ssim.backup"), "*.ssimbak").Single();
            Assert.Equal("Compacting library...\nLibrary successfully compacted.", Ok(L + "--compact"));

            Directory.CreateDirectory(P("restored"));
            // Restoring from the backup file rebuilds lib.ssim in the target folder with the same
            // data; a second restore there is refused.
            Assert.Equal("Library successfully restored to: " + Path.Combine(P("restored"), "lib.ssim") + ".", Ok("--restore --lib=\"" + backup + "\" --folder=restored"));
            Assert.Equal(Numbers(1), Numbers(1, "restored/lib.ssim"));
            Fails("--restore --lib=\"" + backup + "\" --folder=restored", "The library already exists: " + Path.Combine(P("restored"), "lib.ssim"));

            // Adding testpkg 1.1.0 leaves updates pending, and other commands are blocked until
            // --update runs. With --backup, a backup ending in -PRE-UP is written first.
            Fails(L + "--update", "The library has no unapplied updates.");
            Ok(L + "--add --package --pkg=testpkg --ver=1.1.0");
            Fails(L + "--list --columns --sheet=testpkg_Numbers", "The library has unapplied updates. Use the --update command and then try again.");
            Assert.Equal("Creating backup...\nApplying updates...\nUpdate complete.", Ok(L + "--update --backup"));
            Assert.Single(Directory.GetFiles(P("lib.ssim.backup"), "*-PRE-UP.ssimbak"));
            Assert.Equal("testpkg,Doubles the values of one data sheet,1.1.0,1.1000,OK", Csv(L + "--list --packages --noheaders")[1]);
            // The update keeps the data: header plus two rows.
            Assert.Equal(3, Rows(1));
        }

        [Fact]
        public void Job17_AccountAndLicenceRefused()
        {
            // Sign-in is refused but the console prints the error and still exits 0. The licence
            // command likewise exits 0 while printing its error for a bad file.
            Assert.Matches("^Error: .* may not sign in", Ok("--signin --force"));
            Assert.Equal("You are not signed in.", Ok("--signout"));
            Fails("--profile", "You are not signed in.");
            Assert.NotEqual("", Ok("--license --machine"));
            File.WriteAllText(P("x.license"), "not a licence");
            Assert.Equal("Error applying license.  Please make sure the license file is valid.", Ok("--license --file=x.license"));
        }

        // The parser and the dispatch the jobs rest on: --x=value and bare --x switches, the first
        // matching command wins, --help prints a command's usage, and checked mistakes exit -1.
        [Fact]
        public void ArgumentsAndDispatch()
        {
            // The quoted name keeps its space. --quiet stops create from printing the new id, so
            // output is empty.
            Ok("--create --library --name=\"my lib.ssim\" --initdef --quiet");
            Assert.True(File.Exists(P("my lib.ssim")));
            Assert.Equal("", Ok("--create --project --lib=\"my lib.ssim\" --name=Q --quiet"));

            // The first command switch found, --list, runs, so project zz is never created.
            Assert.StartsWith("Id,Name,Owner", Ok("--list --create --projects --lib=\"my lib.ssim\" --name=zz --csv"));
            Assert.DoesNotContain("zz", Ok("--list --projects --lib=\"my lib.ssim\""));
            Assert.StartsWith("Creates a library\nusage: --create --library [arguments]", Ok("--create --library --help"));

            // Each checked mistake below exits with 255 after the masking and prints its own
            // message; a bare --lib counts as missing.
            Fails("--bogus", "Additional argument required.  Use --help to see available options.");
            Fails("--list --scenarios", "The --lib argument is required.");
            Fails("--list --scenarios --lib", "The --lib argument is required.");
            Fails("--list --scenarios --lib=nope.ssim", "The library does not exist: " + P("nope.ssim"));
            Fails("--delete --scenario --lib=\"my lib.ssim\" --sid=abc --force", "The format for the --sid argument is not correct.");
            Fails("--delete --project --lib=\"my lib.ssim\" --pid=999 --force", "The project does not exist: 999");
        }

        // --sysdata on the command line names the system data folder (the environment's is unset).
        [Fact]
        public void SysdataArgument()
        {
            // Null sysData removes the environment variable, so only --sysdata points the console
            // at the fixture's system data.
            Result r = Start("PelbeRex.Console.exe", "--sysdata=\"" + m_SysData + "\" --list --packages --csv --noheaders", m_Work, null);
            Assert.Equal(0, r.ExitCode);
            // Fields 0 and 2 are name and version; both installed versions of testpkg are listed.
            Assert.Equal(new[] { "testpkg,1.0.0", "testpkg,1.1.0" }, r.Out.Split('\n').Select(l => l.Split(',')[0] + "," + l.Split(',')[2]));
        }

        // A string column's commas, quotes and line-free text survive a CSV import and export.
        [Fact]
        public void CsvRoundTrip()
        {
            NewLibrary();
            // The rows are a field with a comma, a field with doubled quotes, and a plain word,
            // all in CSV quoting.
            File.WriteAllText(P("strata.csv"), "Name\n\"A, B\"\n\"say \"\"hi\"\"\"\nplain\n");
            Ok(L + "--import --sheet=testpkg_Stratum --file=strata.csv --pid=1");
            Ok(L + "--export --sheet=testpkg_Stratum --pid=1 --file=back.csv");
            // The lines are sorted first because export row order is not part of the check.
            Assert.Equal(File.ReadAllLines(P("strata.csv")).OrderBy(l => l), File.ReadAllLines(P("back.csv")).OrderBy(l => l));
        }
    }
}
