/*
 * Builds tabular listings of library contents for the console's list command, and prints help text
 * for that command. Covered items are data sheets, columns, scenario dependencies, data sources,
 * publish sheets, run logs, descriptions, data providers and the update log. Each list method
 * gathers rows as string arrays and puts a header row first unless the noheaders switch is set. It
 * then hands the rows to WriteOrPrint. Where order matters, rows first go into an
 * invariant-culture DataTable and are read back through a sorted DataView. Static helpers turn
 * column metadata into readable text such as Yes/No or N/A.
 */
namespace PelbeRexConsoleApp
{
	using System;
	using System.Data;
	using System.Collections.Generic;
	using PelbeRex.Core;
	using PelbeRex.Process;

	/// <summary>
	/// Console commands that list library items.
	/// </summary>
	internal partial class ConsoleCommands : PelbeRex.Core.PelbeRexConsole
	{
		/// <summary>
		/// Lists data sheets with optional filtering.
		/// </summary>
		private void ListDataSheets()
		{
			// Rows are only collected here; nothing is written until the single WriteOrPrint call
			// at the end.
			List<string[]> outputRows = new List<string[]>();

			Library library = this.OpenLibrary();
			string scope = this.GetArgument("scope");
			bool includesys = this.IsSwitchArgument("includesys");

			// A null scope means no filter. The comparison is exact and case-sensitive, so
			// "library" or "project" throws rather than matching.
			if (scope != null && scope != "Library" && scope != "Project" && scope != "Scenario")
			{
				CoreShared.ThrowArgumentException("The scope must be 'Library', 'Project, or 'Scenario'.");
			}

			// This table only serves as a sort buffer. Every column is a string, so the DataView
			// sort is textual. The invariant locale keeps the order independent of the machine's
			// culture.
			DataTable defaults = new DataTable("DataSheets") {Locale = System.Globalization.CultureInfo.InvariantCulture};

			defaults.Columns.Add(new DataColumn("Scope", typeof(string)));
			defaults.Columns.Add(new DataColumn("Package", typeof(string)));
			defaults.Columns.Add(new DataColumn("Name", typeof(string)));
			defaults.Columns.Add(new DataColumn("DisplayName", typeof(string)));
			defaults.Columns.Add(new DataColumn("IsSingle", typeof(string)));
			defaults.Columns.Add(new DataColumn("ValueMember", typeof(string)));
			defaults.Columns.Add(new DataColumn("DisplayMember", typeof(string)));
			
			foreach (Package package in library.Packages)
			{
				foreach (DataFeedMetaData df in package.DataFeedMetaData)
				{
					foreach (DataSheetMetaData dsm in df.DataSheetMetaData)
					{
						// The scope filter is applied before the system-package check. A sheet
						// outside the requested scope is skipped even when includesys is set.
						string readableScope = GetDataScopeText(dsm);

						if (scope != null && readableScope != scope)
						{
							continue;
						}

						// Sheets from system packages are left out unless the includesys switch is
						// given.
						if (package.IsSystem == false || includesys == true)
						{
							defaults.Rows.Add(
								readableScope, 
								package.Name, 
								dsm.Name, 
								dsm.DisplayName,
								GetSingleRowText(dsm), 
								GetValueMemberText(dsm), 
								GetDisplayMemberText(dsm));
						}
					}
				}
			}

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "Scope", "Package", "Name", "DisplayName", "IsSingle", "ValueMember", "DisplayMember" });
			}

			// Sorting on all seven columns gives a fixed output order. Ties on Scope are broken by
			// Package, then Name, and so on down the list.
			foreach (DataRowView defaultRow in new DataView(defaults, null, "Scope,Package,Name,DisplayName,IsSingle,ValueMember,DisplayMember", DataViewRowState.CurrentRows))
			{
				DataRow dr = defaultRow.Row;

				outputRows.Add(new string[] { 
					(string)dr["Scope"],
					(string)dr["Package"],
					(string)dr["Name"],
					(string)dr["DisplayName"],
					(string)dr["IsSingle"],
					(string)dr["ValueMember"],
					(string)dr["DisplayMember"]});
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists columns for the specified data sheet.
		/// </summary>
		private void ListColumns()
		{
			// Either switch selects the property listing. Inside it, allprops additionally emits
			// every known column keyword.
			if (this.IsSwitchArgument("extprops") || this.IsSwitchArgument("allprops"))
			{
				this.ListColumnProperties();
			}
			else
			{
				this.ListColumnDefinitions();
			}
		}

		/// <summary>
		/// Lists columns along with all extended properties.
		/// </summary>
		private void ListColumnProperties()
		{
			List<string[]> outputRows = new List<string[]>();

			Library library = this.OpenLibrary();
			DataSheetMetaData dsMetadata = this.GetDataSheetMetaDataFromArguments(library);

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "Name", "Properties"});
			}

			// Each column produces one row whose second cell packs all properties as name^value
			// pairs joined by '!'.
			foreach (DataSheetColumnMetaData dc in dsMetadata.DataSheetColumnMetaData)
			{
				System.Text.StringBuilder propCollection = new System.Text.StringBuilder();
				
				// Extended properties

				if (this.IsSwitchArgument("allprops"))
				{
					// Every known keyword is emitted as key^value!. For example, a width of 100
					// gives "width^100!". Keys that GetColumnAttribute does not handle return
					// null, which AppendFormat writes as an empty value, e.g. "someKey^!".
					foreach (string key in Package.KNOWN_COLUMN_KEYWORDS.Keys)
					{
						propCollection.AppendFormat(
							System.Globalization.CultureInfo.InvariantCulture,
							"{0}{1}{2}{3}", key, "^", GetColumnAttribute(dc, key), "!");
					}
				}

				if (dc.Properties != null)
				{
					// Declared column properties follow the known keywords in the same name^value!
					// format.
					foreach (var p in dc.Properties)
					{
						propCollection.AppendFormat(
							System.Globalization.CultureInfo.InvariantCulture,
							"{0}{1}{2}{3}", p.Name, "^", p.Value, "!");
					}
				}

				string propStr = propCollection.ToString();

				// A column with nothing appended (no allprops and no properties) shows "None"
				// instead of an empty cell.
				if (string.IsNullOrWhiteSpace(propStr))
				{
					propStr = "None";
				}
				else
				{
					// Trailing '!' characters are removed, so "a^1!b^2!" becomes "a^1!b^2".
					propStr = propStr.TrimEnd(System.Convert.ToChar("!", System.Globalization.CultureInfo.InvariantCulture));
				}

				outputRows.Add(new string[] { dc.Name, propStr });
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// List columns along with basic information.
		/// </summary>
		private void ListColumnDefinitions()
		{
			List<string[]> outputRows = new List<string[]>();

			Library library = this.OpenLibrary();
			DataSheetMetaData dsMetadata = this.GetDataSheetMetaDataFromArguments(library);

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] {"Name", "Type", "Optional", "Visible", "ValType", "ValCond", "Formula1", "Formula2", "IsExternalFile", "ExternalFileType"});
			}

			foreach (DataSheetColumnMetaData dc in dsMetadata.DataSheetColumnMetaData)
			{
				// Cell order must match the ten header names above, because WriteOrPrint receives
				// plain arrays with no column names.
				outputRows.Add(new string[] {
					dc.Name, 
					GetDataTypeName(dc), 
					GetOptionalText(dc),
					GetVisibleText(dc),
					GetValidationTypeName(dc),
					GetValidationConditionName(dc),
					GetFormula1Text(dc),
					GetFormula2Text(dc),
					GetExternalFileText(dc),
					GetExternalFileTypeText(dc)});
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists scenario dependencies.
		/// </summary>
		private void ListDependencies()
		{
			List<string[]> outputRows = new List<string[]>();

			// The scenario id is read before the library is opened, so a bad sid argument fails
			// before any library access.
			int sid = this.GetDatabaseIdArgument("sid");
			Library library = this.OpenLibrary();
			Scenario scenario = PelbeRexConsole.GetScenario(sid, library);

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "Id", "Name", "Priority" });
			}

			// Priority is the 1-based position in the Dependencies enumeration. The first
			// dependency gets 1, the second 2, and so on.
			int i = 1;
			foreach (Scenario ds in scenario.Dependencies)
			{
				outputRows.Add(new string[] { 
					Convert.ToString(ds.Id, System.Globalization.CultureInfo.InvariantCulture),
					ds.Name,
					Convert.ToString(i, System.Globalization.CultureInfo.InvariantCulture)});

				i++;
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists data sources.
		/// </summary>
		private void ListDataSources()
		{
			List<string[]> outputRows = new List<string[]>();

			int sid = this.GetDatabaseIdArgument("sid");
			Library library = this.OpenLibrary();
			Scenario scenario = PelbeRexConsole.GetScenario(sid, library);
			
			// HasDataSort is a hidden sort key that is never printed. Sheets with data get "a" and
			// sheets without get "z", so sorting places every sheet with data ahead of every empty
			// one.
			DataTable defaults = new DataTable("DataSources") {Locale = System.Globalization.CultureInfo.InvariantCulture};

			defaults.Columns.Add(new DataColumn("HasDataSort", typeof(string)));
			defaults.Columns.Add(new DataColumn("HasData", typeof(string)));
			defaults.Columns.Add(new DataColumn("Package", typeof(string)));
			defaults.Columns.Add(new DataColumn("Name", typeof(string)));
			defaults.Columns.Add(new DataColumn("DisplayName", typeof(string)));
			defaults.Columns.Add(new DataColumn("DataInherited", typeof(string)));
			defaults.Columns.Add(new DataColumn("DataSource", typeof(string)));
			
			// The data store is disposed when the block ends, so each data check inside must
			// finish here.
			using (DataStore dataStore = library.CreateDataStore())
			{
				// Feeds are visited in the order PrioritizeDataFeeds returns, but the printed
				// order comes only from the DataView sort further down.
				foreach (DataFeed df in Scenario.PrioritizeDataFeeds(scenario, dataStore))
				{
					string package = df.MetaData.Package.Name;

					foreach (DataSheet ds in df.DataSheets)
					{
						if (ds.HasDataCheckExternal(dataStore))
						{
							// Sheets that support record duplication are replaced by one row per
							// merge-dependency sheet. The continue then skips the normal single
							// row, so the sheet itself is not listed separately.
							if (CoreShared.DatasheetSupportsRecordDuplication(ds))
							{
								foreach (DataSheet synchDs in CoreShared.GetMergeDependencyDatasheets(scenario, ds, dataStore))
								{
									// DataInherited is "Yes" when the sheet belongs to a scenario
									// other than the requested one. DataSource then names that
									// owning scenario.
									defaults.Rows.Add(new string[] {
										"a",
										"Yes",
										package,
										synchDs.Name,
										synchDs.DisplayName,
										synchDs.Scenario == scenario ? "No" : "Yes",
										synchDs.Scenario.DisplayName});
								}
								
								continue;
							}

							defaults.Rows.Add(new string[] {
								"a",
								"Yes",
								package,
								ds.Name,
								ds.DisplayName,
								ds.Scenario == scenario ? "No" : "Yes",
								ds.Scenario.DisplayName});
						}
						else
						{
							// Sheets without data are still listed, with "No" in the Data column
							// and sorted after the sheets that have data.
							defaults.Rows.Add(new string[] {
								"z",
								"No",
								package,
								ds.Name,
								ds.DisplayName,
								ds.Scenario == scenario ? "No" : "Yes",
								ds.Scenario.DisplayName});
						}
					}
				}
			}

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "Data", "Package", "Name", "DisplayName", "DataInherited", "DataSource" });
			}

			// The order is data-first, then by package and sheet name. The sort key column itself
			// is left out of the output.
			foreach (DataRowView row in new DataView(defaults, null, "HasDataSort, Package, Name", DataViewRowState.CurrentRows))
			{
				DataRow dr = row.Row;

				outputRows.Add(new string[] { 
					(string)dr["HasData"],
					(string)dr["Package"],
					(string)dr["Name"],
					(string)dr["DisplayName"],
					(string)dr["DataInherited"],
					(string)dr["DataSource"]});
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists publish datasheets.
		/// </summary>
		private void ListPublishDatasheets()
		{
			Library library = this.OpenLibrary();
			List<string[]> outputRows = new List<string[]>();
			// The publish list comes from the library-level core_PublishDatasheet sheet.
			DataTable dt = library.GetDataSheet("core_PublishDatasheet").GetData();

			// An empty table returns before anything is written. Unlike the other listings, not
			// even a header row is printed.
			if (dt.Rows.Count == 0)
			{
				return;
			}

			// Sorting is by Order first and DatasheetName second.
			string sort = String.Format("{0},{1}", "Order", "DatasheetName");
			DataView dv = new DataView(dt, null, sort, DataViewRowState.CurrentRows);

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "DatasheetName", "Order" });
			}

			foreach (DataRowView rv in dv)
			{
				DataRow dr = rv.Row;
				// Convert.ToString turns a DBNull name into an empty string instead of throwing.
				string name = Convert.ToString(dr["DatasheetName"]);
				string order = GetOrderText(dr);
				outputRows.Add(new string[] { name, order});
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists the run log.
		/// </summary>
		private void ListRunLog()
		{
			List<string[]> outputRows = new List<string[]>();

			int sid = this.GetDatabaseIdArgument("sid");
			Library library = this.OpenLibrary();
			Scenario ds = PelbeRexConsole.GetResultScenario(sid, library);

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "RunLog" });
			}

			// A null run log produces only the header row, or no rows at all with noheaders.
			if (ds.RunLog != null)
			{
				// All three line-ending forms are separators. "\r\n" is listed first so a CRLF
				// pair counts as one break. StringSplitOptions.None keeps blank lines, so a
				// trailing newline yields a final empty row.
				string[] lines = ds.RunLog.Split(new string[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
				foreach (string line in lines)
				{
					outputRows.Add(new string[] { line });
				}
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists descriptions.
		/// </summary>
		private void ListDescription()
		{
			List<string[]> outputRows = new List<string[]>();

			Library library = this.OpenLibrary();

			// Only the presence of each argument is checked here; ids are parsed later in the
			// branch that uses them.
			bool hasFid = this.GetArgument("fid") != null;
			bool hasPid = this.GetArgument("pid") != null;
			bool hasSid = this.GetArgument("sid") != null;

			string description;
			// With no id argument, the library's own description is listed. When several are
			// given, fid takes precedence over pid, and pid over sid.
			if (hasFid == false && hasPid == false && hasSid == false)
			{
				description = library.Description;
			}
			else if (hasFid == true)
			{
				description = PelbeRex.Core.PelbeRexConsole.GetFolder(this.GetDatabaseIdArgument("fid"), library).Description;
			}
			else if (hasPid == true)
			{
				description = PelbeRex.Core.PelbeRexConsole.GetProject(this.GetDatabaseIdArgument("pid"), library).Description;
			}
			else
			{
				description = PelbeRex.Core.PelbeRexConsole.GetScenario(this.GetDatabaseIdArgument("sid"), library).Description;
			}

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "Description" });
			}

			// A null description leaves only the header row.
			if (description != null)
			{
				outputRows.Add(new string[] { description });
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists data providers.
		/// </summary>
		private void ListDataProviders()
		{
			List<string[]> outputRows = new List<string[]>();

			Library library = this.OpenLibrary();
			List<DataProviderMetaData> providers = new List<DataProviderMetaData>();

			// Providers from every package are pooled into one list before sorting, so the output
			// is not grouped by package.
			foreach (Package p in library.Packages)
			{
				foreach (DataProviderMetaData dp in p.DataProviderMetaData)
				{
					providers.Add(dp);
				}
			}

			// Providers are ordered by Name using string.CompareTo, which is a culture-sensitive
			// comparison.
			providers.Sort(delegate(DataProviderMetaData p1, DataProviderMetaData p2)
			{
				return p1.Name.CompareTo(p2.Name);
			});

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "Name", "DisplayName" });
			}

			foreach (DataProviderMetaData dp in providers)
			{
				outputRows.Add(new string[] {dp.Name, dp.DisplayName});
			}

			this.WriteOrPrint(outputRows);
		}

		/// <summary>
		/// Lists the library update log.
		/// </summary>
		private void ListUpdateLog()
		{
			List<string[]> outputRows = new List<string[]>();

			// This listing works from the library name and opens its own data store through
			// Session rather than going through OpenLibrary.
			string libraryName = this.GetOpenLibraryName();

			if (this.IsSwitchArgument("noheaders") == false)
			{
				outputRows.Add(new string[] { "PackageName", "PackageVersion", "SchemaVersion", "Comment" });
			}

			using (DataStore dataStore = Session.CreateDataStore(libraryName))
			{
				// If the core_UpdateLog table is absent, only the header row is written.
				if (dataStore.TableExists("core_UpdateLog") == true)
				{
					// Entries are sorted by PackageName, then by SchemaVersion.
					foreach (DataRowView dv in new DataView(dataStore.CreateDataTable("core_UpdateLog"), null, "PackageName" + "," + "SchemaVersion", DataViewRowState.CurrentRows))
					{
						DataRow dr = dv.Row;
						string name = Convert.ToString(dr["PackageName"]);
						string version = Convert.ToString(dr["PackageVersion"]);
						// SchemaVersion is read as a double and printed with eight decimals, so
						// 1.5 becomes "1.50000000". No culture is passed, so the decimal separator
						// follows the current culture.
						string schema = Convert.ToDouble(dr["SchemaVersion"]).ToString("0.00000000");
						string comment = Convert.ToString(dr["Comment"]);
						outputRows.Add(new string[] { name, version, schema, comment });
					}
				}
			}

			this.WriteOrPrint(outputRows);
		}
		/// <summary>
		/// Returns a formatted extended property.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <param name="key">The key</param>
		/// <returns>The value</returns>
		private static string GetColumnAttribute(DataSheetColumnMetaData m, string key)
		{
			// The context only matters for the dataSize case, where it is passed by reference to
			// GetDataSizeText.
			ColumnContext context = new ColumnContext();
			context.ColumnMetaData = m;

			// Keys are matched case-sensitively. Any key not listed here returns null, which shows
			// up as an empty value in the property listing.
			switch (key)
			{
				case "name":
					return m.Name;

				case "displayName":
					return m.DisplayName;

				case "allowDbNull":
					return BoolToText(m.AllowDBNull);

				case "displayNameSource":
					return StringOrNotAvailable(m.DisplayNameSource);

				case "displayNameColumn":
					return StringOrNotAvailable(m.DisplayNameColumn);

				case "displayNameFormat":
					return StringOrNotAvailable(m.DisplayNameFormat);

				case "dataType":
					return GetDataTypeName(m);

				case "dataSize":
					return GetDataSizeText(m.DataSize, ref context);

				case "formula1":
					return StringOrNotAvailable(m.Formula1);

				case "formula2":
					return StringOrNotAvailable(m.Formula2);

				case "validationType":
					return GetValidationTypeName(m);

				case "validationCondition":
					return GetValidationConditionName(m);

				case "isExternalFile":
					return BoolToText(m.IsExternalFile);

				case "isPrimary":
					return BoolToText(m.IsPrimaryKey);

				case "isOptional":
					return BoolToText(m.IsOptional);

				case "initOptionalVisible":
					return BoolToText(m.InitOptionalVisible);

				case "fillWeight":
					return m.FillWeight.ToString(System.Globalization.CultureInfo.InvariantCulture);

				case "isVisible":
					return BoolToText(m.IsVisible);

				case "isIndex":
					return BoolToText(m.IsIndex);

				case "isAutoNum":
					return BoolToText(m.IsAutoNum);

				case "isReadOnly":
					return BoolToText(m.IsReadOnly);

				case "format":
					return StringOrNotAvailable(m.Format);

				case "width":
					return m.Width.ToString(System.Globalization.CultureInfo.InvariantCulture);

				case "columnAlignment":
					return GetColumnAlignmentText(m.ColumnAlignment);

				case "headerAlignment":
					return GetColumnAlignmentText(m.HeaderAlignment);

				case "defaultValue":
					return ObjectToText(m.DefaultValue);

				case "autoSizeMode":
					return GetAutoSizeModeText(m.AutoSizeMode);

				case "minimumWidth":
					return m.MinimumWidth.ToString(System.Globalization.CultureInfo.InvariantCulture);

				case "externalFileAbsolute":
					return BoolToText(m.IsExternalFileAbsolute);

				case "externalFileFilter":
					return StringOrNotAvailable(m.ExternalFileFilter);

				default:
					return null;
			}
		}

		/// <summary>
		/// Returns a readable data type.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetDataTypeName(DataSheetColumnMetaData m)
		{
			// Types must match exactly. Any type not listed here, such as Int64 or Decimal, is
			// reported as "Unknown".
			if (m.DataType == typeof(System.Int32))
            {
                return "Integer";
            }
            else if (m.DataType == typeof(System.Double))
            {
                return "Double";
            }
            else if (m.DataType == typeof(System.Boolean))
            {
                return "Boolean";
            }
            else if (m.DataType == typeof(System.String))
            {
                return "String";
            }
            else if (m.DataType == typeof(System.DateTime))
            {
                return "Date";
            }
            else
            {
                return "Unknown";
            }
		}

		/// <summary>
		/// Returns a readable optional status.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetOptionalText(DataSheetColumnMetaData m)
		{
			if (m.IsOptional == true)
			{
				return "Yes";
			}
			else
			{
				return "No";
			}
		}

		/// <summary>
		/// Returns a readable visibility status.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetVisibleText(DataSheetColumnMetaData m)
		{
			if (m.IsVisible == true)
			{
				return "Yes";
			}
			else
			{
				return "No";
			}
		}

		/// <summary>
		/// Returns a readable validation type.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetValidationTypeName(DataSheetColumnMetaData m)
		{
			// Any validation type not matched by the earlier checks is reported as "DataSheet".
			if (m.ValidationType == ColumnValidationType.IsAnyValue)
			{
				return "AnyValue";
			}
			else if (m.ValidationType == ColumnValidationType.IsWholeNumber)
            {
                return "WholeNumber";
            }
            else if (m.ValidationType == ColumnValidationType.IsString)
            {
                return "String";
            }
            else if (m.ValidationType == ColumnValidationType.IsDecimal)
            {
                return "Decimal";
            }
            else if (m.ValidationType == ColumnValidationType.IsDate)
            {
                return "Date";
            }
            else if (m.ValidationType == ColumnValidationType.IsUnique)
            {
                return "Unique";
            }
            else if (m.ValidationType == ColumnValidationType.IsList)
            {
                return "List";
            }
            else
            {
                return "DataSheet";
            }
		}

		/// <summary>
		/// Returns a readable validation condition.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetValidationConditionName(DataSheetColumnMetaData m)
		{
			// Any condition not matched by the earlier checks is reported as "NotEqual".
			if (m.ValidationCondition == ColumnValidationCondition.None)
			{
				return "None";
			}
			else if (m.ValidationCondition == ColumnValidationCondition.Between)
            {
                return "Between";
            }
            else if (m.ValidationCondition == ColumnValidationCondition.Equal)
            {
                return "Equal";
            }
            else if (m.ValidationCondition == ColumnValidationCondition.Greater)
            {
                return "Greater";
            }
            else if (m.ValidationCondition == ColumnValidationCondition.GreaterEqual)
            {
                return "GreaterEqual";
            }
            else if (m.ValidationCondition == ColumnValidationCondition.Less)
            {
                return "Less";
            }
            else if (m.ValidationCondition == ColumnValidationCondition.LessEqual)
            {
                return "LessEqual";
            }
            else if (m.ValidationCondition == ColumnValidationCondition.NotBetween)
            {
                return "NotBetween";
            }
            else
            {
                return "NotEqual";
            }
		}

		/// <summary>
		/// Returns a readable formula 1.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetFormula1Text(DataSheetColumnMetaData m)
		{
			// Only null maps to "N/A"; an empty formula is returned unchanged as an empty cell.
			if (m.Formula1 == null)
			{
				return "N/A";
			}
			else
			{
				return m.Formula1;
			}
		}

		/// <summary>
		/// Returns a readable formula 2.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData.</param>
		/// <returns>The readable string.</returns>
		private static string GetFormula2Text(DataSheetColumnMetaData m)
		{
			if (m.Formula2 == null)
			{
				return "N/A";
			}
			else
			{
				return m.Formula2;
			}
		}
		
		/// <summary>
		/// Returns a readable external state.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetExternalFileText(DataSheetColumnMetaData m)
		{
			// A column counts as an external file when either the relative or the absolute
			// external-file flag is set.
			if (m.IsExternalFile == true || m.IsExternalFileAbsolute == true)
			{
				return "Yes";
			}
			else
			{
				return "No";
			}
		}

		/// <summary>
		/// Returns a readable external file type.
		/// </summary>
		/// <param name="m">DataSheetColumnMetaData</param>
		/// <returns>The readable string</returns>
		private static string GetExternalFileTypeText(DataSheetColumnMetaData m)
		{
			// The raster attribute is checked before the image attribute, so a column with both is
			// reported as "Raster". Columns that are not external files get "N/A".
			if (m.IsExternalFile == true || m.IsExternalFileAbsolute == true)
			{
				if (CoreShared.ColumnAttributeExists(m, "isRaster"))
				{
					return "Raster";
				}
				else if (CoreShared.ColumnAttributeExists(m, "isImage"))
				{
					return "Image";
				}
				else
				{
					return "Other";
				}
			}
			else
			{
				return "N/A";
			}
		}

		/// <summary>
		/// Prints help for --list.
		/// </summary>
		private static void PrintListHelp()
		{
			// Help text is written straight to the console and ignores the noheaders, csv and file
			// arguments.
			Console.WriteLine("Lists existing items");
			Console.WriteLine("usage: --list [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --packages       Lists the available packages.");
			Console.WriteLine("  --transformers   Lists the available transformers.");
			Console.WriteLine("  --library        Lists summary information for a library.");
			Console.WriteLine("  --folders        Lists the folders in a library.");
			Console.WriteLine("  --projects       Lists the projects in a library.");
			Console.WriteLine("  --scenarios      Lists the scenarios in a library.");
			Console.WriteLine("  --datasheets     Lists the data sheets in a library.");
			Console.WriteLine("  --columns        Lists the columns for a data sheet.");
			Console.WriteLine("  --dependencies   Lists the dependencies for a scenario.");
			Console.WriteLine("  --datasources    Lists the data sources for a scenario.");
			Console.WriteLine("  --extrefs        Lists the external data references for a scenario.");
			Console.WriteLine("  --pubsheets      Lists the publish datasheets for a library.");
			Console.WriteLine("  --runlog         Lists the run log for a result scenario.");
			Console.WriteLine("  --description    Lists the description for an item.");
			Console.WriteLine("  --dataproviders  Lists the available data providers.");
			Console.WriteLine("  --updatelog      Lists the library update log.");
			Console.WriteLine("  --help           Prints help for an argument.");
		}

		/// <summary>
		/// Prints help for --list --packages.
		/// </summary>
		private static void PrintPackagesHelp()
		{
			Console.WriteLine("Lists available packages");
			Console.WriteLine("usage: --list --packages [arguments]");
			Console.WriteLine();
			// This help marks --lib as optional for packages, while the transformers and library
			// help texts below do not.
			Console.WriteLine("  --lib=name   The library file name.    [Optional]");
			Console.WriteLine("  --file=name  The output file name.     [Optional]");
			Console.WriteLine("  --noheaders  Omit column headers.");
			Console.WriteLine("  --csv        Formats output as CSV.");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --list --packages --noheaders");
			Console.WriteLine("  --list --packages --lib=test.ssim");
			Console.WriteLine("  --list --packages --csv --file=packages.csv");
		}

		/// <summary>
		/// Prints help for --list --transformers.
		/// </summary>
		private static void PrintTransformersHelp()
		{
			Console.WriteLine("Lists available transformers");
			Console.WriteLine("usage: --list --transformers [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name   The library file name.");
			Console.WriteLine("  --file=name  The output file name.     [Optional]");
			Console.WriteLine("  --noheaders  Omit column headers.");
			Console.WriteLine("  --csv        Formats output as CSV.");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --list --transformers --lib=test.ssim");
		}

		/// <summary>
		/// Prints help for --list --library.
		/// </summary>
		private static void PrintLibraryHelp()
		{
			Console.WriteLine("Lists summary information for a library");
			Console.WriteLine("usage: --list --library [arguments]");
			Console.WriteLine();
			Console.WriteLine("  --lib=name   The library file name.");
			Console.WriteLine("  --file=name  The output file name.         [Optional]");
			Console.WriteLine("  --noheaders  Omit column headers.");
			Console.WriteLine("  --csv        Formats output as CSV.");
			Console.WriteLine("  --tree       Lists the full library tree.  [stdout only]");
			Console.WriteLine();
			Console.WriteLine("Examples:");
			Console.WriteLine("  --list --library --lib=test.ssim");
			Console.WriteLine("  --list --library --lib=\"my lib.ssim\" --noheaders");
			Console.WriteLine("  --list --library --lib=c:\\mylibs\\test.ssim --csv --file=library.csv");
			Console.WriteLine("  --list --library --lib=test.ssim --tree");
		}
	}
}
