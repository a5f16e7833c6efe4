/*
 * Implements several console commands that work on a library file: setting item properties,
 * publishing, splitting a scenario into jobs, running one SQL statement with CSV or JSON output,
 * and applying library updates. Each HandleX method passes a worker and a help printer to
 * HandleArgument, and each worker reads its options through GetArgument, which yields null for an
 * absent option. SQL runs through fixed gates in order: single-statement check, command-type
 * check, and for writes a result-scenario check, then execution inside a transaction scope.
 * Updating runs an optional backup, a prompted 2.x conversion, the update inside a transaction
 * scope, and a post-update table configuration on a freshly opened library.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PelbeRex.Analytics;
using PelbeRex.Core;
using PelbeRex.Process;
using PelbeRex.Process.Auth;

namespace PelbeRexConsoleApp
{
	internal partial class ConsoleCommands : PelbeRexConsole
	{
		/// <summary>
		/// Chooses the target by the first id present, in the order --pid, --sid, --fid, and
		/// otherwise the library itself, so with both --pid and --sid only the project changes.
		/// Each recognised option sets one property and marks isUpdated, and a call with none of
		/// them is rejected. The single lib.Save at the end is the only save call here, so a
		/// rejection part way through skips it.
		/// </summary>
		private void SetItemProperty()
		{
			Library lib = this.OpenLibrary();

			if (this.GetArgument("pid") != null)
			{
				bool isUpdated = false;
				// GetDatabaseIdArgument parses the id text, and GetProject looks the item up in
				// the opened library.
				Project project = PelbeRexConsole.GetProject(this.GetDatabaseIdArgument("pid"), lib);

				if (this.GetArgument("name") != null)
				{
					string val = this.GetArgument("name");

					// Only the name is checked for blank text; owner and description accept an
					// empty value.
					if (String.IsNullOrWhiteSpace(val))
					{
						CoreShared.ThrowArgumentException("The Project name cannot be null.");
					}

					project.SetName(val);
					isUpdated = true;
				}

				if (this.GetArgument("owner") != null)
				{
					project.Owner = this.GetArgument("owner");
					isUpdated = true;
				}

				if (this.GetArgument("description") != null)
				{
					string val = this.GetArgument("description");
					// Turns the two-character sequence backslash plus n typed on the command line
					// into a real line break, so "a\nb" is stored as two lines.
					project.Description = val.Replace("\\n", Environment.NewLine);
					isUpdated = true;
				}

				if (this.GetArgument("readonly") != null)
				{
					project.IsReadOnly = GetReadOnlyValue(this.GetArgument("readonly"));
					isUpdated = true;
				}

				// The else-if means that when both --mergedeps and --ignoredeps are given, only
				// the --mergedeps rejection is reported.
				if (this.GetArgument("mergedeps") != null)
				{
					CoreShared.ThrowArgumentException("The --mergedeps property is not valid for a Project.");
				}
				else if (this.GetArgument("ignoredeps") != null)
				{
					CoreShared.ThrowArgumentException("The --ignoredeps property is not valid for a Project.");
				}

				// Reached only when none of the allowed options was given, for example just
				// --pid=3.
				if (!isUpdated)
				{
					CoreShared.ThrowArgumentException("At least one property is required.");
				}
			}
			else if (this.GetArgument("sid") != null)
			{
				bool isUpdated = false;
				Scenario scenario = PelbeRexConsole.GetScenario(this.GetDatabaseIdArgument("sid"), lib);

				if (this.GetArgument("name") != null)
				{
					string val = this.GetArgument("name");

					if (String.IsNullOrWhiteSpace(val))
					{
						CoreShared.ThrowArgumentException("The Scenario name cannot be null.");
					}

					scenario.SetName(val);
					isUpdated = true;
				}

				if (this.GetArgument("owner") != null)
				{
					scenario.Owner = this.GetArgument("owner");
					isUpdated = true;
				}

				if (this.GetArgument("description") != null)
				{
					string val = this.GetArgument("description");
					scenario.Description = val.Replace("\\n", Environment.NewLine);
					isUpdated = true;
				}

				if (this.GetArgument("readonly") != null)
				{
					scenario.IsReadOnly = GetReadOnlyValue(this.GetArgument("readonly"));
					isUpdated = true;
				}

				if (this.GetArgument("mergedeps") != null)
				{
					// Only scenarios accept --mergedeps; the other three branches reject it.
					scenario.MergeDependencies = GetMergeDependenciesValue(this.GetArgument("mergedeps"));
					isUpdated = true;
				}

				if (this.GetArgument("ignoredeps") != null)
				{
					string val = this.GetArgument("ignoredeps");

					//Client sometimes return null.ToString (or True) as input so ignore nulls
					if (String.IsNullOrWhiteSpace(val) || val == "DBNull.Value" || val == "True")
					{
						// "DBNull.Value" is the clearing value named in the help text; it, blank
						// text and "True" all reach DeserializeIgnoreDependencies as null, which
						// clears the list.
						val = null;
					}

					// Other text is passed on unchanged, for example "datasheet1,datasheet2" from
					// the help example.
					scenario.DeserializeIgnoreDependencies(val);
					isUpdated = true;
				}

				if (this.GetArgument("active") != null)
				{
					// Checked before the value is parsed: the scenario must be a result scenario
					// and CoreShared.IsParentPublishScenario must accept it, otherwise the
					// scenario id is reported with the resource message.
					if (!scenario.IsResult || !CoreShared.IsParentPublishScenario(scenario))
					{
						CoreShared.ThrowArgumentException(PelbeRex.Core.Properties.Resources.CORE_SCENARIO_NOT_PUBLISHABLE, scenario.Id);
					}

					scenario.IsActive = GetActiveValue(this.GetArgument("active"));
					isUpdated = true;
				}

				if (!isUpdated)
				{
					CoreShared.ThrowArgumentException("At least one property is required.");
				}
			}
			else if (this.GetArgument("fid") != null)
			{
				bool isUpdated = false;
				Folder folder = PelbeRexConsole.GetFolder(this.GetDatabaseIdArgument("fid"), lib);

				if (this.GetArgument("name") != null)
				{
					string val = this.GetArgument("name");

					if (String.IsNullOrWhiteSpace(val))
					{
						CoreShared.ThrowArgumentException("The Folder name cannot be null.");
					}
					folder.SetName(val);
					isUpdated = true;
				}

				if (this.GetArgument("owner") != null)
				{
					folder.Owner = this.GetArgument("owner");
					isUpdated = true;
				}

				if (this.GetArgument("description") != null)
				{
					string val = this.GetArgument("description");
					folder.Description = val.Replace("\\n", Environment.NewLine);
					isUpdated = true;
				}

				if (this.GetArgument("readonly") != null)
				{
					folder.IsReadOnly = GetReadOnlyValue(this.GetArgument("readonly"));
					isUpdated = true;
				}

				if (this.GetArgument("mergedeps") != null)
				{
					CoreShared.ThrowArgumentException("The --mergedeps property is not valid for a Folder.");
				}
				else if (this.GetArgument("ignoredeps") != null)
				{
					CoreShared.ThrowArgumentException("The --ignoredeps property is not valid for a Folder.");
				}

				if (!isUpdated)
				{
					CoreShared.ThrowArgumentException("At least one property is required.");
				}
			}
			else
			{
				//Update Library
				bool isUpdated = false;

				// Unlike folders, projects and scenarios, the library name is stored without a
				// blank check.
				if (this.GetArgument("name") != null)
				{
					lib.Name = this.GetArgument("name");
					isUpdated = true;
				}

				if (this.GetArgument("owner") != null)
				{
					lib.Owner = this.GetArgument("owner");
					isUpdated = true;
				}

				if (this.GetArgument("description") != null)
				{
					string val = this.GetArgument("description");
					lib.Description = val.Replace("\\n", Environment.NewLine);
					isUpdated = true;
				}

				if (this.GetArgument("readonly") != null)
				{
					lib.IsReadOnly = GetReadOnlyValue(this.GetArgument("readonly"));
					isUpdated = true;
				}

				if (this.GetArgument("useconda") != null)
				{
					bool val = GetUseCondaValue(this.GetArgument("useconda"));
					// UseConda is not a library property; it is stored as the single-row value of
					// the core_Option datasheet and is accepted only on this library branch.
					lib.DataFeeds.GetDataSheet("core_Option").SetSingleRowData("UseConda", val);
					isUpdated = true;
				}

				if (this.GetArgument("mergedeps") != null)
				{
					CoreShared.ThrowArgumentException("The --mergedeps property is not valid for a Library.");
				}
				else if (this.GetArgument("ignoredeps") != null)
				{
					CoreShared.ThrowArgumentException("The --ignoredeps property is not valid for a Library.");
				}

				if (!isUpdated)
				{
					CoreShared.ThrowArgumentException("At least one property is required.");
				}
			}

			// Saves once, whichever of the four branches ran.
			lib.Save();
		}

		private static void PrintSetPropertyHelp()
		{
			System.Console.WriteLine("Sets an item property");
			System.Console.WriteLine("usage: --setprop [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --lib=name           The library file name.");
			System.Console.WriteLine("  --fid/pid/sid=id     The folder, project, or scenario Id.                         [Required if not library]");
			System.Console.WriteLine("  --name=name          The name of the item.");
			System.Console.WriteLine("  --owner=name         The owner of the item.");
			System.Console.WriteLine("  --description=text   The description of the item.");
			System.Console.WriteLine("  --readonly=yes/no    Whether the item is read-only.");
			System.Console.WriteLine("  --useconda=yes/no    Whether the library uses Conda environments or not.");
			System.Console.WriteLine("  --mergedeps=yes/no   Whether the scenario will merge dependencies at runtime.     [Scenarios only]");
			System.Console.WriteLine("  --ignoredeps=values  A list of datasheets to ignore when evaluating dependencies.  [Scenarios only]");
			System.Console.WriteLine("                       Multiple datasheets can be separated by a comma.");
			System.Console.WriteLine("                       To clear all values set this property to 'DBNull.Value'.");
			System.Console.WriteLine("  --active=yes/no      Whether the scenario is active and included for publishing.  [Scenarios only]");
			System.Console.WriteLine();

			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --setprop --lib=test.ssim --fid=123 --name=abc");
			System.Console.WriteLine("  --setprop --lib=test.ssim --pid=123 --name=abc --owner=def");
			System.Console.WriteLine("  --setprop --lib=test.ssim --sid=123 --name=\"My Scenario\" --readonly=yes");
			System.Console.WriteLine("  --setprop --lib=test.ssim --sid=123 --ignoredeps=datasheet1,datasheet2");
			System.Console.WriteLine("  --setprop --lib-test.ssim --useconda=yes");
		}

		private void HandlePublish()
		{
			this.HandleArgument(PublishLibrary, PrintPublishHelp);
		}

		/// <summary>
		/// Without --folder the target is the library's Results folder plus the library name, for
		/// example Results\test for a library named test; a relative --folder is resolved against
		/// the working directory by GetFullPath.
		/// </summary>
		private void PublishLibrary()
		{
			Library lib = this.OpenLibrary();

			string publishFolder = this.GetArgument("folder");

			if (publishFolder != null)
			{
				publishFolder = Path.GetFullPath(publishFolder);
			}
			else
			{
				publishFolder = lib.GetFolderName(LibraryFolderType.Results);
				publishFolder = Path.Combine(publishFolder, lib.Name);
			}

			if (Directory.Exists(publishFolder))
			{
				// An existing folder is removed only when CoreShared.CanPublishToFolder accepts
				// it, so an unrelated folder at that path stops the command instead of being
				// deleted.
				if (!CoreShared.CanPublishToFolder(publishFolder))
				{
					CoreShared.ThrowInvalidOperationException("Invalid attempt to overwrite existing non-publish folder: {0}", publishFolder);
				}

				// The old folder is deleted first so files from an earlier publish do not remain
				// next to the new output.
				CoreShared.DeleteDirectoryIfExists(publishFolder);
			}

			LibraryPublisher publisher = new LibraryPublisher(lib.ActiveProject, true, true, true);

			// Both scenario sets come from the library's active project, the same project the
			// publisher was built for.
			ScenarioCollection parentScenarios = CoreShared.GetPublishParentScenarios(lib.ActiveProject);
			ScenarioResultCollection resultScenarios = CoreShared.GetPublishResultScenarios(lib.ActiveProject);

			publisher.PublishToFolder(publishFolder, parentScenarios, resultScenarios, true, true, true);

			System.Console.WriteLine("Library successfully published to: {0}", publishFolder);
		}

		private static void PrintPublishHelp()
		{
			System.Console.WriteLine("Publishes a library");
			System.Console.WriteLine("usage: --publish [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --lib=name     The library file name.");
			System.Console.WriteLine("  --folder=name  The name the publish folder.  [Optional]");
			System.Console.WriteLine();

			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --publish --lib=test.ssim");
			System.Console.WriteLine("  --publish --lib=test.ssim --folder=c:\\publish");
		}

		private void HandleSplit()
		{
			this.HandleArgument(SplitScenario, PrintSplitHelp);
		}

		/// <summary>
		/// Arguments are validated before the licence check, and the licence check comes before the
		/// library is opened; without the split feature the command prints a message and returns
		/// without an error.
		/// </summary>
		private void SplitScenario()
		{
			ValidateSplitArguments();

			if (!AuthState.GetLicenseAllowSplitAndMerge())
			{
				this.PrintQuiet(PelbeRex.Core.Properties.Resources.CORE_AUTH_FEATURE_NOT_ALLOWED, "The Split command");
				return;
			}

			Library lib = this.OpenLibrary();
			ValidateSplitLibrary(lib);
			Scenario scenario = PelbeRexConsole.GetScenario(this.GetDatabaseIdArgument("sid"), lib);
			// maxJobs.Value below needs GetMaxParallelJobs to return a value; a null there raises
			// InvalidOperationException from Nullable.Value.
			int? maxJobs = lib.GetMaxParallelJobs();
			Transformer transformer = GetSplitTransformer(scenario);
			// Force decides whether an existing job folder is deleted or makes the command fail.
			string jobFolderName = CreateJobFolder(scenario, this.Force);
			
			// The transformer needs its job folder before Split is called.
			transformer.JobFolderName = jobFolderName;

			transformer.Split(maxJobs.Value);
			
			// Reports the id that the transformer exposes after splitting.
			this.PrintQuiet("Partial scenario Id is: {0}", transformer.PartialScenarioId);			
		}

		/// <summary>
		/// Without --out the folder is the scenario's Jobs folder plus "SSimJobs"; with --out a
		/// relative path is made absolute. The returned folder has just been created, so the split
		/// starts in an empty directory.
		/// </summary>
		private string CreateJobFolder(Scenario scenario, bool deletePrevious)
		{
			string jobFolder = this.GetArgument("out");

			if (String.IsNullOrEmpty(jobFolder))
			{
				jobFolder = scenario.Library.GetFolderName(LibraryFolderType.Jobs, scenario, false);
				jobFolder = Path.Combine(jobFolder, "SSimJobs");
			}
			else
			{
				jobFolder = Path.GetFullPath(jobFolder);
			}

			if (Directory.Exists(jobFolder))
			{
				if (deletePrevious)
				{
					CoreShared.DeleteDirectoryIfExists(jobFolder);
				}
				else
				{
					CoreShared.ThrowArgumentException("The directory exists: {0}", jobFolder);
				}
			}

			// Creates the folder, including missing parent directories, after any old copy was
			// removed.
			Directory.CreateDirectory(jobFolder);
			return jobFolder;
		}

		private static void PrintSplitHelp()
		{
			System.Console.WriteLine("Splits a scenario into multiple jobs");
			System.Console.WriteLine("usage: --split [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --lib=name  The library file name.");
			System.Console.WriteLine("  --sid=id    The scenario (or result scenario) Id.");
			System.Console.WriteLine("  --out=name  The name the output folder.                 [Optional]");
			System.Console.WriteLine("  --trx=name  The name of the transformer for the split.  [Optional]");
			System.Console.WriteLine();

			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --split --lib=test.ssim --sid=123");
			System.Console.WriteLine("  --split --lib=test.ssim --sid=123 --out=c:\\myfiles\\split-123 --trx=abc");
		}

		private void HandleSql()
		{
			this.HandleArgument(ExecuteSql, PrintSqlHelp);
		}

		/// <summary>
		/// The format is matched without regard to case, so --format=JSON becomes "json"; any other
		/// value is rejected before the database is touched.
		/// </summary>
		private void ExecuteSql()
		{
			Library lib = this.OpenLibrary();
			string sqlQuery = this.GetRequiredArgument("sql");
			string format = this.GetArgument("format");

			if (format == null)
			{
				format = "csv";
			}
			else
			{
				format = format.ToLower();
				if (format != "csv" && format != "json")
				{
					CoreShared.ThrowArgumentException("The --format argument must be either 'csv' or 'json'.");
				}
			}

			// Both validations run before the data store for execution is created; the
			// result-scenario check opens a store of its own.
			ValidateSingleStatement(sqlQuery);
			ValidateSqlCommand(lib, sqlQuery);

			// The store is disposed only after the whole result has been written to standard
			// output.
			using (DataStore dataStore = lib.CreateDataStore())
			{
				DataTable dataTable = ExecuteSqlQuery(dataStore, sqlQuery);

				if (format == "json")
				{
					WriteJson(dataTable);
				}
				else
				{
					WriteCsv(dataTable);
				}
			}
		}

		/// <summary>
		/// Loads every row of the reader into memory before anything is printed. Any failure,
		/// database errors included, is rethrown through ThrowArgumentException carrying only the
		/// original message, so the original exception type and stack do not travel with it.
		/// </summary>
		private DataTable ExecuteSqlQuery(DataStore dataStore, string sqlQuery)
		{
			DataTable dataTable = new DataTable();

			try
			{
				// Complete is reached only after the reader has been fully loaded; an exception
				// while running or reading skips it.
				using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
				{
					using (DbCommand cmd = dataStore.CreateCommand())
					{
						cmd.Connection = dataStore.DatabaseConnection;
						cmd.CommandText = sqlQuery;
						cmd.CommandType = CommandType.Text;

						using (DbDataReader reader = cmd.ExecuteReader())
						{
							dataTable.Load(reader);
						}
					}

					scope.Complete();
				}
			}
			catch (Exception ex)
			{
				// Also catches failures from creating the scope or command, not only from running
				// the SQL.
				CoreShared.ThrowArgumentException("SQL execution error: {0}", ex.Message);
			}

			return dataTable;
		}

		/// <summary>
		/// Writes a header line of column names, then one line per row, to the raw standard output
		/// stream; disposing the writer flushes it and closes that stream.
		/// </summary>
		private void WriteCsv(DataTable dataTable)
		{
			using (StreamWriter writer = new StreamWriter(System.Console.OpenStandardOutput()))
			{
				//Write header
				for (int i = 0; i < dataTable.Columns.Count; i++)
				{
					writer.Write(EscapeCsvValue(dataTable.Columns[i].ColumnName));
					if (i < dataTable.Columns.Count - 1)
					{
						writer.Write(",");
					}
				}
				writer.WriteLine();

				//Write data rows
				foreach (DataRow row in dataTable.Rows)
				{
					for (int i = 0; i < dataTable.Columns.Count; i++)
					{
						object value = row[i];
						// DBNull becomes an empty field; other values use ToString under the
						// current culture, so under a culture with decimal commas 1.5 prints as
						// 1,5 and is then quoted by EscapeCsvValue.
						string csvValue = value == DBNull.Value ? "" : value.ToString();
						writer.Write(EscapeCsvValue(csvValue));
						if (i < dataTable.Columns.Count - 1)
						{
							writer.Write(",");
						}
					}
					writer.WriteLine();
				}
			}
		}

		/// <summary>
		/// Builds one dictionary per row, keyed by column name, and serialises them together under
		/// a single "Data" key.
		/// </summary>
		private void WriteJson(DataTable dataTable)
		{
			//Build rows as a list of dictionaries preserving column order
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			
			foreach (DataRow row in dataTable.Rows)
			{
				Dictionary<string, object> rowDict = new Dictionary<string, object>();
				foreach (DataColumn col in dataTable.Columns)
				{
					object value = row[col];
					// DBNull is mapped to a plain null so that the serializer receives null rather
					// than the DBNull object.
					rowDict[col.ColumnName] = value == DBNull.Value ? null : value;
				}
				rows.Add(rowDict);
			}

			//Wrap in a container object with a "Data" key
			//Format: {"Data":[{row1},{row2},...]}
			string jsonString = Json.Serialize(new System.Collections.Generic.Dictionary<string, object> { { "Data", rows } });

			using (StreamWriter writer = new StreamWriter(System.Console.OpenStandardOutput()))
			{
				writer.Write(jsonString);
			}
		}

		/// <summary>
		/// Quotes a field only when it holds a comma, a quote or a line break, doubling inner
		/// quotes: He said "hi", ok becomes "He said ""hi"", ok". Other text, including leading
		/// spaces, is returned unchanged.
		/// </summary>
		private string EscapeCsvValue(string value)
		{
			if (value == null)
			{
				return "";
			}

			//Escape quotes and wrap in quotes if contains comma, quote, or newline
			if (value.Contains(",") || value.Contains("\"") || value.Contains("\n") || value.Contains("\r"))
			{
				return string.Format("\"{0}\"", value.Replace("\"", "\"\""));
			}

			return value;
		}

		/// <summary>
		/// Rejects any semicolon outside quoted text after trailing semicolons are removed. "SELECT
		/// 'a;b'" passes, while "SELECT 1; DELETE FROM t" is rejected. Only quotes are tracked, so
		/// a semicolon inside an SQL comment also counts as a separator.
		/// </summary>
		private void ValidateSingleStatement(string sql)
		{
			//Strip and collapse trailing semicolons (handles ";;", "; ; ", etc.)
			string trimmedSql = sql.Trim();

			// Example: "SELECT 1 ; ; " trims to "SELECT 1 ;", then "SELECT 1", then leaves the
			// loop.
			while (trimmedSql.EndsWith(";"))
			{
				trimmedSql = trimmedSql.Substring(0, trimmedSql.Length - 1).Trim();
			}

			bool inSingleQuotes = false;
			bool inDoubleQuotes = false;

			for (int i = 0; i < trimmedSql.Length; i++)
			{
				char c = trimmedSql[i];

				//Track quote state
				if (c == '\'' && !inDoubleQuotes)
				{
					// A doubled quote is consumed as a pair without changing state. Inside 'it''s'
					// the pair stays inside the literal, and an empty literal '' leaves the state
					// as it was, the same as opening and closing.
					if (i + 1 < trimmedSql.Length && trimmedSql[i + 1] == '\'')
					{
						i++; //Skip escaped quote
					}
					else
					{
						inSingleQuotes = !inSingleQuotes;
					}
				}
				else if (c == '"' && !inSingleQuotes)
				{
					if (i + 1 < trimmedSql.Length && trimmedSql[i + 1] == '"')
					{
						i++; //Skip escaped quote
					}
					else
					{
						inDoubleQuotes = !inDoubleQuotes;
					}
				}
				//Only check for statement separators outside of string literals
				else if (c == ';' && !inSingleQuotes && !inDoubleQuotes)
				{
					CoreShared.ThrowArgumentException("Multiple statements detected, but only one SQL statement is allowed per execution. Please provide a single SQL statement without semicolons separating multiple commands.");
				}
			}
		}

		private void ValidateSqlCommand(Library lib, string sql)
		{
			string sqlUpper = sql.Trim().ToUpper();

			//Extract command type
			string commandType = null;

			if (sqlUpper.StartsWith("SELECT"))
			{
				commandType = "SELECT";
			}
			else if (sqlUpper.StartsWith("UPDATE"))
			{
				commandType = "UPDATE";
			}
			else if (sqlUpper.StartsWith("INSERT"))
			{
				commandType = "INSERT";
			}
			else if (sqlUpper.StartsWith("DELETE"))
			{
				commandType = "DELETE";
			}
			else if (sqlUpper.StartsWith("DROP"))
			{
				commandType = "DROP";
			}
			else if (sqlUpper.StartsWith("ALTER"))
			{
				commandType = "ALTER";
			}
			else if (sqlUpper.StartsWith("CREATE"))
			{
				commandType = "CREATE";
			}
			else if (sqlUpper.StartsWith("TRUNCATE"))
			{
				commandType = "TRUNCATE";
			}

			//Validate command type
			if (commandType == null || (commandType != "SELECT" && commandType != "UPDATE" && commandType != "INSERT" && commandType != "DELETE"))
			{
				CoreShared.ThrowArgumentException("Only SELECT, INSERT, UPDATE, and DELETE commands are allowed. DROP, ALTER, CREATE, TRUNCATE and other DDL commands are not permitted.");
			}

			//For non-SELECT commands, check if they affect result scenarios
			if (commandType != "SELECT")
			{
				// SELECT statements skip the result-scenario check entirely.
				ValidateResultScenarioAccess(lib, sql, commandType);
			}
		}

		/// <summary>
		/// Treats scenarios whose RunLog is non-empty as result scenarios and blocks writes that
		/// touch them. For UPDATE and DELETE it runs an equivalent SELECT of the affected
		/// ScenarioId values. When no such SELECT can be built, as for INSERT, it searches the
		/// statement text. Returning without an exception means the statement may run.
		/// </summary>
		private void ValidateResultScenarioAccess(Library lib, string sql, string commandType)
		{
			using (DataStore dataStore = lib.CreateDataStore())
			{
				//First, get list of result scenario IDs (scenarios with RunLog set = results)
				string resultScenarioQuery = "SELECT ScenarioId FROM core_Scenario WHERE RunLog IS NOT NULL AND RunLog != ''";
				List<int> resultScenarioIds = new List<int>();

				using (DbCommand cmd = dataStore.CreateCommand())
				{
					cmd.Connection = dataStore.DatabaseConnection;
					cmd.CommandText = resultScenarioQuery;
					using (DbDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							// Convert.ToInt32 accepts whichever integer type the provider returns
							// for ScenarioId.
							resultScenarioIds.Add(Convert.ToInt32(reader["ScenarioId"]));
						}
					}
				}

				//If no result scenarios, allow the operation
				if (resultScenarioIds.Count == 0)
				{
					// With no result scenarios nothing can be protected, so every write is
					// allowed.
					return;
				}

				//Analyze the SQL to extract the table name and WHERE clause
				//Convert UPDATE/DELETE to a SELECT DISTINCT query to check if any affected rows have ScenarioId in our result list
				string testSelectSql = BuildAffectedScenarioQuery(sql, commandType);

				if (testSelectSql != null)
				{
					//Execute the test SELECT
					HashSet<int> affectedScenarioIds = new HashSet<int>();
					
					using (DbCommand cmd = dataStore.CreateCommand())
					{
						cmd.Connection = dataStore.DatabaseConnection;
						cmd.CommandText = testSelectSql;
						
						try
						{
							using (DbDataReader reader = cmd.ExecuteReader())
							{
								while (reader.Read())
								{
									//Find the ScenarioId column in the result set
									//It might be aliased or in a different position
									for (int i = 0; i < reader.FieldCount; i++)
									{
										string columnName = reader.GetName(i);
										// Matches the column name without regard to case, takes
										// the first match in each row and skips null ids.
										if (columnName.Equals("ScenarioId", StringComparison.OrdinalIgnoreCase))
										{
											if (!reader.IsDBNull(i))
											{
												affectedScenarioIds.Add(reader.GetInt32(i));
											}
											break;
										}
									}
								}
							}
							
							//Check if any affected scenario is a result scenario
							foreach (int affectedScenarioId in affectedScenarioIds)
							{
								// One matching id rejects the whole statement, naming the first
								// affected result scenario found.
								if (resultScenarioIds.Contains(affectedScenarioId))
								{
									CoreShared.ThrowArgumentException("Cannot modify result scenarios. Result scenarios are read-only. Your query would affect result scenario ID {0}. Only SELECT queries are allowed on result scenario data.", affectedScenarioId);
								}
							}
						}
						catch (ArgumentException)
						{
							// Lets any ArgumentException raised in the try block, including the
							// result-scenario rejection, pass through instead of reaching the
							// general handler below.
							throw;
						}
						catch (Exception ex)
						{
							//If we can't determine the impact, check if query mentions ScenarioId directly
							if (sql.ToUpper().Contains("SCENARIOID"))
							{
								CoreShared.ThrowArgumentException("Unable to validate query safety for result scenarios: {0}. Queries affecting ScenarioId columns must be validated to protect read-only result scenarios.", ex.Message);
							}
							//Otherwise suppress and let it pass (query doesn't affect scenarios)
							return;
						}
					}
				}
				else
				{
					//Can't parse the SQL safely - check if it contains ScenarioId and result scenario IDs
					string sqlUpper = sql.ToUpper();
					// This text check covers INSERT and any UPDATE or DELETE that
					// BuildAffectedScenarioQuery could not parse.
					if (sqlUpper.Contains("SCENARIOID"))
					{
						//Query mentions ScenarioId but we can't parse it - check for hardcoded values
						foreach (int resultId in resultScenarioIds)
						{
							// Matches the digits of each result id anywhere in the upper-cased
							// text, so with result id 5 any statement that mentions ScenarioId and
							// contains a 5, such as "15", is rejected.
							if (sqlUpper.Contains(resultId.ToString()))
							{
								CoreShared.ThrowArgumentException("Cannot insert data for result scenario ID {0}. Result scenarios are read-only.", resultId);
							}
						}
						//Contains ScenarioId but doesn't reference result scenarios - allow it
						//Common scenario: INSERT INTO table (ParentScenarioId, ...) VALUES (...)
						return;
					}
				}
			}
		}

		/// <summary>
		/// Rewrites UPDATE or DELETE as a SELECT DISTINCT of ScenarioId over the same rows. "UPDATE
		/// core_Scenario SET Name='x' WHERE ScenarioId=5" becomes "SELECT DISTINCT ScenarioId FROM
		/// core_Scenario WHERE ScenarioId=5". It returns null for other commands or when parsing
		/// fails.
		/// </summary>
		private string BuildAffectedScenarioQuery(string sql, string commandType)
		{
			string trimmedSql = sql.Trim();
			string sqlUpper = trimmedSql.ToUpper();

			//For UPDATE and DELETE statements, convert to a SELECT to check which scenarios would be affected
			try
			{
				if (commandType == "UPDATE")
				{
					//Extract table name and WHERE clause
					Match setMatch = Regex.Match(sqlUpper, @"\sSET\s");
					int setIndex = setMatch.Success ? setMatch.Index : -1;
					if (setIndex == -1) return null;

					// WHERE is searched only after SET, so everything from it onward is reused as
					// the filter; without WHERE, every row of the table is checked.
					int whereIndex = sqlUpper.IndexOf("WHERE", setIndex);
					// Indices found in the upper-cased copy are applied to the original text so
					// that the table name and filter keep their original case; Substring(6)
					// removes the word UPDATE.
					string tableName = trimmedSql.Substring(0, setIndex).Trim().Substring(6).Trim(); // Remove "UPDATE" and get table

					if (whereIndex != -1)
					{
						string whereClause = trimmedSql.Substring(whereIndex);
						return string.Format("SELECT DISTINCT ScenarioId FROM {0} {1}", tableName, whereClause);
					}
					else
					{
						return string.Format("SELECT DISTINCT ScenarioId FROM {0}", tableName);
					}
				}
				else if (commandType == "DELETE")
				{
					//Extract table name and WHERE clause
					int fromIndex = sqlUpper.IndexOf("FROM");
					// A DELETE without FROM cannot be rewritten and falls back to the text check
					// in the caller.
					if (fromIndex == -1) return null;

					// The 4 skips "FROM". For "DELETE FROM t WHERE x=1" the remainder is "t WHERE
					// x=1", which gives "SELECT DISTINCT ScenarioId FROM t WHERE x=1".
					string remainingPart = trimmedSql.Substring(fromIndex + 4).Trim();
					
					return string.Format("SELECT DISTINCT ScenarioId FROM {0}", remainingPart);
				}
			}
			catch
			{
				//If parsing fails, return null
				return null;
			}

			// INSERT always ends here, because it has no existing rows to test.
			return null;
		}

		private static void PrintSqlHelp()
		{
			System.Console.WriteLine("Executes a SQL query directly on the library database");
			System.Console.WriteLine("usage: --sql [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --lib=name     The library file name.");
			System.Console.WriteLine("  --sql=query    The SQL query to execute.");
			System.Console.WriteLine("  --format=type  Output format: 'csv' or 'json'.  [Default: csv]");
			System.Console.WriteLine();
			System.Console.WriteLine("Security Restrictions:");
			System.Console.WriteLine("  - Only ONE SQL statement is allowed per execution (for security).");
			System.Console.WriteLine("  - All statements are automatically committed (no manual commit control).");
			System.Console.WriteLine("  - Only SELECT, INSERT, UPDATE, and DELETE commands are allowed.");
			System.Console.WriteLine("  - Result scenarios (child scenarios) are READ-ONLY. Only SELECT queries allowed.");
			System.Console.WriteLine("  - DROP, ALTER, CREATE, TRUNCATE and other DDL commands are blocked.");
			System.Console.WriteLine();
			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --sql=\"SELECT * FROM ecoclassify_classifierOptions\" --lib=test.ssim");
			System.Console.WriteLine("  --sql=\"SELECT * FROM ecoclassify_classifierOptions\" --lib=test.ssim --format=json");
			System.Console.WriteLine("  --sql=\"UPDATE core_Scenario SET Name='NewName' WHERE ScenarioId=5\" --lib=test.ssim");
		}

		private void HandleUpdate()
		{
			this.HandleArgument(UpdateLibrary, PrintUpdateHelp);
		}

		/// <summary>
		/// Resolves the library name without opening the library, because a library that needs
		/// updating may not open normally. The --backup copy, tagged "PRE-UP", is made before any
		/// change.
		/// </summary>
		private void UpdateLibrary()
		{
			string libraryName = this.GetOpenLibraryName();

			if (this.IsSwitchArgument("backup"))
			{
				this.PrintQuiet("Creating backup...");
				Library.CreateUpdateBackup(libraryName, "PRE-UP");
			}

			using (DataStore store = PelbeRexConsole.CreateStoreAndEnsureValid(libraryName))
			{
				LibraryInfo info = Library.GetLibraryInfo(store);
				
				// A library below major version 3 is converted only after the user agrees;
				// declining returns quietly with nothing updated.
				if (info.MajorVersion < 3)
				{
					//Prompt user to confirm legacy library update
					string currentVersionStr = CoreShared.GetAbbreviatedSystemVersionString();
					string promptMessage = string.Format(PelbeRex.Core.Properties.Resources.CORE_LIBRARY_MUST_BE_UPDATED_FROM_2X, currentVersionStr);
					
					if (!base.PromptUserYesNo(promptMessage))
					{
						//User cancelled - return without performing update
						return;
					}
					
					//User confirmed - proceed with legacy library update
					System.Console.WriteLine("Updating library to version 3+...");
					Library.CreatePackageTableFrom2xLegacyTables(store);
				}
			}

			// Checked after any legacy conversion, so a converted library is judged by its new
			// tables.
			if (!Library.IsUpdateRequired(libraryName))
			{
				CoreShared.ThrowArgumentException("The library has no unapplied updates.");
			}

			PackageReferenceCollection preUpdateMissingReferences;
			PackageReferenceCollection preUpdatePackageReferences;

			using (DataStore store = Session.CreateDataStore(libraryName))
			{
				// Both reference sets are read before the update so that ConfigureTablesPostUpdate
				// receives the pre-update state; missing packages only produce a warning.
				preUpdateMissingReferences = Library.GetMissingPackageReferences(store);
				preUpdatePackageReferences = Library.GetPackageReferencesRequiringUpdates(store);

				if (preUpdateMissingReferences.Count > 0)
				{
					System.Console.WriteLine("Some packages are missing. Update may be partial.");
				}
			}

			this.PrintQuiet("Applying updates...");

			//Don't nest the commit scope within a DataStore instance because it will be committed twice
			//which can result in a problem when committing constraints deferred to commit.  Also, don't
			//do this inside the Library.PerformUpdate method because that is called directly by the singleton
			//Library and will leave local data store in a committed state.

			try
			{
				// Complete runs only if PerformUpdate returns, and the store inside has already
				// been disposed by then.
				using (PelbeRexTransactionScope scope = Session.CreateTransactionScope())
				{
					using (DataStore store = Session.CreateDataStore(libraryName))
					{
						Library.PerformUpdate(store);
					}

					scope.Complete();
				}
			}
			catch (Exception e)
			{
				// Prints the inner exception's message, then rethrows the original exception with
				// its stack unchanged.
				if (e.InnerException != null)
				{
					System.Console.WriteLine(e.InnerException.Message);
				}

				throw;
			}

			// Reopens the library by name after the update, so the table configuration runs
			// against the updated schema.
			PelbeRex.Core.Library updatedLibrary = this.OpenLibrary(libraryName);
			updatedLibrary.ConfigureTablesPostUpdate(preUpdatePackageReferences);

			this.PrintQuiet("Update complete.");
		}

		private static void PrintUpdateHelp()
		{
			System.Console.WriteLine("Updates a library");
			System.Console.WriteLine("usage: --update [arguments]");
			System.Console.WriteLine();
			System.Console.WriteLine("  --lib=name  The library file name.");
			System.Console.WriteLine("  --backup    Create a backup before updating.");
			System.Console.WriteLine();
			System.Console.WriteLine("Examples:");
			System.Console.WriteLine("  --update --lib=abc.ssim");
			System.Console.WriteLine("  --update --lib=abc.ssim --backup");
		}

		/// <summary>
		/// Reads the folder from --tfid and rejects one that CoreShared.GetParentProjectForFolder
		/// finds inside a project.
		/// </summary>
		internal Folder GetTargetFolder(Library lib)
		{
			Folder folder = PelbeRexConsole.GetFolder(this.GetDatabaseIdArgument("tfid"), lib);

			if (CoreShared.GetParentProjectForFolder(folder) != null)
			{
				CoreShared.ThrowArgumentException("A project cannot be a child of another project.");
			}

			return folder;
		}

		/// <summary>
		/// --sid takes precedence over --sids, and giving neither is rejected. An empty --sids list
		/// passes the project check and returns an empty list.
		/// </summary>
		private List<Scenario> GetScenarios(Library lib)
		{
			List<Scenario> scenarios = new List<Scenario>();

			if (this.GetArgument("sid") != null)
			{
				int scenarioId = this.GetDatabaseIdArgument("sid");
				scenarios.Add(PelbeRexConsole.GetScenario(scenarioId, lib));
			}
			else if (this.GetArgument("sids") != null)
			{
				foreach (int scenarioId in this.GetMultiDatabaseIdArgument("sids"))
				{
					scenarios.Add(PelbeRexConsole.GetScenario(scenarioId, lib));
				}
			}
			else
			{
				CoreShared.ThrowArgumentException("The --sid or --sids argument is required.");
			}

			//Ensure all scenarios belong to the same project
			Project project = null;

			foreach (Scenario scenario in scenarios)
			{
				// Compares each scenario's project with the one before it using !=, so one
				// scenario from another project rejects the whole set.
				if (project != null && scenario.Project != project)
				{
					CoreShared.ThrowArgumentException("All scenarios must belong to the same project.");
				}
				project = scenario.Project;
			}

			return scenarios;
		}
	}
}
