/*
 * Implements the console's command handling: the constructor prints a banner when there are no
 * arguments and otherwise calls RunAction, which passes control to the first top-level switch it
 * finds. The create and delete groups then pick one sub-switch each in the same way. Each command
 * reads its arguments through base-class helpers, opens the library, validates the target
 * scenario, folder, project or datasheet, changes it, and saves the library. The
 * external-reference methods hand the file and datasheet work to CoreShared and ExternalRef.
 * Destructive commands ask for confirmation before they change anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using PelbeRex.Core;
using PelbeRex.Process;
using PelbeRex.Analytics;


namespace PelbeRexConsoleApp
{
	internal partial class ConsoleCommands : PelbeRexConsole
	{
		/// <summary>
		/// Validation runs before anything is written: the scenario must exist and not be a result,
		/// the datasheet must exist, and the reference file must be absent unless Force is set.
		/// Only then is the reference file created. The refpath argument is required for every
		/// reference type, even though the ExtData branch does not use its value.
		/// </summary>
		private void CreateExternalReference()
		{
			int scenarioId = GetDatabaseIdArgument("sid");
			
			string dataSheetName = GetRequiredArgument("sheet");
			string extRefTypeArg = GetRequiredArgument("reftype");
			string extRefPath = GetRequiredArgument("refpath");
			string extRefArg = GetArgument("refarg");
			
			Library library = OpenLibrary();
			Scenario scenario = GetScenario(scenarioId, library);
			// The reference type is parsed after the library and scenario are loaded, so a bad
			// --reftype is reported only once the scenario lookup has succeeded.
			ExternalReferenceType extRefType = ParseReferenceType(extRefTypeArg);

			if (scenario.IsResult == true)
			{
				CoreShared.ThrowArgumentException("The scenario cannot be a result scenario: ", scenarioId);
			}

			DataSheet dataSheet = scenario.GetDataSheet(dataSheetName);

			if (dataSheet == null)
			{
				CoreShared.ThrowArgumentException("The datasheet was not found: {0}", dataSheetName);
			}

			// The true flag is what this method passes when it computes the file name to create;
			// the listing code passes false for the same datasheet.
			string fileName = CoreShared.CreateExternalDataReferenceFileName(dataSheet, true);

			// With --force, the existing reference file is left for ExternalRef.Create to replace,
			// and no delete step runs first.
			if (File.Exists (fileName) == true && (Force == false))
			{
				CoreShared.ThrowArgumentException("An external data reference already exists. Please remove it and try again, or use the --force flag.");
			}

			// A value outside these three cases writes nothing, but ParseReferenceType already
			// throws for any string other than the three names.
			switch (extRefType)
			{
				case ExternalReferenceType.Url:
					ExternalRef.Create(fileName, ExternalReferenceType.Url, extRefPath, null);
					break;

				case ExternalReferenceType.ExtData:
					// ExtData stores the fixed string "ExtData" as its path and ignores --refpath
					// entirely.
					ExternalRef.Create(fileName, ExternalReferenceType.ExtData, "ExtData", null);
					break;

				case ExternalReferenceType.Library:
					// A Library reference is stored as an absolute path, and it is checked against
					// the datasheet with refarg before the file is written, so a failed check
					// leaves no reference file behind.
					string fullPath = ResolveReferenceLibraryPath(extRefPath);
					CoreShared.ValidateExternalReferenceLibrary(dataSheet, fullPath, extRefArg);
					ExternalRef.Create(fileName, ExternalReferenceType.Library, fullPath, extRefArg);
					break;
			}
		}

		/// <summary>
		/// The path comes from the refpath argument, and GetFullPath resolves it against the
		/// process's current directory. For example, mylib.ssim run from /work becomes
		/// /work/mylib.ssim, and that absolute file must already exist or an argument exception is
		/// thrown.
		/// </summary>
		private string ResolveReferenceLibraryPath (string extRefPath)
		{
			string path = GetArgument("refpath");
			path = Path.GetFullPath(path);

			if (File.Exists(path) == false)
			{
				CoreShared.ThrowArgumentException("The external reference library does not exist: {0}", path);
			}

			return path;
		}

		/// <summary>
		/// The scenario, the datasheet and the presence of a reference are all checked before the
		/// prompt, so an invalid request fails without asking. A "no" answer returns quietly and
		/// leaves the reference in place.
		/// </summary>
		private void DeleteExternalReference()
		{
			int scenarioId = GetDatabaseIdArgument("sid");
			string dataSheetName = GetRequiredArgument("sheet");

			Library library = OpenLibrary();
			Scenario scenario = GetScenario(scenarioId, library);

			DataSheet dataSheet = scenario.GetDataSheet(dataSheetName);

			if (dataSheet == null)
			{
				CoreShared.ThrowArgumentException("The datasheet was not found: {0}", dataSheetName);
			}

			if (CoreShared.DataSheetHasExternalDataReference(dataSheet) == false)
			{
				CoreShared.ThrowArgumentException("The datasheet does not have an external data reference.");
			}

			string message = String.Format("Are you sure you want to delete the external data reference for [scenario id: {0}] [{1}]?", scenario.Id, dataSheetName);
			bool response = PromptUserYesNo(message);

			if (response == true)
			{
				CoreShared.ClearExternalDataReference(dataSheet);
			}
		}

		/// <summary>
		/// Builds a table of strings with an optional header row and one row per datasheet that has
		/// an external reference, walking scenario, then data feed, then datasheet. WriteOrPrint
		/// then sends the table to a file or to the console.
		/// </summary>
		private void ListExternalReferences()
		{
			List<string[]> records = new List<string[]>();

			Library library = OpenLibrary();

			// Without --sid every scenario in the library is listed; with it, only that one is.
			List<int> scenarioIds = GetTargetScenarioIds(library);

			if (!IsSwitchArgument("noheaders"))
			{
				records.Add(new string[] { "ScenarioId", "Datasheet", "ReferenceType", "ReferencePath" });
			}

			foreach (int scenarioId in scenarioIds)
			{
				// library.Scenarios is indexed here by the scenario Id collected in
				// GetTargetScenarioIds.
				foreach (DataFeed dataFeed in library.Scenarios[scenarioId].DataFeeds)
				{
					foreach (DataSheet dataSheet in dataFeed.DataSheets)
					{
						if (CoreShared.DataSheetHasExternalDataReference(dataSheet) == true)
						{
							// The reference type is read back from the stored reference file,
							// located with the false flag, and converted to its display string.
							string referenceType = CoreShared.StringFromExtRefType(ExternalRef.Load(CoreShared.CreateExternalDataReferenceFileName(dataSheet, false)).RefType);
							string path = CoreShared.GetExternalDataDisplayPath (dataSheet);
							records.Add(new string[] { scenarioId.ToString(), dataSheet.Name, referenceType, path });
						}
					}
				}
			}

			WriteOrPrint(records);
		}

		/// <summary>
		/// Brings externally referenced data back into the library. Without --sheet, every
		/// datasheet in every data feed that has a reference is localized and the others are
		/// skipped silently. With --sheet, the named sheet must exist and must have a reference, or
		/// an argument exception is thrown.
		/// </summary>
		private void LocalizeDataSheets()
		{
			int scenarioId = GetDatabaseIdArgument("sid");
			string dataSheetName = GetArgument("sheet");

			Library library = OpenLibrary();
			Scenario scenario = GetScenario(scenarioId, library);

			if (dataSheetName == null)
			{
				foreach (DataFeed dataFeed in scenario.DataFeeds)
				{
					foreach (DataSheet dataSheet in dataFeed.DataSheets)
					{
						if (CoreShared.DataSheetHasExternalDataReference(dataSheet))
						{
							CoreShared.LocalizeDataSheet(dataSheet);
						}
					}
				}
			}
			else
			{
				DataSheet dataSheet = scenario.GetDataSheet(dataSheetName);

				if (dataSheet == null)
				{
					CoreShared.ThrowArgumentException("The datasheet was not found: {0}", dataSheetName);
				}

				if (CoreShared.DataSheetHasExternalDataReference(dataSheet) == false)
				{
					CoreShared.ThrowArgumentException("The datasheet cannot be localized because it does not have an external data reference.");
				}
				
				CoreShared.LocalizeDataSheet(dataSheet);
			}
		}

		/// <summary>
		/// Moves datasheet data out to an external reference; it is the counterpart of
		/// LocalizeDataSheets. The bulk path skips sheets that do not qualify, while the
		/// single-sheet path throws for each failed condition instead.
		/// </summary>
		private void ExternalizeDataSheets()
		{
			int scenarioId = GetDatabaseIdArgument("sid");
			string dataSheetName = GetArgument("sheet");

			Library library = OpenLibrary();
			Scenario scenario = GetScenario(scenarioId, library);

			if (dataSheetName == null)
			{
				foreach (DataFeed dataFeed in scenario.DataFeeds)
				{
					foreach (DataSheet dataSheet in dataFeed.DataSheets)
					{
						// The bulk path always leaves the sheet named exactly core_Pipeline in
						// place. The single-sheet path below has no such exclusion.
						bool isPipeline = (dataSheet.Name == "core_Pipeline");

						// Empty sheets and sheets that already have a reference are skipped, so
						// running this twice externalizes nothing new the second time.
						if ((!isPipeline) && (dataSheet.HasData()) && (CoreShared.DataSheetHasExternalDataReference(dataSheet) == false))
						{
							CoreShared.ExternalizeDataSheet(dataSheet);
						}
					}
				}
			}
			else
			{
				DataSheet dataSheet = scenario.GetDataSheet(dataSheetName);

				if (dataSheet == null)
				{
					CoreShared.ThrowArgumentException("The datasheet was not found: {0}", dataSheetName);
				}

				// The two checks run in this order: a sheet that already has a reference is
				// reported as such even when it is also empty.
				if (CoreShared.DataSheetHasExternalDataReference(dataSheet))
				{
					CoreShared.ThrowArgumentException("The datasheet cannot be externalized because it already has an external data reference.");
				}

				if (dataSheet.HasData() == false)
				{
					CoreShared.ThrowArgumentException("Cannot externalize a datasheet with no data.");
				}

				CoreShared.ExternalizeDataSheet(dataSheet);
			}
		}

		/// <summary>
		/// Returns the Ids to report on. It returns one Id when --sid is given, found through
		/// GetScenario, and otherwise the Id of each scenario in the library, in collection order.
		/// </summary>
		private List<int> GetTargetScenarioIds(Library library)
		{
			List<int> scenarioIds = new List<int>();

			int? scenarioId = GetOptionalIntegerArgument("sid");

			if (scenarioId != null)
			{
				Scenario scenario = GetScenario(scenarioId.Value, library);
				scenarioIds.Add(scenario.Id);
			}
			else
			{
				foreach (Scenario scenario in library.Scenarios)
				{
					scenarioIds.Add(scenario.Id);
				}
			}

			return scenarioIds;
		}

		/// <summary>
		/// The match is exact and case-sensitive, so "url" or "library" is rejected with the
		/// argument exception.
		/// </summary>
		private static ExternalReferenceType ParseReferenceType (string refType)
		{
			if (refType == "Url")
			{
				return ExternalReferenceType.Url;
			}
			else if (refType == "ExtData")
			{
				return ExternalReferenceType.ExtData;
			}
			else if (refType == "Library")
			{
				return ExternalReferenceType.Library;
			}
			else
			{
				CoreShared.ThrowArgumentException("The --reftype must be 'Url', 'ExtData', or 'Library'.");
				// ThrowArgumentException is an ordinary method call as far as the compiler knows,
				// so this branch still needs a return value to compile.
				return ExternalReferenceType.Library; // This should never be reached
			}
		}

		/// <summary>
		/// Only prints usage text for the external-reference commands; it changes nothing.
		/// </summary>
		private static void PrintExternalReferenceHelp()
		{
			Console.WriteLine("Creates and external data reference");
			Console.WriteLine("usage: --create --extref [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name       The library file name.");
			Console.WriteLine("  --sid=id         The scenario Id.");
			Console.WriteLine("  --sheet=name     The data sheet name.                       [Optional for --localize and --externalize]");
			Console.WriteLine("  --createref      Creates an external reference.");
			Console.WriteLine("  --deleteref      Deletes an external reference.");
			Console.WriteLine("  --listref        Lists external references.                 [specify --sid to show extrefs for a single scenario]");
			Console.WriteLine("  --localize       Localizes data for a datasheet.");
			Console.WriteLine("  --externalize    Externalizes data for a datasheet.");
			Console.WriteLine("  --reftype=name   The type of external reference to create.  [Must be 'Url', 'ExtData', or 'Library']");
			Console.WriteLine("  --refpath=name   The path for the external reference.       [Required for --reftype 'Url' or 'Library']");
			Console.WriteLine("  --refarg=value   An optional argument for the extref.       [Required as scenario Id for reftype 'Library']");
			Console.WriteLine("  --file=name      The output file name.                      [For use with --show. Optional.]");
			Console.WriteLine("  --noheaders      Omit column headers.                       [For use with --show. Optional.]");
			Console.WriteLine("  --csv            Formats output as CSV.                     [For use with --show. Optional.]");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --createref --lib=test.ssim --sid=123 --sheet=pkg_SheetName --reftype=Url --refpath=https://https:server.com/file.zip");
			Console.WriteLine("  --createref --lib=test.ssim --sid=123 --sheet=pkg_SheetName --reftype=Library --refpath=mylib.ssim --refarg=1");
			Console.WriteLine("  --deleteref --lib=test.ssim --sid=123 --sheet=pkg_SheetName --force");
			Console.WriteLine("  --listref --lib=\"my lib.ssim\" --sid=123 --noheaders");
			Console.WriteLine("  --localize --lib=test.ssim --sid=123 --sheet=pkg_SheetName");
			Console.WriteLine("  --externalize --lib=test.ssim --sid=123 --sheet=pkg_SheetName");
		}

		/// <summary>
		/// Checks sub-switches in a fixed order and runs the first one present, or its help when
		/// help is requested. If none matches, HelpOrAdditionalArg falls back to the general create
		/// help.
		/// </summary>
		private void HandleCreate()
		{
			if (HandleSwitchArgument("library", CreateLibrary, PrintCreateLibraryHelp))
			{
				return;
			}

			if (HandleSwitchArgument("folder", AddFolder, PrintCreateFolderHelp))
			{
				return;
			}

			if (HandleSwitchArgument("project", CreateProject, PrintCreateProjectHelp))
			{
				return;
			}

			if (HandleSwitchArgument("scenario", CreateScenario, PrintCreateScenarioHelp))
			{
				return;
			}

			if (HandleSwitchArgument("result", CreateResultScenario, PrintCreateResultHelp))
			{
				return;
			}

			HelpOrAdditionalArg(PrintCreateHelp);
		}

		/// <summary>
		/// Any existing file with this name is deleted first, passing false for every related-data
		/// flag, so only the library itself is removed. If creation, setup or save throws, the
		/// partly created file is deleted again and the exception is rethrown, so a failed create
		/// leaves no library file behind.
		/// </summary>
		private void CreateLibrary()
		{
			string fileName = GetCreateLibraryName();

			try
			{
				Library.Delete(fileName, false, false, false, false, false, false, false);
				Library library = this.Session.CreateLibrary(fileName);

				// With --initdef, a project named Definitions is created and made active, and a
				// scenario named New Scenario is added to both the library's and the project's
				// scenario collections.
				if (IsSwitchArgument("initdef"))
				{
					Project project = library.CreateProject("Definitions", null, null, false);
					library.Projects.Add(project);
					library.SetActiveProject(project);

					Scenario scenario = library.CreateScenario("New Scenario", null, null, project);
					library.Scenarios.Add(scenario);
					project.Scenarios.Add(scenario);
				}

				library.SetSimpleMode(false);
				library.Save();
			}
			catch (Exception)
			{
				Library.Delete(fileName, false, false, false, false, false, false, false);
				throw;
			}
		}
		
		/// <summary>
		/// The parent is resolved before the folder is created, so a missing parent Id throws
		/// without adding anything. The new folder is added to the library's folder collection and
		/// also to the collection of exactly one parent.
		/// </summary>
		private void AddFolder()
		{
			string folderName = GetRequiredArgument("name");
			Library library = OpenLibrary();

			Folder folder;
			Folder parentFolder = null;
			Project parentProject = null;

			// When both --tfid and --tpid are given, the folder Id wins and --tpid is ignored.
			if (GetArgument("tfid") != null)
			{
				parentFolder = GetFolder(GetDatabaseIdArgument("tfid"), library);
			}
			else if (GetArgument("tpid") != null)
			{
				parentProject = GetProject(GetDatabaseIdArgument("tpid"), library);
			}
			else
			{
				CoreShared.ThrowArgumentException("You must specify a parent project or folder Id.");
			}

			folder = library.CreateFolder(folderName);
			library.Folders.Add(folder);

			if (parentFolder != null)
			{
				parentFolder.Folders.Add(folder);
			}
			else if (parentProject != null)
			{
				parentProject.Folders.Add(folder);
			}

			library.Save();

			// The Id is printed only after Save, so it reflects the saved folder.
			PrintQuiet("Folder Id is: {0}", folder.Id);
		}

		/// <summary>
		/// The project is always added to the library's projects. With --tfid it is also placed in
		/// that folder, unless GetTargetFolder returns null, in which case it stays at library
		/// level only.
		/// </summary>
		private void CreateProject()
		{
			string projectName = GetRequiredArgument("name");
			Library library = OpenLibrary();
			Project project = library.CreateProject(projectName, null, null, false);
			library.Projects.Add(project);
			library.SetSimpleMode(false);

			if (GetArgument("tfid") != null)
			{
				Folder folder = GetTargetFolder(library);

				if (folder != null)
				{
					folder.Projects.Add(project);
				}
			}

			library.Save();

			PrintQuiet("Project Id is: {0}", project.Id);
		}

		/// <summary>
		/// The parent is chosen by precedence: --tfid first, then --tpid, then --pid. A folder
		/// parent also needs a project above it, found through GetParentProjectForFolder, because
		/// the scenario is created with that project as its owner.
		/// </summary>
		private void CreateScenario()
		{
			string scenarioName = GetRequiredArgument("name");
			Library library = OpenLibrary();

			Folder folder = null;
			Project parentProject = null;

			if (GetArgument("tfid") != null)
			{
				folder = GetFolder(GetDatabaseIdArgument("tfid"), library);
				parentProject = CoreShared.GetParentProjectForFolder(folder);

				if (parentProject == null)
				{
					CoreShared.ThrowArgumentException("A scenario must have a parent project.");
				}
			}
			else if (GetArgument("tpid") != null)
			{
				parentProject = GetProject(GetDatabaseIdArgument("tpid"), library);
			}
			else if (GetArgument("pid") != null)
			{
				parentProject = GetProject(GetDatabaseIdArgument("pid"), library);
			}

			// Reached with both values null only when none of the three Id arguments was supplied.
			if (folder == null && parentProject == null)
			{
				CoreShared.ThrowArgumentException("You must specify a parent project or folder.");
			}

			Scenario scenario = library.CreateScenario(scenarioName, null, null, parentProject);
			library.Scenarios.Add(scenario);

			// The scenario joins either the folder's collection or the project's collection, never
			// both; the library collection always receives it.
			if (folder != null)
			{
				folder.Scenarios.Add(scenario);
			}
			else
			{
				parentProject.Scenarios.Add(scenario);
			}

			library.Save();

			PrintQuiet("Scenario Id is: {0}", scenario.Id);
		}

		/// <summary>
		/// The parent must be a non-result scenario. The name is optional, and an empty --name= is
		/// treated the same as leaving it out, so the library's own default name is kept.
		/// </summary>
		private void CreateResultScenario()
		{
			int scenarioId = GetDatabaseIdArgument("sid");
			Library library = OpenLibrary();
			Scenario parentScenario = GetScenario(scenarioId, library);
			string resultScenarioName = GetArgument("name");

			if (parentScenario.IsResult == true)
			{
				CoreShared.ThrowArgumentException("The parent scenario cannot be a result scenario: ", scenarioId);
			}

			Scenario resultScenario = library.CreateResultScenario(parentScenario);

			if (!string.IsNullOrEmpty(resultScenarioName))
			{
				resultScenario.SetName(resultScenarioName);
			}

			library.Save();

			PrintQuiet("Result scenario Id is: {0}", resultScenario.Id);
		}
		
		/// <summary>
		/// This method and the ones that follow only print usage text for the create and delete
		/// commands; they change nothing.
		/// </summary>
		private static void PrintCreateHelp()
		{
			Console.WriteLine("Creates an item");
			Console.WriteLine("usage: --create [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --library   Creates a library.");
			Console.WriteLine("  --folder    Creates a folder.");
			Console.WriteLine("  --project   Creates a project.");
			Console.WriteLine("  --scenario  Creates a scenario.");
			Console.WriteLine("  --result    Creates a result scenario.");
			Console.WriteLine("  --extref    Creates an external data reference.");
			Console.WriteLine("  --help      Prints help for an argument.");
		}

		private static void PrintCreateLibraryHelp()
		{
			Console.WriteLine("Creates a library");
			Console.WriteLine("usage: --create --library [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --name=name  The file name for the library.");
			Console.WriteLine("  --initdef    Creates a default project and scenario.  [Optional]");
			Console.WriteLine("  --force      Overwrites an existing library.");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --create --library --name=test.ssim");
			Console.WriteLine("  --create --library --name=\"my lib.ssim\"");
		}

		private static void PrintCreateFolderHelp ()
		{
			Console.WriteLine("Creates a folder within a project");
			Console.WriteLine("usage: --create --folder [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name   The library file name.");
			Console.WriteLine("  --name=name  The name of the folder.");
			Console.WriteLine("  --tfid=id    The target folder Id.      [Optional]");
			Console.WriteLine("  --tpid=id    The target project Id.     [Optional]");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --create --folder --lib=test.ssim --name=\"sub folder\" --tfid=123");
			Console.WriteLine("  --create --folder --lib=test.ssim --name=\"project folder\" --tpid=456");
		}

		private static void PrintCreateProjectHelp()
		{
			Console.WriteLine("Creates a project");
			Console.WriteLine("usage: --create --project [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name   The library file name.");
			Console.WriteLine("  --name=name  The name for the project.");
			Console.WriteLine("  --tfid=id    The parent folder Id.         [Optional]");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --create --project --lib=test.ssim --name=abc");
			Console.WriteLine("  --create --project --lib=test.ssim --name=\"my project\" --tfid=123");
		}

		private static void PrintCreateScenarioHelp()
		{
			Console.WriteLine("Creates a scenario");
			Console.WriteLine("usage: --create --scenario [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name   The library file name.");
			Console.WriteLine("  --tfid=id    The parent folder Id.          [Required if --tpid not specified]");
			Console.WriteLine("  --tpid=id    The parent project Id.         [Required if --tfid not specified]");
			Console.WriteLine("  --name=name  The name for the scenario.");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --create --scenario --lib=test.ssim --tpid=123 --name=abc");
			Console.WriteLine("  --create --scenario --lib=test.ssim --tfid=345 --name=\"my scenario\"");
		}

		private static void PrintCreateResultHelp()
		{
			Console.WriteLine("Creates a result scenario");
			Console.WriteLine("usage: --create --result [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name   The library file name.");
			Console.WriteLine("  --sid=id     The parent scenario Id.");
			Console.WriteLine("  --name=name  The name for the result scenario.");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --create --result --lib=test.ssim --sid=123 --name=abc");
			Console.WriteLine("  --create --result --lib=test.ssim --sid=123 --name=\"my result\"");
		}

		/// <summary>
		/// Construction does all the work. With no arguments, only the version banner and usage
		/// line are printed and no command runs; otherwise RunAction executes the command before
		/// the constructor returns.
		/// </summary>
		public ConsoleCommands(string[] args) : base(args)
		{
			if (GetArguments().Count() == 0)
			{
				Console.WriteLine(string.Format("PelbeRex System Console Version {0}", VersionUtils.GetAbbreviatedSystemVersionString()));
				Console.WriteLine("Copyright (C) 2007-2026 ObdaRix, Ltd.  All rights reserved.");
				Console.WriteLine();
				Console.WriteLine("usage: PelbeRex.Console.exe [command][argument, argument, ...]");
				return;
			}

			RunAction();
		}

		// The base constructor's parser has already read every argument; this console defines no others.
		public override void ParseDefinitions()
		{
		}

		/// <summary>
		/// The first switch found in this order wins and the rest are not checked, so --list
		/// --create runs only the list command. If no switch matches, the main help is printed
		/// through HelpOrAdditionalArg.
		/// </summary>
		public override void RunAction()
		{
			if (HandleSwitchArgument("list", HandleListCommand)) return;
			if (HandleSwitchArgument("create", HandleCreate)) return;
			if (HandleSwitchArgument("delete", HandleDelete)) return;
			if (HandleSwitchArgument("add", RunAdd)) return;
			if (HandleSwitchArgument("remove", HandlePackageCommand)) return;
			if (HandleSwitchArgument("setprop", ExecuteSetProperty)) return;
			if (HandleSwitchArgument("copy", RunCopy)) return;
			if (HandleSwitchArgument("move", HandleMoveCommand)) return;
			if (HandleSwitchArgument("split", ExecuteSplit)) return;
			if (HandleSwitchArgument("run", ExecuteRun)) return;
			if (HandleSwitchArgument("merge", RunMergeCommand)) return;
			if (HandleSwitchArgument("multiband", HandleMultibandCommand)) return;
			if (HandleSwitchArgument("import", Import)) return;
			if (HandleSwitchArgument("export", Export)) return;
			if (HandleSwitchArgument("publish", ExecutePublish)) return;
			if (HandleSwitchArgument("extref", RunReference)) return;
			if (HandleSwitchArgument("update", ExecuteUpdate)) return;
			if (HandleSwitchArgument("backup", RunBackup)) return;
			if (HandleSwitchArgument("restore", RunRestore)) return;
			if (HandleSwitchArgument("compact", RunCompact)) return;
			if (HandleSwitchArgument("conda", RunConda)) return;
			if (HandleSwitchArgument("signin", SignIn)) return;
			if (HandleSwitchArgument("signout", SignOut)) return;
			if (HandleSwitchArgument("profile", ShowAuthStatus)) return;
			if (HandleSwitchArgument("license", HandleLicenseCommand)) return;
			if (HandleSwitchArgument("version", PrintVersion)) return;

			HelpOrAdditionalArg(PrintMainHelp);
		}

		/// <summary>
		/// Prints the same abbreviated version string that the constructor's banner uses.
		/// </summary>
		private static void PrintVersion()
		{
			Console.WriteLine("Version is: {0}", VersionUtils.GetAbbreviatedSystemVersionString());
		}

		private static void PrintMainHelp()
		{
			Console.WriteLine("PelbeRex System Console");
			Console.WriteLine("usage: PelbeRex.Console.exe [command][argument, argument, ...]");
			Console.WriteLine();
			Console.WriteLine("  --list       Lists items.");
			Console.WriteLine("  --create     Creates a new item.");
			Console.WriteLine("  --delete     Deletes an existing item.");
			Console.WriteLine("  --add        Adds a new item.");
			Console.WriteLine("  --remove     Removes an existing item.");
			Console.WriteLine("  --setprop    Sets an item property.");
			Console.WriteLine("  --copy       Copies an item.");
			Console.WriteLine("  --move       Moves an item.");
			Console.WriteLine();
			Console.WriteLine("  --run        Runs a scenario.");
			Console.WriteLine("  --split      Splits a scenario into multiple jobs.");
			Console.WriteLine("  --merge      Merges multiple jobs into a single scenario.");
			Console.WriteLine("  --multiband  Applies multibanding to a result scenario.");
			Console.WriteLine();
			Console.WriteLine("  --import     Imports data to a datasheet.");
			Console.WriteLine("  --export     Exports data from a datasheet.");
			Console.WriteLine("  --publish    Publishes a library.");
			Console.WriteLine("  --extref     External references.");
			Console.WriteLine();
			Console.WriteLine("  --update     Updates a library.");
			Console.WriteLine("  --backup     Makes a backup of a library.");
			Console.WriteLine("  --restore    Restores a .ssimbak file to a PelbeRex library.");
			Console.WriteLine("  --compact    Compacts a library.");
			Console.WriteLine("  --conda      Configures conda support.");
			Console.WriteLine();
			Console.WriteLine("  --signin     Signs in to PelbeRex using your pelberex.com credentials.");
			Console.WriteLine("  --signout    Signs out of PelbeRex.");
			Console.WriteLine("  --profile    Shows the sign-in profile.");
			Console.WriteLine("  --license    Licenses PelbeRex on this machine. [Legacy]");
			Console.WriteLine();
			Console.WriteLine("  --sysdata    Uses the specified system data location (i.e. local repository, etc.)");
			Console.WriteLine("               Example: --sysdata=\"c:\\PelbeRex\" --list --packages");
			Console.WriteLine();
			Console.WriteLine("  --version    Prints the PelbeRex version.");
			Console.WriteLine("  --quiet      Runs the console in quiet mode.");
			Console.WriteLine("  --help       Prints help for a command.");
		}

		/// <summary>
		/// Works like HandleCreate: the first matching sub-switch runs, or its help when help is
		/// requested, and the delete help is printed otherwise.
		/// </summary>
		private void HandleDelete()
		{
			if (HandleSwitchArgument("library", DeleteLibrary, PrintDeleteLibraryHelp))
			{
				return;
			}

			if (HandleSwitchArgument("folder", DeleteFolder, PrintDeleteFolderHelp))
			{
				return;
			}

			if (HandleSwitchArgument("project", DeleteProject, PrintDeleteProjectHelp))
			{
				return;
			}

			if (HandleSwitchArgument("scenario", DeleteScenario, PrintDeleteScenarioHelp))
			{
				return;
			}

			if (HandleSwitchArgument("data", DeleteData, PrintDeleteDataHelp))
			{
				return;
			}

			HelpOrAdditionalArg(PrintDeleteHelp);
		}

		/// <summary>
		/// The library name is resolved before the prompt, and the switches are read only after a
		/// "yes". Each absent switch passes false, so a bare delete removes just the library.
		/// </summary>
		private void DeleteLibrary()
		{
			string libraryName = GetOpenLibraryName();
			bool proceed = PromptUserYesNo("Are you sure you want to delete the specified library?");

			if (!proceed)
			{
				return;
			}

			bool relatedCustomOutputData = IsSwitchArgument("delcustdata");
			bool relatedCustomExternalData = IsSwitchArgument("delcustextdata");
			bool customTempOutputData = IsSwitchArgument("delcusttemp");
			bool relatedOldBackupFiles = IsSwitchArgument("delrelback");
			bool customBackupFileName = IsSwitchArgument("delcustback");
			bool relatedOldPublishFolders = IsSwitchArgument("delrelpub");
			bool customPublishFolderName = IsSwitchArgument("delcustpub");

			// Library.Delete takes these seven flags by position, so their order here must match
			// its parameter order.
			Library.Delete(libraryName, relatedCustomOutputData, relatedCustomExternalData, customTempOutputData, relatedOldBackupFiles, customBackupFileName, relatedOldPublishFolders, customPublishFolderName);
		}

		/// <summary>
		/// The folder is looked up before the prompt, and the library is saved only after a "yes"
		/// answer. The project and scenario deletes below follow the same pattern.
		/// </summary>
		private void DeleteFolder()
		{
			int folderId = GetDatabaseIdArgument("fid");
			Library library = OpenLibrary();
			Folder folder = GetFolder(folderId, library);

			if (PromptUserYesNo("Are you sure you want to delete the specified folder?"))
			{
				folder.Delete();
				library.Save();
			}
		}
		
		private void DeleteProject()
		{
			Int32 id = GetDatabaseIdArgument("pid");
			Library library = OpenLibrary();
			Project project = GetProject(id, library);

			if (PromptUserYesNo("Are you sure you want to delete the specified project?"))
			{
				project.Delete();
				library.Save();
			}
		}

		/// <summary>
		/// The scenario Id comes from --sid rather than from a dedicated delete argument, the same
		/// as the other scenario commands in this class.
		/// </summary>
		private void DeleteScenario()
		{
			Int32 id = GetDatabaseIdArgument("sid");
			Library library = OpenLibrary();
			Scenario scenario = GetScenario(id, library);

			if (PromptUserYesNo("Are you sure you want to delete the specified scenario?"))
			{
				scenario.Delete();
				library.Save();
			}
		}
	}
}
