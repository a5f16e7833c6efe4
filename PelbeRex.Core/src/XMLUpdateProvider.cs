/*
 * Applies schema updates to a DataStore in ascending version order, taken either from XML files in
 * the package's update folder or from attributed static methods of a derived class. On the XML
 * path, the folder is scanned and each file name is checked as update-<version>.xml. The root
 * comment of each file is read, duplicate versions are rejected, and the list is sorted by
 * version. PerformUpdate then runs every file newer than the current schema, sending each action
 * element by its code attribute to an SQL, drop or rename step. After each applied file or method,
 * a row holding its version and comment goes to the update log.
 */
using System;
using System.IO;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PelbeRex.Core
{
	/// <summary>
	/// Describes one update file: its full path, the version parsed from its name and the comment
	/// attribute of its root element.
	/// </summary>
	internal class XMLUpdateProviderFile
	{
		public string FileName;
		public double SchemaVersion;
		public string Comment;

		public XMLUpdateProviderFile(string fileName, double schemaVersion, string comment)
		{
			FileName = fileName;
			SchemaVersion = schemaVersion;
			Comment = comment;
		}
	}

	internal class XMLUpdateProvider : UpdateProvider
	{
		/// <summary>
		/// The {0} placeholder receives a newline followed by the offending full path.
		/// </summary>
		private static readonly string InvalidUpdateFileNameMessage = "A Package update file must follow the CASE SENSITIVE naming convention 'update-Major.Minor.xml': {0}";

		#region Constructors

		public XMLUpdateProvider()
		{	
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Performs an automated update of a data store structure
		/// </summary>
		/// <param name="store">The DataStore to update</param>
		/// <param name="currentSchemaVersion">The current version of the schema</param>
		public override void PerformUpdate(DataStore store, double currentSchemaVersion)
		{
			// The list comes back sorted ascending, so files are applied oldest first and each
			// builds on the previous one.
			foreach (XMLUpdateProviderFile file in GetUpdateFiles())
			{
				// The comparison is strict, so a file whose version equals the current schema is
				// skipped. For example, with a current version of 1.2 and files 1.1, 1.2 and 1.3,
				// only 1.3 runs.
				if (currentSchemaVersion < file.SchemaVersion)
				{
					XElement element = GetElementFromUpdateFile(file.FileName);
					ProcessUpdateRequests(element, store, file.FileName);

					// The log row is written only after all of the file's actions have run. If an
					// action throws, that file is not logged, while earlier files remain logged.
					string packageName = LegacyPackageName == null ? Package.Name : LegacyPackageName;
					InsertRecordIntoUpdateLog(store, packageName, Package.Version, file.SchemaVersion, file.Comment);
				}
			}
		}
		#endregion

		#region Private Members

		private List<XMLUpdateProviderFile> GetUpdateFiles()
		{
			// Get the Package's update folder and confirm it exists

			string path = GetFullFilePathToUpdateFolder();

			// Start running through the update files

			Dictionary<		double,		// SchemaVersion
							bool		// WasFound
							> schemaVersions = new Dictionary<double, bool>();

			List<XMLUpdateProviderFile> files = new List<XMLUpdateProviderFile>();

			// Every top-level file in the folder must be a valid update file, so any other file
			// there, such as a text note, stops the whole update.
			foreach (string fileName in Directory.GetFiles(path))
			{
				XMLUpdateProviderFile file = GetUpdateFileInformation(fileName);

				// check if already encountered this schema version in the update files

				if (schemaVersions.ContainsKey(file.SchemaVersion))
					CoreShared.ThrowPackageException("A duplicate Package update file exists: {0}", new object[] {fileName});

				// The dictionary serves only as a set of versions seen so far. Duplicates are
				// compared as parsed doubles, so update-1.1.xml and update-1.10.xml collide.
				schemaVersions.Add(file.SchemaVersion, true);

				files.Add(file);
			}

			// Confirm we have at least one update file

			if (files.Count == 0)
				CoreShared.ThrowPackageException("A Package update was scheduled but no update files were found in: {0}:", new object[] { Environment.NewLine + GetFullFilePathToUpdateFolder() });

			// Sort by schema version

			files.Sort(delegate(XMLUpdateProviderFile r1, XMLUpdateProviderFile r2)
				{ return r1.SchemaVersion.CompareTo(r2.SchemaVersion); });

			// The list is sorted ascending by numeric SchemaVersion.
			return files;
		}

		private static XMLUpdateProviderFile GetUpdateFileInformation(string fileName)
		{
			// check if file is xml
			string extension = Path.GetExtension(fileName);
			// The extension comparison is exact and case-sensitive, so a name ending in .XML is
			// rejected.
			if (extension != ".xml")
				CoreShared.ThrowPackageException(InvalidUpdateFileNameMessage, new object[] { Environment.NewLine + fileName });
			
			// check separator for file...should be '-'
			string fileWithoutPath = Path.GetFileNameWithoutExtension(fileName);

			// The prefix check is case-sensitive, so a name starting with Update is rejected.
			if (!fileWithoutPath.StartsWith("update"))
				CoreShared.ThrowPackageException(InvalidUpdateFileNameMessage, new object[] { Environment.NewLine + fileName });

			// The name without extension must split into exactly two parts. For example,
			// update-1.2 gives update and 1.2, while update-1-2 gives three parts and fails.
			string[] segments = fileWithoutPath.Split(new char[] { '-' });
			if (segments.Length != 2)
				CoreShared.ThrowPackageException(InvalidUpdateFileNameMessage, new object[] { Environment.NewLine + fileName });

			// check that it can be parsed into a version
			double version;
			// The version is parsed with the invariant culture, so 1.2 means 1.2 on any machine
			// and 1,2 fails. Because it becomes a double, 1.10 equals 1.1 and therefore sorts
			// before 1.9.
			if (!Double.TryParse(segments[1], NumberStyles.Float, CultureInfo.InvariantCulture, out version))
				CoreShared.ThrowPackageException(InvalidUpdateFileNameMessage, new object[] { Environment.NewLine + fileName });

			// get comment
			XElement root = GetElementFromUpdateFile(fileName);
			// Reading the comment loads and checks the whole document here, and PerformUpdate
			// loads it again before running it.
			string comment = GetRequiredStringValue(root, "comment", fileName);

			return new XMLUpdateProviderFile(fileName, version, comment);
		}

		/// <summary>
		/// Children are handled in document order, and any child other than action fails the
		/// update.
		/// </summary>
		private static void ProcessUpdateRequests(XElement element, DataStore store, string updateFileName)
		{
			foreach (XElement xType in element.Elements())
			{
				if (xType.Name.LocalName == "action")
					ProcessActions(xType, store, updateFileName);
				else
					CoreShared.ThrowPackageException("Element '{0}' not expected: {1}", new object[] { xType.Name.LocalName, updateFileName });
			}
		}

		private static void ProcessActions(XElement element, DataStore store, string updateFileName)
		{
			// Codes are matched exactly and case-sensitively against the fixed set below.
			string code = GetRequiredStringValue(element, "code", updateFileName);
			if (code == "Exec")
				ProcessExecCode(element, store, updateFileName);
			else if (code == "DropTable")
				ProcessDropTableCode(element, store, updateFileName);
			else if (code == "DropColumn")
				ProcessDropColumnCode(element, store, updateFileName);
			else if (code == "RenameTable")
				ProcessRenameTableCode(element, store, updateFileName);
			else if (code == "RenameColumn")
				ProcessRenameColumnCode(element, store, updateFileName);
			else if (code == "RenameChartVariable")
				ProcessRenameChartVariableCode(element, store, updateFileName);
			else if (code == "RenameMapVariable")
				ProcessRenameMapVariableCode(element, store, updateFileName);		
			else if (code == "RenameImageVariable")
				ProcessRenameImageVariableCode(element, store, updateFileName);
			else if (code == "RenameTransformer")
				ProcessRenameTransformerCode(element, store, updateFileName);
			else
				CoreShared.ThrowPackageException("Action code '{0}' not valid: {1}", new object[] { code, updateFileName });
		}

		private static void ProcessExecCode(XElement actionElement, DataStore store, string updateFileName)
		{
			// When the condition is false, the whole action is skipped silently, before its items
			// are even checked.
			bool updateBlockOk = IsUpdateBlockValid(actionElement, store, updateFileName);
			if (!updateBlockOk)
				return;

			// An action holding only text and no child elements counts as empty.
			if (!actionElement.HasElements)
				CoreShared.ThrowPackageException("An action element requires at least one item: {0}", new object[] { updateFileName });

			foreach (XElement xItem in actionElement.Elements())
			{
				if (xItem.Name.LocalName == "item")
				{
					// Value joins all descendant text. It is sent untrimmed as one statement per
					// item, in document order.
					string itemValue = xItem.Value;
					if (String.IsNullOrWhiteSpace(itemValue))
						CoreShared.ThrowPackageException("An item element must have a value: {0}", new object[] { updateFileName });

					store.ExecuteNonQuery(itemValue);
				}
				else
					CoreShared.ThrowPackageException("Element '{0}' not expected: {1}", new object[] { xItem.Name.LocalName, updateFileName });
			}
		}

		private static void ProcessDropTableCode(XElement actionElement, DataStore store, string updateFileName)
		{
			// The table name is required and trimmed, and the drop itself is done by the shared
			// UpdateProvider helper.
			string tableName = GetRequiredStringValue(actionElement, "dropTableName", updateFileName);
			
			UpdateProvider.DropTable(store, tableName);
		}

		private static void ProcessDropColumnCode(XElement actionElement, DataStore store, string updateFileName)
		{
			string tableName = GetRequiredStringValue(actionElement, "tableName", updateFileName);
			string columnName = GetRequiredStringValue(actionElement, "dropColumnName", updateFileName);

			UpdateProvider.DropColumn(store, tableName, columnName);
		}

		private static void ProcessRenameTableCode(XElement actionElement, DataStore store, string updateFileName)
		{
			// Both names are required, so a blank attribute fails the update rather than renaming
			// to an empty name.
			string oldTableName = GetRequiredStringValue(actionElement, "oldTableName", updateFileName);
			string newTableName = GetRequiredStringValue(actionElement, "newTableName", updateFileName);

			UpdateProvider.RenameTable(store, oldTableName, newTableName);
		}

		private static void ProcessRenameColumnCode(XElement actionElement, DataStore store, string updateFileName)
		{
			string tableName = GetRequiredStringValue(actionElement, "tableName", updateFileName);
			string oldColumnName = GetRequiredStringValue(actionElement, "oldColumnName", updateFileName);
			string newColumnName = GetRequiredStringValue(actionElement, "newColumnName", updateFileName);

			UpdateProvider.RenameColumn(store, tableName, oldColumnName, newColumnName);
		}

		private static void ProcessRenameChartVariableCode(XElement actionElement, DataStore store, string updateFileName)
		{
			// The chart, map and image variants below all take the same two attributes and differ
			// only in the helper they call.
			string oldVariableName = GetRequiredStringValue(actionElement, "oldVariableName", updateFileName);
			string newVariableName = GetRequiredStringValue(actionElement, "newVariableName", updateFileName);

			UpdateProvider.RenameChartVariable(store, oldVariableName, newVariableName);
		}
		
		private static void ProcessRenameMapVariableCode(XElement actionElement, DataStore store, string updateFileName)
		{
			string oldVariableName = GetRequiredStringValue(actionElement, "oldVariableName", updateFileName);
			string newVariableName = GetRequiredStringValue(actionElement, "newVariableName", updateFileName);

			UpdateProvider.RenameMapVariable(store, oldVariableName, newVariableName);
		}
		
		private static void ProcessRenameImageVariableCode(XElement actionElement, DataStore store, string updateFileName)
		{
			string oldVariableName = GetRequiredStringValue(actionElement, "oldVariableName", updateFileName);
			string newVariableName = GetRequiredStringValue(actionElement, "newVariableName", updateFileName);

			UpdateProvider.RenameImageVariable(store, oldVariableName, newVariableName);
		}
		
		private static void ProcessRenameTransformerCode(XElement actionElement, DataStore store, string updateFileName)
		{
			// All three attributes are required, the display name included.
			string oldTransformerName = GetRequiredStringValue(actionElement, "oldTransformerName", updateFileName);
			string newTransformerName = GetRequiredStringValue(actionElement, "newTransformerName", updateFileName);
			string newTransformerDisplayName = GetRequiredStringValue(actionElement, "newTransformerDisplayName", updateFileName);

			UpdateProvider.RenameTransformer(store, oldTransformerName, newTransformerName, newTransformerDisplayName);
		}		

		/// <summary>
		/// A missing or blank condition means the action always runs. The known conditions read a
		/// criteria attribute holding one or more table names separated by pipes.
		/// </summary>
		private static bool IsUpdateBlockValid(XElement actionElement, DataStore store, string updateFileName)
		{
			string trueCondition = GetOptionalStringValue(actionElement, "condition");
			if (trueCondition == null)
				return true;

			if (trueCondition == "TableExists")
				return TableExists(GetRequiredStringValue(actionElement, "criteria", updateFileName), store);

			if (trueCondition == "TableNotExists")
				return !TableExists(GetRequiredStringValue(actionElement, "criteria", updateFileName), store);

			// Only TableExists and TableNotExists are accepted.
			CoreShared.ThrowPackageException("Condition '{0}' not valid: {1}", new object[] { trueCondition, updateFileName });
			return false;
		}

		private static XElement GetElementFromUpdateFile(string fileName)
		{
			// Malformed XML throws from the XML parser itself rather than through
			// ThrowPackageException.
			XDocument document = XDocument.Load(fileName);

			// Element looks up a root named update with no namespace, so a root with a namespace
			// is not found.
			XElement element = document.Element("update");
			if (element == null)
				CoreShared.ThrowPackageException("The update element not found: '{0}'.", new object[] { fileName });

			return element;
		}

		private static string GetRequiredStringValue(XElement element, string name, string updateFileName)
		{
			XAttribute xAttribute = element.Attribute(name);

			// An attribute that is empty or only whitespace is treated the same as a missing one.
			if (xAttribute == null || String.IsNullOrWhiteSpace(xAttribute.Value))
				CoreShared.ThrowPackageException("Attribute '{0}' not found: {1}", new object[] { name, updateFileName });

			return xAttribute.Value.Trim();
		}

		private static string GetOptionalStringValue(XElement element, string name)
		{
			XAttribute xAttribute = element.Attribute(name);

			// Returns null for a missing or blank attribute, which callers read as not given.
			if (xAttribute == null || String.IsNullOrWhiteSpace(xAttribute.Value))
				return null;

			return xAttribute.Value.Trim();
		}

		private static bool TableExists(string tableNames, DataStore store)
		{
			// Every listed table must exist. For example, with criteria A|B where only A exists,
			// TableExists is false and TableNotExists is true.
			string[] tableNamesCollection = tableNames.Split('|');

			foreach (string tableName in tableNamesCollection)
			{
				if (!store.TableExists(tableName))
					return false;
			}

			return true;
		}

		private string GetFullFilePathToUpdateFolder()
		{
			// The folder is derived from the package, and its existence is checked so that a
			// missing folder gives a package error.
			string path = CoreShared.GetPackageUpdatesFolder(this.Package);

			if (!Directory.Exists(path))
				CoreShared.ThrowPackageException("The CASE SENSITIVE Package update folder not found: {0}", new object[] { path });

			return path;
		}
		#endregion
	}
	/// <summary>
	/// Marks a static method of a DotNetUpdateProvider as the update step for a schema version.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	internal sealed class UpdateAttribute : Attribute
	{
		/// <summary>
		/// Compared against the current schema version the same way as the version in an XML file
		/// name.
		/// </summary>
		public double SchemaVersion { get; private set; }
		public string Comment { get; private set; }

		public UpdateAttribute(double schemaVersion, string comment)
		{
			SchemaVersion = schemaVersion;
			Comment = comment;
		}
	}

	/// <summary>
	/// An update provider whose steps are the static methods of the derived class that carry the
	/// Update(version, comment) attribute; each takes the DataStore to update.
	/// </summary>
	internal abstract class DotNetUpdateProvider : UpdateProvider
	{
		protected DotNetUpdateProvider()
		{
		}

		/// <summary>
		/// Runs, oldest first, every step whose version is greater than the current schema version,
		/// and logs each one as the XML provider does.
		/// </summary>
		public override void PerformUpdate(DataStore store, double currentSchemaVersion)
		{
			List<KeyValuePair<UpdateAttribute, MethodInfo>> steps = new List<KeyValuePair<UpdateAttribute, MethodInfo>>();

			// DeclaredOnly limits the search to the concrete class, so attributed methods on
			// intermediate base classes are not found.
			foreach (MethodInfo method in GetType().GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				UpdateAttribute attribute = (UpdateAttribute)Attribute.GetCustomAttribute(method, typeof(UpdateAttribute));

				if (attribute != null)
				{
					steps.Add(new KeyValuePair<UpdateAttribute, MethodInfo>(attribute, method));
				}
			}

			// Sorts ascending by version so that steps run oldest first, matching the XML path.
			steps.Sort(delegate(KeyValuePair<UpdateAttribute, MethodInfo> r1, KeyValuePair<UpdateAttribute, MethodInfo> r2)
				{ return r1.Key.SchemaVersion.CompareTo(r2.Key.SchemaVersion); });

			foreach (KeyValuePair<UpdateAttribute, MethodInfo> step in steps)
			{
				if (currentSchemaVersion < step.Key.SchemaVersion)
				{
					try
					{
						// The method is invoked with no target and the DataStore as its single
						// argument, so each step must be static and take exactly that one
						// parameter.
						step.Value.Invoke(null, new object[] { store });
					}
					catch (TargetInvocationException ex)
					{
						// Rethrows the step's own exception with its original stack trace instead
						// of the reflection wrapper.
						ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
					}

					string packageName = LegacyPackageName == null ? Package.Name : LegacyPackageName;
					// Logged only after the step returns, so a failing step leaves no log row.
					InsertRecordIntoUpdateLog(store, packageName, Package.Version, step.Key.SchemaVersion, step.Key.Comment);
				}
			}
		}
	}
}
