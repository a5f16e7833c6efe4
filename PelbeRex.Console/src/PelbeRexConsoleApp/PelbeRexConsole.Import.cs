/*
 * Implements console commands for bulk importing data sheets, showing and changing sign-in and
 * license state, and listing library contents. Bulk import opens the library and loads a project
 * and scenario only when --pid and --sid are given. It can copy the scenario, then runs library-,
 * project- and scenario-level imports over the files in the input folder, and saves once only if
 * the copy or an import changed something. The list command tries each listing switch in a fixed
 * order and runs the first that matches. Most listings build a table of string rows, with a header
 * row that --noheaders removes, and hand it to WriteOrPrint; the tree listing instead writes to
 * the console while recursing through folders, projects and scenarios.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PelbeRex.Core;
using PelbeRex.Core.Properties;
using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRexConsoleApp
{
	internal partial class ConsoleCommands : PelbeRex.Core.PelbeRexConsole
	{
		/// <summary>
		/// The overwrite flag is not read here; it is passed unchanged to every bulk import call
		/// below.
		/// </summary>
		private void ImportBulk(bool overwrite)
		{
			// Retrieve command-line arguments
			//
			string inputDirectory = this.GetInputFolderName();
			Library library = this.OpenLibrary();
			// Directory.GetFiles returns only the folder's top-level files, so subfolders are not
			// searched, and the same file list is offered to each import pass.
			string[] files = Directory.GetFiles(inputDirectory);

			// Both providers are created up front so that each import pass gets a CSV reader and a
			// JSON reader together.
			DataProvider csvDataProvider = library.CreateDataProvider("core_csv");
			DataProvider jsonDataProvider = library.CreateDataProvider("core_json");
			// Overwrite is the default, and only the --append switch changes it to Append.
			DataTransferMethod transferMethod = DataTransferMethod.Overwrite;
			// Project and scenario stay null unless their IDs are given, and each later step that
			// needs one of them is skipped while it is null.
			Project project = null;
			Scenario scenario = null;
			// Set by the scenario copy or by any import pass that reports at least one imported
			// sheet, and it decides whether the library is saved at the end.
			bool hasChanges = false;

			// Scenario copy flags
			//
			bool copyScenario = this.IsSwitchArgument("copy-scenario");

			// Determine the transfer method
			//
			if (this.IsSwitchArgument("append"))
			{
				transferMethod = DataTransferMethod.Append;
			}

            // Load the project if the project ID is available.
            //
			if (this.GetArgument("pid") != null)
			{
				project = PelbeRex.Core.PelbeRexConsole.GetProject(this.GetDatabaseIdArgument("pid"), library);
			}

            // Load the scenario if the scenario ID is available.
            //
			if (this.GetArgument("sid") != null)
			{
				scenario = PelbeRex.Core.PelbeRexConsole.GetScenario(this.GetDatabaseIdArgument("sid"), library);
			}

			// Validation checks
			//
			if (copyScenario && scenario == null)
			{
				// Copying needs a source scenario, so --copy-scenario without --sid stops here,
				// before anything is copied or imported.
				CoreShared.ThrowArgumentException("The --copy-scenario flag requires a --sid argument.");
			}

			// When both IDs are given they must agree, compared by reference to the loaded Project
			// object; for example --pid=1 with a scenario from project 2 is rejected before any
			// copy or import.
			if (project != null && scenario != null && scenario.Project != project)
			{
				CoreShared.ThrowInvalidOperationException("The Scenario ({0}) does not belong to the Project ({1}).", scenario.Id, project.Id);
			}

			// Handle scenario copy if requested
			//
			if (copyScenario)
			{
				Scenario sourceScenario = scenario;
				// The copy is placed in the source scenario's own project, which after the check
				// above is the --pid project whenever that argument is given.
				Project sourceProject = sourceScenario.Project;
				string copyName = this.GetArgument("name");
				bool flatten = this.IsSwitchArgument("flatten");

				if (copyName == null)
				{
					// Default name example: a source scenario named "Base" produces a copy named
					// "Base - Copy".
					copyName = sourceScenario.Name + " - Copy";
				}

				// The --flatten switch is forwarded to the copy and is false unless present on the
				// command line.
				Scenario copiedScenario = library.CopyScenario(sourceScenario, copyName, sourceProject, flatten);
				
				// Add to library and project collections
				//
				library.Scenarios.Add(copiedScenario);
				// The copy is always added to the library's scenario list, but to the project's
				// list only when it is not already there, so the project never holds it twice.
				if (!sourceProject.Scenarios.Contains(copiedScenario))
				{
					sourceProject.Scenarios.Add(copiedScenario);
				}

				// Update scenario reference for subsequent imports
				//
				scenario = copiedScenario;
				// From here on scenario refers to the copy, so the scenario-scoped import below
				// writes into the copy and leaves the source scenario's data as it was. The copy
				// alone counts as a change and forces a save even if no file imports.
				hasChanges = true;

				// The new ID is printed so that later commands can target the copy with --sid.
				System.Console.WriteLine("Copied scenario {0} to new scenario with ID: {1}", sourceScenario.Id, copiedScenario.Id);
			}

            // Load and import all non-project-scoped data sheets.
            //
			if (CoreShared.BulkImportNonProjectScopedSheets(library.DataFeeds, files, csvDataProvider, jsonDataProvider, transferMethod, overwrite).Count > 0)
			{
				// Library-level pass, matched against the library's own data feeds; this pass runs
				// whether or not --pid or --sid is given.
				hasChanges = true;
			}

            // Load and import all project-scoped data sheets
            // if the user passes in a --pid parameter.
            //
			if (project != null && CoreShared.BulkImportProjectScopedSheets(project, files, csvDataProvider, jsonDataProvider, transferMethod, overwrite).Count > 0)
			{
				// Project pass, run only with --pid; the && short-circuits so no import is
				// attempted while project is null.
				hasChanges = true;
			}

            // Load and import all scenario-scoped datasheets if the user
            // passes in a --sid parameter.
            //
			if (scenario != null && CoreShared.BulkImportNonProjectScopedSheets(scenario.DataFeeds, files, csvDataProvider, jsonDataProvider, transferMethod, overwrite).Count > 0)
			{
				// Scenario pass, which reuses the non-project-scoped routine with the scenario's
				// data feeds, so with both IDs one folder fills library, project and scenario
				// sheets in that order.
				hasChanges = true;
			}

			if (hasChanges)
			{
				// One save after all passes, so when nothing was copied or imported the library is
				// not written.
				library.Save();
			}
		}

		/// <summary>
		/// Prints help text only; changing these lines does not change which arguments the import
		/// code reads.
		/// </summary>
		private static void PrintImportUsage()
		{
			System.Console.WriteLine("Imports data to a data sheet");
			System.Console.WriteLine("usage: --import [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --lib=name       The library file name.");
			System.Console.WriteLine("  --sheet=name     The data sheet name.");
			System.Console.WriteLine("  --file=name      The import file name.");
			System.Console.WriteLine("  --pid/sid=id     The project or scenario Id.                [Required if not library sheet]");
			System.Console.WriteLine("  --provider=name  The data provider name.                    [Optional if extension recognized]");
			System.Console.WriteLine("  --append         Appends the data.                          [Ignored for single-row or project scoped data sheets]");
			System.Console.WriteLine("  --bulk           Performs a bulk import.                    [pid/sid can both be specified. CSV or JSON files only.]");
			System.Console.WriteLine("  --bulkforce      Bulk import ignoring errors.               [pid/sid can both be specified. CSV or JSON files only.]");
			System.Console.WriteLine("  --folder=name    The input folder name.                     [Required with the --bulk option]");
			System.Console.WriteLine("  --copy-scenario  Imports to a copy of the target scenario.  [Requires --sid]");
			System.Console.WriteLine("  --name=text      The name of the copied scenario.           [Optional with --copy-scenario]");
			System.Console.WriteLine("  --flatten        Flattens scenario dependencies.            [Optional with --copy-scenario]");
			System.Console.WriteLine();
			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --import --lib=test.ssim --sheet=name --file=data.csv --sid=123");
			System.Console.WriteLine("  --import --lib=test.ssim --bulk --folder=c:\\data --pid=123 --sid=456 --append");
			System.Console.WriteLine("  --import --lib=test.ssim --sheet=name --file=data.csv --sid=123 --provider=csv");
			System.Console.WriteLine("  --import --lib=test.ssim --bulk --folder=c:\\data --sid=123 --copy-scenario --name=\"Modified Scenario\"");
		}

		/// <summary>
		/// Displays the user's authentication and license status.
		/// </summary>
		private void ShowAuthStatus()
		{
			// Delegates entirely to PrintAuthState, which authenticates the session before reading
			// any values.
			PrintAuthState();
		}

		/// <summary>
		/// Displays the user's email and username, the user's license edition type,
		/// and license expiry or renewal information (if any) to the console.
		/// </summary>
		private void PrintAuthState()
		{
			// Ensure the user is signed in.
			//
			this.AuthenticateSession();

			// Any of these values may be null, and a null value omits its line rather than
			// printing an empty field.
			string username = AuthState.GetUsername();
			string email = AuthState.GetEmail();
			string edition = AuthState.GetLicenseEdition();

			if (username != null)
			{
				System.Console.WriteLine("Username   : {0}", username);
			}

			if (email != null)
			{
				System.Console.WriteLine("Email      : {0}", email);
			}

			if (edition != null)
			{
				System.Console.WriteLine("Edition    : {0}", edition);
			}

			// Expiry data takes precedence: renewal data is shown only when there is no expiry
			// data, and the fallback message only when neither is present.
			if (AuthState.HasExpiryData())
			{
				string expireDate = AuthState.GetLicenseExpiresOn();

				// The one-letter suffix picks the wording: an expired license prints "Expired on
				// :" and an active one prints "Expires on :".
				System.Console.WriteLine("Expire{0} on : {1}",
					AuthState.LicenseIsExpired() ? "d" : "s", expireDate);
			}
			else if (AuthState.LicenseHasRenewalData())
			{
				string renewDate = AuthState.GetLicenseRenewsOn();
				System.Console.WriteLine("Renews on  : {0}", renewDate);
			}
			else
			{
				System.Console.WriteLine("Expiry data not available.");
			}
		}

		/// <summary>
		/// Sign out the user by revoking their refresh token.
		/// </summary>
		private void SignOut()
		{
			// Refused in a child process before any sign-out work starts.
			if (this.Session.IsChildProcess)
			{
				CoreShared.ThrowArgumentException("Cannot sign out from a child process.");
			}

			// Task.Run moves the async call to a thread-pool thread and Wait blocks until it
			// finishes; an exception from SignOutAsync surfaces here wrapped in an
			// AggregateException.
			Task.Run(() => this.SignOutAsync()).Wait();
		}

		/// <summary>
		/// Signs in a user, using their redeemed license.
		/// </summary>
		private void SignIn()
		{
			if (this.Session.IsChildProcess)
			{
				CoreShared.ThrowArgumentException("Cannot sign in from a child process.");
			}

			// Same blocking pattern as SignOut: the command does not return until SignInAsync has
			// completed.
			Task.Run(() => this.SignInAsync()).Wait();
		}

		/// <summary>
		/// Displays the machine code or installs a license file, depending on the argument supplied.
		/// </summary>
		private void HandleLicenseCommand()
		{
			// Checked in order, --machine before --file, and the first switch handled ends the
			// command; with neither, control falls to HelpOrAdditionalArg with the license usage
			// text.
			if (this.HandleSwitchArgument("machine",
				() => PrintMachineCode(), () => PrintLicenseUsage()))
			{
				return;
			}

			if (this.HandleArgument("file",
				() => this.ApplyLicenseFile(), () => PrintLicenseUsage()))
			{
				return;
			}

			this.HelpOrAdditionalArg(() => PrintLicenseUsage());
		}

		/// <summary>
		/// Writes the machine code to the console.
		/// </summary>
		private static void PrintMachineCode()
		{
			// The machine code is encrypted before it is printed, and an exception from either
			// call is caught and replaced by a fixed message, so this command does not end with an
			// error.
			try
			{
				// Write the machine code to the console.
				//
				System.Console.WriteLine(Licensing.EncryptMachineCode(Licensing.GetMachineCode()));
			}
			catch (Exception)
			{
				// Something went wrong getting the machine code.
				//
				System.Console.WriteLine("Unable to retrieve the machine code.");
			}
		}

		/// <summary>
		/// Installs the license file at the specified path.
		/// </summary>
		private void ApplyLicenseFile()
		{
			// Check if the user is already signed in.
			//
			if (AuthState.AttemptSignInViaPersistedAuthStateAndRefreshToken().Result)
			{
				// Reached only when a persisted sign-in is restored, with .Result blocking until
				// that check finishes; declining the prompt ends the command before any license
				// file is touched.
				if (!this.PromptUserYesNo("You are already signed in to PelbeRex with portal.example credentials. Would you like to sign out and continue applying a license file?"))
				{
					return;
				}

				// The sign-out result is also read synchronously through .Result, and when it is
				// false the command prints the resource message and stops without installing
				// anything.
				bool isSignedOut =
					AuthState.AttemptSignOutViaRefreshTokenRevocation(true).Result;

				if (!isSignedOut)
				{
					System.Console.WriteLine(Resources.CORE_AUTH_CANNOT_SIGNOUT);
					return;
				}
			}

			// Child processes may not install a license, and this check throws instead of printing
			// a message.
			if (this.Session.IsChildProcess)
			{
				CoreShared.ThrowArgumentException("Cannot apply license from a child process.");
			}

			// Get the license file name.
			//
			string licenseFileName = this.GetInputFileName();

			// Any failure during installation is caught and reported as a generic message, so the
			// exception detail is not shown and the command returns normally.
			try
			{
				// Install the license file.
				//
				Licensing.InstallLicenseFile(licenseFileName);

				System.Console.WriteLine("License file applied successfully.");
			}
			catch (Exception)
			{
				// Something went wrong installing the license file.
				//
				System.Console.WriteLine("Error applying license.  Please make sure the license file is valid.");
			}
		}

		/// <summary>
		/// Displays license help.
		/// </summary>
		private static void PrintLicenseUsage()
		{
			System.Console.WriteLine("PelbeRex licensing");
			System.Console.WriteLine("usage: --license [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --file=name  Applies the specified license.");
			System.Console.WriteLine("  --machine    Retrieves the machine code for this computer.");
			System.Console.WriteLine();
			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --license --file=pelberex.license");
			System.Console.WriteLine("  --license --machine");
		}

		/// <summary>
		/// Processes the list command
		/// </summary>
		private void HandleListCommand()
		{
			// List packages
			//
			if (this.HandleSwitchArgument("packages",
				() => this.ListPackages(), () => PrintPackagesHelp()))
			{
				// The switches are tried in this fixed order and the first one handled returns, so
				// a command line that names two listing switches runs only the earlier one.
				return;
			}

			// List transformers
			//
			if (this.HandleSwitchArgument("transformers",
				() => this.ListTransformers(), () => PrintTransformersHelp()))
			{
				return;
			}

			// List library
			//
			if (this.HandleSwitchArgument("library",
				() => this.ListLibrary(), () => PrintLibraryHelp()))
			{
				return;
			}

			// List folders
			//
			if (this.HandleSwitchArgument("folders",
				() => this.ListFolders(), () => PrintListFoldersHelp()))
			{
				return;
			}

			// List projects
			//
			if (this.HandleSwitchArgument("projects",
				() => this.ListProjects(), () => PrintListProjectsHelp()))
			{
				return;
			}

			// List scenarios
			//
			if (this.HandleSwitchArgument("scenarios",
				() => this.ListScenarios(), () => PrintListScenariosHelp()))
			{
				return;
			}

			// List datasheets
			//
			if (this.HandleSwitchArgument("datasheets",
				() => this.ListDataSheets(), () => PrintListDataSheetsHelp()))
			{
				return;
			}

			// List columns
			//
			if (this.HandleSwitchArgument("columns",
				() => this.ListColumns(), () => PrintListColumnsHelp()))
			{
				return;
			}

			// List dependencies
			//
			if (this.HandleSwitchArgument("dependencies",
				() => this.ListDependencies(), () => PrintListDependenciesHelp()))
			{
				return;
			}

			// List datasources
			//
			if (this.HandleSwitchArgument("datasources",
				() => this.ListDataSources(), () => PrintListDataSourcesHelp()))
			{
				return;
			}

			// List publication sheets
			//
			if (this.HandleSwitchArgument("pubsheets",
				() => this.ListPublishDatasheets(), () => PrintListPublishSheetsHelp()))
			{
				return;
			}

			// List Run Log Entries
			//
			if (this.HandleSwitchArgument("runlog",
				() => this.ListRunLog(), () => PrintListRunLogHelp()))
			{
				return;
			}

			// List description
			//
			if (this.HandleSwitchArgument("description",
				() => this.ListDescription(), () => PrintListDescriptionHelp()))
			{
				return;
			}

			// List data providers
			//
			if (this.HandleSwitchArgument("dataproviders",
				() => this.ListDataProviders(), () => PrintListDataProvidersHelp()))
			{
				return;
			}
			// Last listing switch; when none of them matched, execution falls through to the
			// general list help below.
			if (this.HandleSwitchArgument("updatelog",
				() => this.ListUpdateLog(), () => PrintListUpdateLogHelp()))
			{
				return;
			}

			// Show help
			//
			this.HelpOrAdditionalArg(() => PrintListHelp());
		}

		/// <summary>
		/// Show packages
		/// </summary>
		private void ListPackages()
		{
			// Each row is a string array of column values, and the first row is the header unless
			// --noheaders is given.
			List<string[]> dataArray = new List<string[]>();
			string libraryFileName = this.GetArgument("lib");

			PackageManager pm = new PackageManager();

			if (!this.IsSwitchArgument("noheaders"))
			{
				dataArray.Add(new string[] { "Name", "Description",
					"Version", "Schema", "Status"
				});
			}

			// With --lib, packages come from that library's store and the Schema column is
			// computed from the store; without it, installed package types are listed and Schema
			// is built from version numbers.
			if (libraryFileName != null)
			{
				string fileName = this.GetOpenLibraryName();

				DataStore dataStore = this.OpenLibraryStore(fileName, false);

				foreach (Package package in dataStore.Library.Packages)
				{
					dataArray.Add(new string[] { ValueOrNotAvailable(package.Name),
						ValueOrNotAvailable(package.Description), ValueOrNotAvailable(package.Version),
						GetPackageSchemaVersionText(package, dataStore), GetPackageStatusText(package)
					});
				}
			}
			else
			{
				// Package types are copied into a list so they can be sorted by name before their
				// packages are added as rows.
				List<PackageType> packageTypes = new List<PackageType>();

				// Get the package types.
				//
				foreach (PackageType packageType in pm.GetInstalledPackageTypes())
				{
					packageTypes.Add(packageType);
				}

				// Alphabetize the package types
				//
				packageTypes.Sort((PackageType r1, PackageType r2) => r1.Name.CompareTo(r2.Name));

				// Process the package types
				//
				foreach (PackageType packageType in packageTypes)
				{
					foreach (Package package in packageType.Packages)
					{
						// Schema column example: VersionMajor 2 and VersionMinor 5 give "2.5".
						dataArray.Add(new string[] { ValueOrNotAvailable(package.Name), ValueOrNotAvailable(package.Description),
							ValueOrNotAvailable(package.Version), string.Format("{0}.{1}", package.VersionMajor,
							package.VersionMinor), GetPackageStatusText(package)
						});
					}
				}
			}

			// WriteOrPrint receives the finished table, including the header row when one was
			// added.
			this.WriteOrPrint(dataArray);
		}

		/// <summary>
		/// Show transformer info
		/// </summary>
		private void ListTransformers()
		{
			List<string[]> dataArray = new List<string[]>();
			Library library = this.OpenLibrary();
			// Packages are copied into a list so they can be sorted, and transformers are then
			// sorted within each package, so rows are ordered by package name and then by
			// transformer name.
			List<Package> packages = new List<Package>();

			if (!this.IsSwitchArgument("noheaders"))
			{
				dataArray.Add(new string[] { "Name", "DisplayName",
					"Package", "IsPipeline"});
			}

			foreach (Package package in library.Packages)
			{
				packages.Add(package);
			}

			// Alphabetize the packages
			//
			packages.Sort((Package p1, Package p2) => p1.Name.CompareTo(p2.Name));

			// Process the packages
			//
			foreach (Package package in packages)
			{
				List<TransformerMetaData> transformers = new List<TransformerMetaData>();

				// Get the transformers.
				//
				foreach (TransformerMetaData transformer in package.TransformerMetaData)
				{
					transformers.Add(transformer);
				}

				// Alphabetize the transformers.
				//
				transformers.Sort((TransformerMetaData tm1, TransformerMetaData tm2)
					=> tm1.Name.CompareTo(tm2.Name));

				// Process the transformers.
				//
				foreach (TransformerMetaData transformer in transformers)
				{
					// IsPipeline is shown as Yes or No rather than True or False.
					string pipeline = transformer.IsPipeline ? "Yes" : "No";

					dataArray.Add(new string[] { transformer.Name,
						transformer.DisplayName, transformer.Package.Name,
						pipeline});
				}
			}

			this.WriteOrPrint(dataArray);
		}

		/// <summary>
		/// Show library info.
		/// </summary>
		private void ListLibrary()
		{
			// The --tree switch selects the indented tree view and returns early; otherwise the
			// property table is shown.
			if (this.IsSwitchArgument("tree"))
			{
				this.ListLibraryTree();

				return;
			}

			this.ListLibraryProperties();
		}

		/// <summary>
		/// Show the library properties.
		/// </summary>
		private void ListLibraryProperties()
		{
			List<string[]> dataArray = new List<string[]>();

			Library library = this.OpenLibrary();
			// The connection string is used as a file path here, and only to read the library
			// file's size.
			System.IO.FileInfo info = new System.IO.FileInfo(
				library.Connection.ConnectionString);

			if (!this.IsSwitchArgument("noheaders"))
			{
				dataArray.Add(new string[] { "Property", "Value" });
			}

			dataArray.Add(new string[] { "Name:", library.Name });
			dataArray.Add(new string[] { "Owner:", GetLibraryOwnerText(library) });
			dataArray.Add(new string[] { "Read Only:", GetLibraryReadOnlyText(library) });
			dataArray.Add(new string[] { "Last Modified:", GetLibraryLastModifiedText(library) });
			// Size example: a 2,048,000-byte file gives "2,000 KB  (2,048,000 B)"; invariant
			// culture keeps the comma group separator whatever the machine's locale.
			dataArray.Add(new string[] { "Size:", string.Format(CultureInfo.InvariantCulture,
				"{0:N0} KB  ({1:N0} B)", info.Length / 1024.0, info.Length) });
			dataArray.Add(new string[] { "Data files:", library.GetFolderName(
				LibraryFolderType.Data) });
			dataArray.Add(new string[] { "External files:", library.GetFolderName(
				LibraryFolderType.ExtData) });
			dataArray.Add(new string[] { "Publish files:", library.GetFolderName(
				LibraryFolderType.Publish) });
			dataArray.Add(new string[] { "Temporary files:", library.GetFolderName(
				LibraryFolderType.Temporary) });
			dataArray.Add(new string[] { "Backup files:", library.GetFolderName(
				LibraryFolderType.Backup) });
			dataArray.Add(new string[] { "Use Conda:",
				GetUseCondaText(library) });
			dataArray.Add(new string[] { "Guid:", library.Guid });

			this.WriteOrPrint(dataArray);
		}

		/// <summary>
		/// Display the library in a tree format.
		/// </summary>
		private void ListLibraryTree()
		{
			// Get the library
			//
			Library library = this.OpenLibrary();

			// Print the root
			//
			System.Console.WriteLine("+- " + library.Name);

			// Top-level nodes start three spaces in, below the root line printed above.
			string indent = "   ";

			// Populate the collection
			//
			List<LibraryObject> list = new List<LibraryObject>();

			foreach (Folder folder in library.Folders)
			{
				// Only folders and projects with IsChild false start the tree; nested items are
				// printed by PrintTreeNode as it walks their containers.
				if (!folder.IsChild)
				{
					list.Add(folder);
				}
			}

			foreach (Project project in library.Projects)
			{
				if (!project.IsChild)
				{
					list.Add(project);
				}
			}

			if (list.Count == 0)
			{
				System.Console.WriteLine("    (No folders or projects found.)");

				return;
			}

			// The last-item flag tells PrintTreeNode whether its children's indent continues with
			// a vertical bar or with spaces.
			for (int i = 0; i < list.Count; i++)
			{
				PrintTreeNode(list[i], indent, i == (list.Count - 1));
			}
		}

		/// <summary>
		/// Show the library item
		/// </summary>
		private static void PrintTreeNode(LibraryObject child, string indent, bool isLast)
		{
			// Folders and projects recurse into their contents, and any other object is cast to
			// Scenario and printed as a leaf with its dependencies and results.
			if (child.LibObjType == LibraryObjectType.Folder)
			{
				Folder folder = (Folder)child;

				string line = indent + "+- " + string.Format(CultureInfo.InvariantCulture,
					"Folder [{0}]: {1}", folder.Id, folder.Name);

				// The colour is reset right after each line so later output is not tinted; folders
				// are yellow, projects cyan, and scenarios use the default colour.
				System.Console.ForegroundColor = ConsoleColor.Yellow;
				System.Console.WriteLine(line);
				System.Console.ResetColor();

				// Indent rule: a node that is not last adds "|  " so the bar runs past its
				// children down to the next sibling, while the last node adds three spaces. For
				// example, children of a non-last top-level folder print with "   |  " before "+-
				// ".
				indent += isLast ? "   " : "|  ";

				// Folder children are ordered folders, then projects, then scenarios, and isLast
				// is computed over that combined list.
				List<LibraryObject> list = new List<LibraryObject>();

				foreach (Folder item in folder.Folders)
				{
					list.Add(item);
				}

				foreach (Project item in folder.Projects)
				{
					list.Add(item);
				}

				foreach (Scenario item in folder.Scenarios)
				{
					list.Add(item);
				}

				for (int i = 0; i < list.Count; i++)
				{
					PrintTreeNode(list[i], indent, i == list.Count - 1);
				}
			}
			else if (child.LibObjType == LibraryObjectType.Project)
			{
				Project project = (Project)child;

				string line = indent + string.Format(CultureInfo.InvariantCulture,
					"+- Project [{0}]: {1}", project.Id, project.Name);

				System.Console.ForegroundColor = ConsoleColor.Cyan;
				System.Console.WriteLine(line);
				System.Console.ResetColor();

				indent += isLast ? "   " : "|  ";

				// Project children are folders followed by scenarios.
				List<LibraryObject> list = new List<LibraryObject>();

				foreach (Folder item in project.Folders)
				{
					list.Add(item);
				}

				foreach (Scenario item in project.Scenarios)
				{
					list.Add(item);
				}

				for (int i = 0; i < list.Count; i++)
				{
					PrintTreeNode(list[i], indent, i == (list.Count - 1));
				}
			}
			else
			{
				Scenario scenario = (Scenario)child;

				System.Console.WriteLine(indent + string.Format(CultureInfo.InvariantCulture,
					"+- Scenario [{0}]: {1}", scenario.Id, scenario.Name));

				indent += isLast ? "   " : "|  ";

				// Dependencies and results are printed one level deeper but not recursed into, and
				// each result line carries its run status code.
				foreach (Scenario dependency in scenario.Dependencies)
				{
					System.Console.WriteLine(indent + string.Format(CultureInfo.InvariantCulture,
						"   Dependency [{0}]: {1}", dependency.Id, dependency.Name));
				}

				foreach (Scenario result in scenario.Results)
				{
					System.Console.WriteLine(indent + string.Format(CultureInfo.InvariantCulture,
						"   Result({0}) [{1}]: {2}", GetRunStatusCode(result), result.Id, result.Name));
				}
			}
		}

		/// <summary>
		/// Show folders
		/// </summary>
		private void ListFolders()
		{
			List<string[]> dataArray = new List<string[]>();
			Library library = this.OpenLibrary();

			if (!this.IsSwitchArgument("noheaders"))
			{
				dataArray.Add(new string[] { "Id", "Name", "ProjectId",
					"ParentId", "Owner", "IsReadOnly", "LastModified"});
			}

			foreach (Folder folder in library.Folders)
			{
				// The ID is formatted with invariant culture; the project, parent, owner,
				// read-only and last-modified columns come from helper methods that turn each
				// value into display text.
				dataArray.Add(new string[] { Convert.ToString(folder.Id, CultureInfo.InvariantCulture),
					folder.Name, GetContainingProjectId(folder), GetParentFolderId(folder),
					GetFolderOwnerText(folder), GetFolderReadOnlyText(folder), GetFolderLastModifiedText(folder)});
			}

			this.WriteOrPrint(dataArray);
		}

		/// <summary>
		/// Show projects
		/// </summary>
		private void ListProjects()
		{
			List<string[]> dataArray = new List<string[]>();
			Library library = this.OpenLibrary();

			if (!this.IsSwitchArgument("noheaders"))
			{
				dataArray.Add(new string[] { "Id", "Name",
					"Owner", "IsReadOnly",  "IsActive", "DateLastModified"});
			}

			// Every project in the library is listed, with no filtering.
			foreach (Project project in library.Projects)
			{
				dataArray.Add(new string[] { Convert.ToString(project.Id, CultureInfo.InvariantCulture),
					project.Name, GetProjectOwnerText(project), GetProjectReadOnlyText(project),
					GetProjectActiveText(project), GetProjectLastModifiedText(project)});
			}

			this.WriteOrPrint(dataArray);
		}

		/// <summary>
		/// Show scenarios
		/// </summary>
		private void ListScenarios()
		{
			List<string[]> dataArray = new List<string[]>();
			Library library = this.OpenLibrary();
			string projectId = this.GetArgument("pid");
			int? pid = null;

			// --pid is optional, but when given it must name an existing project, or the command
			// throws before any row is built.
			if (projectId != null)
			{
				pid = this.GetDatabaseIdArgument("pid");

				if (!library.Projects.Contains(pid.Value))
				{
					CoreShared.ThrowArgumentException("The project does not exist: {0}", pid);
				}
			}

			if (!this.IsSwitchArgument("noheaders"))
			{
				dataArray.Add(new string[] { "Id", "ProjectId", "ParentId", "Name", "Owner", "MergeDependencies",
					"IgnoreDependencies", "IsResult", "IsReadOnly", "IsActive", "DateLastModified"});
			}

			foreach (Scenario scenario in library.Scenarios)
			{
				// With no pid every scenario is listed; otherwise only scenarios whose project ID
				// matches are kept, so --pid=5 keeps the scenarios of project 5.
				if (pid == null || pid.Value == scenario.Project.Id)
				{
					dataArray.Add(new string[] { Convert.ToString(scenario.Id, CultureInfo.InvariantCulture),
						Convert.ToString(scenario.Project.Id, CultureInfo.InvariantCulture), GetParentScenarioIdText(scenario),
						scenario.Name, GetScenarioOwnerText(scenario), GetScenarioMergeDepsText(scenario), GetIgnoredDependenciesText(scenario),
						GetScenarioIsResultText(scenario), GetScenarioReadOnlyText(scenario), GetScenarioActiveText(scenario),
						GetScenarioLastModifiedText(scenario)
					});
				}
			}

			this.WriteOrPrint(dataArray);
		}
	}
}
