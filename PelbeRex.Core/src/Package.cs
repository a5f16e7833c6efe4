/*
 * Reads one package's XML configuration file into metadata objects, checking the file as it goes.
 * Load picks the localized or plain config file, fills the shared static keyword table, and then
 * calls LoadMetaData. LoadMetaData reads the root attributes and hands each child element to an
 * Add or Set method, which builds transformer, datasheet, layout and provider metadata. Object
 * names get the package namespace prefix, and each datasheet is first wrapped in its own
 * single-sheet data feed; dataFeed elements later merge several of these. Every problem found goes
 * through Error or RaiseException to CoreShared.ThrowPackageException, with the package name
 * prefixed to the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using System.Data;
using System.Globalization;

namespace PelbeRex.Core
{
    /// <summary>
    /// This class is reserved for internal use.
    /// </summary>
    internal class Package
    {
        /// <summary>
        /// Set from the trimmed name attribute of the root element. LoadMetaData requires it to be
        /// ASCII letters and digits only, and Namespace is built from it.
        /// </summary>
        private string m_name;
        private string m_displayName;
        private string m_description;
        private string m_version;
        /// <summary>
        /// VersionMajor, VersionMinor and VersionBuild are parsed by SetVersion from the dotted
        /// Version string, and CompareVersion compares them in that order.
        /// </summary>
        private int m_versionMajor;
        private int m_versionMinor;
        private int m_versionBuild;
        private double m_schemaVersion;
        /// <summary>
        /// Holds a value only for the core package. There it keeps the schema version parsed from
        /// the version string, while m_schemaVersion is replaced by GetSchemaVersionCurrent.
        /// </summary>
        private double m_schemaVersionOriginal;
        private string m_location;
        private bool m_locationIsWeb;
        private string m_url;
        /// <summary>
        /// The package name followed by an underscore, so a package named "demo" gets "demo_".
        /// AddPackageName and AddPelbeRexNames prepend it to datasheet, transformer, feed and
        /// provider names.
        /// </summary>
        private string m_namespace;
        /// <summary>
        /// The full path that Load chose: the localized variant if it exists, otherwise the plain
        /// file. LoadMetaData parses this path and error messages quote it.
        /// </summary>
        private string m_configFileName;
        private bool m_isSystem;
        private bool m_hasLoadedDLL;
        /// <summary>
        /// Keyed by feed name. It holds one single-sheet feed per datasheet until
        /// SetBuiltForPackages replaces some of them with the feeds declared by dataFeed elements.
        /// </summary>
        private readonly DataFeedMetaDataCollection m_dataFeedMetaData = new DataFeedMetaDataCollection();
        private readonly TransformerMetaDataCollection m_transformerMetaData = new TransformerMetaDataCollection();
        private readonly DataProviderMetaDataCollection m_dataProviderMetaData = new DataProviderMetaDataCollection();
        private UpdateProviderMetaData m_updateProviderMetaData;
        /// <summary>
        /// The single datasheet marked isRunControl. SetBuiltForPackages uses its name as the
        /// default configuration sheet for pipeline transformers and variable layouts.
        /// </summary>
        private DataSheetMetaData m_runControl;
        /// <summary>
        /// The seven layout fields are each set at most once by AddLayout, which picks the field
        /// from the layout's type attribute. A second layout of the same type is an error.
        /// </summary>
        public Layout LibraryDataSheetLayout;
        public Layout ProjectDataSheetLayout;
        public Layout ScenarioDataSheetLayout;
        public Layout ExportTransformerLayout;
        public Layout ChartVariableLayout;
        public Layout MapVariableLayout;
        public Layout ImageVariableLayout;
        /// <summary>
        /// Filled by SetBuiltForPackages and AddBuiltForPackage. Every package except core gets an
        /// entry for core at version 3.0.0 before its own builtFor elements are read.
        /// </summary>
        private readonly BuiltForPackageCollection m_builtForPackages = new BuiltForPackageCollection();
        private PelbeRexDirectory m_origin;
        private PackageMetaDataEx m_externalMetaData;
        /// <summary>
        /// Set by GetMinPelbeRexVersion from the minPelbeRexVersion attribute. When the attribute
        /// is absent it defaults to "3.0.0".
        /// </summary>
        private string m_minPelbeRexVersion;
        /// <summary>
        /// Static and shared by every Package. LoadStaticData creates it on the first Load.
        /// AddColumnProperties and AddProperties use it to decide which attributes are custom
        /// properties: any attribute not in this table is stored as a property.
        /// </summary>
        public static Dictionary<string, bool> KNOWN_COLUMN_KEYWORDS;
        public static Dictionary<string, bool> RESERVED_COLUMN_NAMES = new Dictionary<string, bool>();
        private PackageStatus m_generalStatus = new PackageStatus();
        private PackageStatus m_resolutionStatus = new PackageStatus();
        private OnlineLibraryCollection m_onlineLibraries = new OnlineLibraryCollection();
        private TagCollection m_tags;
        /// <summary>
        /// Static cache shared by all packages and loads, created lazily by
        /// SetColumnValidationTable. Keys are "sheet-column-version" for list columns, plus one
        /// shared key for the boolean Yes/No table.
        /// </summary>
        private static Dictionary<string, ValidationTable> m_validationTables;

        /// <summary>
        /// Gets and sets the package name.
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets and sets the package display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return m_displayName;
            }
            set
            {
                m_displayName = value;
            }
        }

        /// <summary>
        /// Gets and sets the package description.
        /// </summary>
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }

        /// <summary>
        /// Gets and sets the package version.
        /// </summary>
        public string Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        /// <summary>
        /// Gets and sets the package version major number.
        /// </summary>
        public int VersionMajor
        {
            get
            {
                return m_versionMajor;
            }
            set
            {
                m_versionMajor = value;
            }
        }

        /// <summary>
        /// Gets and sets the package version minor number.
        /// </summary>
        public int VersionMinor
        {
            get
            {
                return m_versionMinor;
            }
            set
            {
                m_versionMinor = value;
            }
        }

        /// <summary>
        /// Gets and sets the package version build number.
        /// </summary>
        public int VersionBuild
        {
            get
            {
                return m_versionBuild;
            }
            set
            {
                m_versionBuild = value;
            }
        }

        /// <summary>
        /// Gets and sets the package schema version.
        /// </summary>
        public double SchemaVersion
        {
            get
            {
                return m_schemaVersion;
            }
            set
            {
                m_schemaVersion = value;
            }
        }

        /// <summary>
        /// Gets and sets the package original schema version.
        /// </summary>
        public double SchemaVersionOriginal
        {
            get
            {
                return m_schemaVersionOriginal;
            }
            set
            {
                m_schemaVersionOriginal = value;
            }
        }

        /// <summary>
        /// Gets and sets the package location.
        /// </summary>
        public string Location
        {
            get
            {
                return m_location;
            }
            set
            {
                m_location = value;
            }
        }

        /// <summary>
        /// Gets and sets whether or not the package location is a web package location.
        /// </summary>
        public bool LocationIsWeb
        {
            get
            {
                return m_locationIsWeb;
            }
            set
            {
                m_locationIsWeb = value;
            }
        }

        /// <summary>
        /// Gets and sets the package url.
        /// </summary>
        public string Url
        {
            get
            {
                return m_url;
            }
            set
            {
                m_url = value;
            }
        }

        /// <summary>
        /// Gets and sets the package namespace.
        /// </summary>
        public string Namespace
        {
            get
            {
                return m_namespace;
            }
            set
            {
                m_namespace = value;
            }
        }

        /// <summary>
        /// Gets and sets the package configuration file name.
        /// </summary>
        public string ConfigFileName
        {
            get
            {
                return m_configFileName;
            }
            set
            {
                m_configFileName = value;
            }
        }

        /// <summary>
        /// Gets and sets whether or not this is a system package.
        /// </summary>
        public bool IsSystem
        {
            get
            {
                return m_isSystem;
            }
            set
            {
                m_isSystem = value;
            }
        }

        /// <summary>
        /// Gets and sets whether or not the package DLL has been loaded.
        /// </summary>
        public bool HasLoadedDLL
        {
            get
            {
                return m_hasLoadedDLL;
            }
            set
            {
                m_hasLoadedDLL = value;
            }
        }

        /// <summary>
        /// Gets the data feed metadata.
        /// </summary>
        public DataFeedMetaDataCollection DataFeedMetaData
        {
            get
            {
                return m_dataFeedMetaData;
            }
        }

        /// <summary>
        /// Gets the transformer metadata.
        /// </summary>
        public TransformerMetaDataCollection TransformerMetaData
        {
            get
            {
                return m_transformerMetaData;
            }
        }

        /// <summary>
        /// Gets the data provider metadata.
        /// </summary>
        public DataProviderMetaDataCollection DataProviderMetaData
        {
            get
            {
                return m_dataProviderMetaData;
            }
        }

        /// <summary>
        /// Gets and sets the update provider metadata.
        /// </summary>
        public UpdateProviderMetaData UpdateProviderMetaData
        {
            get
            {
                return m_updateProviderMetaData;
            }
            set
            {
                m_updateProviderMetaData = value;
            }
        }

        /// <summary>
        /// Gets and set the run control datasheet metadata.
        /// </summary>
        public DataSheetMetaData RunControl
        {
            get
            {
                return m_runControl;
            }
            set
            {
                m_runControl = value;
            }
        }

        /// <summary>
        /// Gets and sets the origin.
        /// </summary>
        public PelbeRexDirectory Origin
        {
            get
            {
                return m_origin;
            }
            set
            {
                m_origin = value;
            }
        }

        /// <summary>
        /// Gets and sets the external metadata.
        /// </summary>
        public PackageMetaDataEx ExternalMetaData
        {
            get
            {
                return m_externalMetaData;
            }
            set
            {
                m_externalMetaData = value;
            }
        }

        /// <summary>
        /// Gets the built for packages.
        /// </summary>
        public BuiltForPackageCollection BuiltForPackages
        {
            get
            {
                return m_builtForPackages;
            }
        }

        /// <summary>
        /// Gets and sets the minimum version of PelbeRex.
        /// </summary>
        public string MinPelbeRexVersion
        {
            get
            {
                return m_minPelbeRexVersion;
            }
            set
            {
                m_minPelbeRexVersion = value;
            }
        }

        /// <summary>
        /// Gets the general status.
        /// </summary>
        public PackageStatus GeneralStatus
        {
            get
            {
                return m_generalStatus;
            }
            internal set
            {
                m_generalStatus = value;
            }
        }

        /// <summary>
        /// Gets the resolution status.
        /// </summary>
        public PackageStatus ResolutionStatus
        {
            get
            {
                return m_resolutionStatus;
            }
            internal set
            {
                m_resolutionStatus = value;
            }
        }

        /// <summary>
        /// Gets the online libraries.
        /// </summary>
        public OnlineLibraryCollection OnlineLibraries
        {
            get
            {
                return m_onlineLibraries;
            }
            internal set
            {
                m_onlineLibraries = value;
            }
        }

        /// <summary>
        /// Gets the tags for the package.
        /// </summary>
        public TagCollection Tags
        {
            // Created on first access, so callers never see null even for a package that never
            // added tags.
            get
            {
                if (m_tags == null)
                {
                    m_tags = new TagCollection();
                }

                return m_tags;
            }
        }

        /// <summary>
        /// Returns the name of the package.
        /// </summary>
        /// <returns>The name of the package.</returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Compares this package version to the given version.
        /// </summary>
        /// <param name="compareTo">The version to be compared.</param>
        /// <returns>Less than 0 if this is less, 0 if they are the same, or greater than 0.</returns>
        public int CompareVersion(Package compareTo)
        {
            // Compares only the three numeric parts that SetVersion parsed; the Version string
            // itself is not consulted.
            return CompareVersion(compareTo.VersionMajor, compareTo.VersionMinor, compareTo.VersionBuild);
        }

        /// <summary>
        /// Compares this package version to the given version.
        /// </summary>
        /// <param name="majorVersion">The version major number to be compared.</param>
        /// <param name="minorVersion">The version minor number to be compared.</param>
        /// <param name="buildVersion">The version build number to be compared.</param>
        /// <returns>Less than 0 if this is less, 0 if they are the same, or greater than 0.</returns>
        public int CompareVersion(int majorVersion, int minorVersion, int buildVersion)
        {
            // Major, then minor, then build; the first part that differs decides. For 2.5.0
            // against 2.4.9 the majors are equal and minor 5 against 4 gives a positive result, so
            // the build numbers are never looked at.
            if (this.VersionMajor != majorVersion)
            {
                return this.VersionMajor.CompareTo(majorVersion);
            }

            if (this.VersionMinor != minorVersion)
            {
                return this.VersionMinor.CompareTo(minorVersion);
            }

            if (this.VersionBuild != buildVersion)
            {
                return this.VersionBuild.CompareTo(buildVersion);
            }

            // Zero only when all three parts match.
            return 0;
        }

        /// <summary>
        /// Sets the general package status.
        /// </summary>
        /// <param name="code">The status code.</param>
        /// <param name="message">The status message.</param>
        public void SetGeneralStatus(PackageStatusCode code, string message)
        {
            // Replaces the status object rather than changing it, so a PackageStatus that a caller
            // got earlier keeps its old code and message.
            this.GeneralStatus = new PackageStatus(code, message);
        }

        /// <summary>
        /// Sets the resolution package status.
        /// </summary>
        /// <param name="code">The status code.</param>
        /// <param name="message">The status message.</param>
        public void SetResolutionStatus(PackageStatusCode code, string message)
        {
            this.ResolutionStatus = new PackageStatus(code, message);
        }

        /// <summary>
        /// Returns whether or not the Package GeneralStatus has failed or missing.
        /// </summary>
        /// <returns>True for failed or missing, false otherwise.</returns>
        public bool GeneralStatusFailedOrMissing()
        {
            // Only PackageFailed and PackageMissing count; any other code, including the default
            // from the parameterless constructor, gives false.
            return (this.GeneralStatus.Code == PackageStatusCode.PackageFailed || this.GeneralStatus.Code == PackageStatusCode.PackageMissing);
        }

        /// <summary>
        /// Returns whether or not the Package ResolutionStatus has failed or missing.
        /// </summary>
        /// <returns>True for failed or missing, false otherwise.</returns>
        public bool ResolutionStatusFailedOrMissing()
        {
            return (this.ResolutionStatus.Code == PackageStatusCode.PackageFailed || this.ResolutionStatus.Code == PackageStatusCode.PackageMissing);
        }

        /// <summary>
        /// Loads the package metadata.
        /// </summary>
        /// <param name="location">The directory where the package is located.</param>
        public void Load(string location)
        {
            // Uses the default file name "package.xml". The check for the reserved name runs only
            // after the whole file has been parsed, so the core package itself can only load
            // through the two-argument overload.
            this.Load(location, "package.xml");

            // The name comparison is exact, so only the lowercase "core" is rejected here.
            if (this.Name == "core")
            {
                CoreShared.ThrowPackageException("The package name cannot be '{0}': '{1}'.", "core", this.ConfigFileName);
            }
        }

        /// <summary>
        /// Loads the package metadata.
        /// </summary>
        /// <param name="location">The directory where the package is located.</param>
        /// <param name="configFileName">The package configuration file name.</param>
        public void Load(string location, string configFileName)
        {
            // The directory is checked before anything else, so Location is never set to a folder
            // that does not exist.
            if (!Directory.Exists(location))
            {
                CoreShared.ThrowPackageException("The package location is not valid: '{0}'", location);
            }

            this.Location = location;

            // The UI culture, not the formatting culture, picks the localized file.
            string currentCultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            string configFileNameFormat = Path.Combine(location, configFileName);
            // For the file "package.xml" and a UI culture named "fr-FR", this is the same folder
            // with "package.xml.fr-FR". If that file exists it takes precedence over the plain
            // file.
            string configFileNameLocalized = configFileNameFormat + "." + currentCultureName;

            if (File.Exists(configFileNameLocalized))
            {
                this.ConfigFileName = configFileNameLocalized;
            }
            else
            {
                this.ConfigFileName = configFileNameFormat;

                // The plain file is checked only when no localized variant exists. A missing
                // localized file is not an error by itself.
                if (!File.Exists(this.ConfigFileName))
                {
                    CoreShared.ThrowPackageException("The package configuration file does not exist: '{0}'", this.ConfigFileName);
                }
            }

            // The static keyword table must exist before LoadMetaData runs, because column parsing
            // in AddColumnProperties and AddProperties looks attributes up in it.
            LoadStaticData();
            LoadMetaData();
        }

        /// <summary>
        /// Loads datasheet column metadata.
        /// </summary>
        private static void LoadStaticData()
        {
            // Filled only once per process; later Load calls reuse the same dictionary.
            if (KNOWN_COLUMN_KEYWORDS == null)
            {
                // Every attribute that AddDataSheetColumns reads directly. An attribute name
                // outside this set marks a column as having custom properties, and only such
                // attributes are copied into property collections.
                KNOWN_COLUMN_KEYWORDS = new Dictionary<string, bool>
                {
                    { "name", true },
                    { "displayName", true },
                    { "displayNameSource", true },
                    { "displayNameColumn", true },
                    { "displayNameFormat", true },
                    { "dataType", true },
                    { "dataSize", true },
                    { "format", true },
                    { "formula1", true },
                    { "formula2", true },
                    { "validationType", true },
                    { "validationCondition", true },
                    { "allowDbNull", true },
                    { "isOptional", true },
                    { "initOptionalVisible", true },
                    { "columnAlignment", true },
                    { "headerAlignment", true },
                    { "defaultValue", true },
                    { "isIndex", true },
                    { "isPrimary", true },
                    { "isExternalFile", true },
                    { "externalFileAbsolute", true },
                    { "externalFileFilter", true },
                    { "autoSizeMode", true },
                    { "fillWeight", true },
                    { "width", true },
                    { "minimumWidth", true },
                    { "isVisible", true },
                    { "isReadOnly", true },
                    { "isAutoNum", true },
                };
            }

            if (RESERVED_COLUMN_NAMES == null)
            {
                RESERVED_COLUMN_NAMES = new Dictionary<string, bool>
                {
                    { "ProjectId", true },
                    { "ScenarioId", true },
                    { "TransformerId", true },
                    { "Iteration", true },
                    { "Timestep", true },
                    { "MinimumIteration", true },
                    { "MaximumIteration", true },
                    { "MinimumTimestep", true },
                    { "MaximumTimestep", true },
                };
            }
        }

        /// <summary>
        /// Loads the package metadata.
        /// </summary>
        private void LoadMetaData()
        {
            // Only a root element named "package" with no XML namespace is accepted. Element
            // returns null for anything else, and the next check reports it.
            XElement package = XDocument.Load(this.ConfigFileName).Element("package");
            if (package == null)
            {
                CoreShared.ThrowPackageException("The package element was not found '{0}'.", this.ConfigFileName);
            }

            XAttribute nameAtt = package.Attribute("name");
            // An empty attribute fails here, but a whitespace-only one passes and then trims to an
            // empty name, which IsAlphaNumeric accepts because it has no characters to reject.
            if (nameAtt == null || string.IsNullOrEmpty(nameAtt.Value))
            {
                CoreShared.ThrowPackageException("The package name attribute was not found: '{0}'.", this.ConfigFileName);
            }

            this.Name = nameAtt.Value.Trim();

            // The name must have no underscore, because Split later expects names like
            // "demo_Stratum" to break into exactly two parts around the namespace separator.
            if (!this.IsAlphaNumeric(this.Name))
            {
                CoreShared.ThrowPackageException("The package name must contain only alpha-numeric characters: '{0}'.", this.ConfigFileName);
            }

            // Every later naming step depends on this value, which is why the name is read before
            // any child element is processed.
            this.Namespace = this.Name + "_";

            XAttribute displayNameAtt = package.Attribute("displayName");
            if (displayNameAtt != null && !string.IsNullOrEmpty(displayNameAtt.Value))
            {
                this.DisplayName = displayNameAtt.Value;
            }
            else
            {
                // The fallback chain is displayName, then Name; for the description below it is
                // description, then DisplayName. Each result is trimmed after the choice.
                this.DisplayName = this.Name;
            }

            this.DisplayName = this.DisplayName.Trim();

            XAttribute descriptionAtt = package.Attribute("description");
            if (descriptionAtt != null && !string.IsNullOrEmpty(descriptionAtt.Value))
            {
                this.Description = descriptionAtt.Value;
            }
            else
            {
                this.Description = this.DisplayName;
            }

            this.Description = this.Description.Trim();

            // SetVersion must run before SetBuiltForPackages, because SetColumnValidationTable
            // puts Version into its cache keys while datasheet columns are parsed.
            SetVersion(package);
            this.Url = ReadStringAttributeValue(package, "url");
            SetBuiltForPackages(package);
            GetMinPelbeRexVersion(package);

            // The core package has no external metadata; for every other package it comes from
            // PackageManager using the package folder.
            if (this.Name != "core")
            {
                this.ExternalMetaData = PackageManager.GetExternalMetaData(this.Location);
            }
        }

        /// <summary>
        /// Obtains the package metadata elements
        /// </summary>
        /// <param name="package">The package element</param>
        private void SetBuiltForPackages(XElement package)
        {
            // Every package except core is built for core.
            List<XElement> dataFeedElements = new List<XElement>();

            // The implicit core entry is added before the loop, so a builtFor element naming core
            // is refused by AddBuiltForPackage rather than added twice.
            if (this.Name != "core")
            {
                BuiltForPackage builtForCore = new BuiltForPackage("core", "3.0.0");
                this.BuiltForPackages.Add(builtForCore);
            }

            // Children are handled in document order, except dataFeed elements. Those are held
            // back until every dataSheet element has been read, because a feed refers to sheets
            // that may come later in the file.
            foreach (XElement metaDataElement in package.Elements())
            {
                string elementName = metaDataElement.Name.LocalName;

                if (elementName == "builtFor")
                {
                    this.AddBuiltForPackage(metaDataElement);
                }
                else if (elementName == "transformer")
                {
                    this.AddTransformer(metaDataElement);
                }
                else if (elementName == "dataSheet")
                {
                    this.AddDataSheet(metaDataElement);
                }
                else if (elementName == "dataFeed")
                {
                    dataFeedElements.Add(metaDataElement);
                }
                else if (elementName == "layout")
                {
                    this.AddLayout(metaDataElement);
                }
                else if (elementName == "dataProvider")
                {
                    this.AddDataProvider(metaDataElement);
                }
                else if (elementName == "updateProvider")
                {
                    this.SetUpdateProvider(metaDataElement);
                }
                else
                {
                    // Any other top-level element name fails the whole load; unknown elements are
                    // never skipped.
                    Error("The top level element is not valid: {0}", elementName);
                }
            }

            // Set no package metadata if there is no run control
            if (this.RunControl != null)
            {
                // Set default configuration sheet as the run control if not given in xml
                foreach (TransformerMetaData tmd in this.TransformerMetaData)
                {
                    // This runs after the loop because a pipeline transformer may come before the
                    // run control datasheet in the file. An explicit configurationSheet or
                    // pipeline entry already in the XML is left as it is.
                    if (tmd.IsPipeline)
                    {
                        if (!tmd.Properties.Contains("configurationSheet"))
                        {
                            tmd.Properties.Add(new MetaDataProperty("configurationSheet", this.RunControl.Name));
                        }

                        if (!tmd.PipelineDataSheetMetaData.Contains(this.RunControl.Name))
                        {
                            // The run control is added as a plain Input sheet with spatial
                            // multiprocessing and parent references both off.
                            tmd.PipelineDataSheetMetaData.Add(new PipelineDataSheetMetaData(this.RunControl.Name, PipelineDataSheetType.Input, false, false));
                        }
                    }
                }

                // Only layouts that exist and did not set configurationSheet get the run control
                // as a default.
                if (this.ChartVariableLayout != null && !this.ChartVariableLayout.Properties.Contains("configurationSheet"))
                {
                    this.ChartVariableLayout.Properties.Add(new MetaDataProperty("configurationSheet", this.RunControl.Name));
                }

                if (this.MapVariableLayout != null && !this.MapVariableLayout.Properties.Contains("configurationSheet"))
                {
                    this.MapVariableLayout.Properties.Add(new MetaDataProperty("configurationSheet", this.RunControl.Name));
                }

                if (this.ImageVariableLayout != null && !this.ImageVariableLayout.Properties.Contains("configurationSheet"))
                {
                    this.ImageVariableLayout.Properties.Add(new MetaDataProperty("configurationSheet", this.RunControl.Name));
                }
            }

            // Datafeeds
            foreach (XElement dataFeedElement in dataFeedElements)
            {
                // Each feed is read with the same helpers as a datasheet, so its name gets the
                // namespace, its view class is read, and its dataScope defaults to Scenario.
                DataFeedMetaData dataFeed = new DataFeedMetaData(this);

                this.AddNamedObject(dataFeedElement, dataFeed, true);
                this.AddDisplayNameFormatSettings(dataFeedElement, dataFeed);
                this.AddView(dataFeedElement, dataFeed);
                dataFeed.DataScope = this.GetDataScope(dataFeedElement);

                DataSheetMetaDataCollection dsmc = new DataSheetMetaDataCollection();

                // Every child element is treated as a sheet reference whatever its element name,
                // and only its name attribute is read. A reference "Stratum" becomes
                // "demo_Stratum" and must match a datasheet already wrapped in its own
                // single-sheet feed.
                foreach (XElement datasheetElement in dataFeedElement.Elements())
                {
                    string name = this.ReadRequiredStringAttributeValue(datasheetElement, "name");
                    name = this.AddPackageName(name);

                    if (!this.DataFeedMetaData.Contains(name))
                    {
                        Error("The datasheet '{0}' was not found for datafeed: {1}", name, dataFeed.Name);
                    }

                    if (dsmc.Contains(name))
                    {
                        Error("The datasheet '{0}' has already been added to the datafeed: {1}", name, dataFeed.Name);
                    }

                    // The sheet is taken from the single-sheet feed that AddDataSheet created
                    // under the same name.
                    dsmc.Add(this.DataFeedMetaData[name].DataSheetMetaData[name]);
                }

                // Unlike a datasheet, a feed cannot rely on a default view, so viewClassName is
                // required.
                if (dataFeed.ViewClassName == null)
                {
                    Error("A datafeed requires a viewClassName and viewClassAssembly: {0}", dataFeed.Name);
                }

                // A feed with one sheet would only repeat the sheet's own wrapper feed, so at
                // least two are required.
                if (dsmc.Count < 2)
                {
                    Error("A datafeed requires at least two datasheets: {0}", dataFeed.Name);
                }

                foreach (DataSheetMetaData dsm in dsmc)
                {
                    if (dsm.DataScope != dataFeed.DataScope)
                    {
                        Error("A dataSheet must have the same dataScope as its dataFeed: {0}", dsm.Name);
                    }
                }

                // The sheets move out of their single-sheet wrappers and into this feed, and each
                // sheet's back reference is pointed at the new feed. Removing the wrappers first
                // lets the next check catch a feed named like one of its own sheets as well as any
                // other clash.
                foreach (DataSheetMetaData dsm in dsmc)
                {
                    this.DataFeedMetaData.Remove(dsm.Name);
                    dataFeed.DataSheetMetaData.Add(dsm);
                    dsm.DataFeedMetaData = dataFeed;
                }

                if (this.DataFeedMetaData.Contains(dataFeed.Name))
                {
                    Error("The datafeed name is already in use by another datafeed or datasheet: {0}", dataFeed.Name);
                }

                this.DataFeedMetaData.Add(dataFeed);
            }
        }

        /// <summary>
        /// Adds a builtFor package to the package.
        /// </summary>
        /// <param name="builtFor">The XML element.</param>
        private void AddBuiltForPackage(XElement builtFor)
        {
            // Reads package and version. The package may not be core, the current package, or a
            // repeat. The version must pass VersionUtils.IsValidVersion before the entry is
            // stored.
            string packageName = ReadRequiredStringAttributeValue(builtFor, "package");

            if (packageName == "core")
            {
                RaiseException("The 'core' package cannot be a 'builtFor' package.");
            }

            if (packageName == this.Name)
            {
                RaiseException("The 'builtFor' package name cannot be the same as the current package name.");
            }

            if (this.BuiltForPackages.Contains(packageName))
            {
                RaiseException("The 'builtFor' package name has already been added.");
            }

            string packageVersion = ReadRequiredStringAttributeValue(builtFor, "version");

            if (!PelbeRex.Process.VersionUtils.IsValidVersion(packageVersion))
            {
                RaiseException("Attribute 'builtFor': " + Properties.Resources.CORE_VERSION_ERROR);
            }

            this.BuiltForPackages.Add(new BuiltForPackage(packageName, packageVersion));
        }

        /// <summary>
        /// Adds a transformer to the package.
        /// </summary>
        /// <param name="transformer">The XML element.</param>
        private void AddTransformer(XElement transformer)
        {
            // Initialize
            TransformerMetaData transformerMetaData = new TransformerMetaData(this);

            // Basics
            this.AddNamedObject(transformer, transformerMetaData, true);
            // The display-name settings, class, view and custom properties are all read before the
            // flags, so the export branches below can tell whether a className was given.
            this.AddDisplayNameFormatSettings(transformer, transformerMetaData);
            this.AddClass(transformer, transformerMetaData);
            this.AddView(transformer, transformerMetaData);

            // Option flags
            transformerMetaData.ProgramArguments = ReadStringAttributeValue(transformer, "programArguments");
            transformerMetaData.ProgramName = ReadStringAttributeValue(transformer, "programName");

            // When only programArguments is given, CoreShared guesses the program from the
            // arguments' file extension. If it cannot, the transformer is rejected.
            if (transformerMetaData.ProgramArguments != null)
            {
                if (transformerMetaData.ProgramName == null)
                {
                    transformerMetaData.ProgramName = CoreShared.GetKnownExecutableNameFromExtension(transformerMetaData.ProgramArguments);

                    if (transformerMetaData.ProgramName == null)
                    {
                        CoreShared.ThrowPackageException("The programName could not be determined from the programArguments:", transformerMetaData.ProgramArguments);
                    }
                }
            }

            // Every attribute not in KNOWN_COLUMN_KEYWORDS becomes a property here, including the
            // flags read below. The values of dataSheet and configurationSheet attributes get
            // their namespace.
            this.AddCustumProperties(transformer, transformerMetaData);

            transformerMetaData.IsPipeline = this.ReadBoolAttributeValue(transformer, "isPipeline", true);
            transformerMetaData.IsExport = this.ReadBoolAttributeValue(transformer, "isExport", false);
            transformerMetaData.IsFolderExport = this.ReadBoolAttributeValue(transformer, "isFolderExport", false);
            transformerMetaData.IsRasterExport = this.ReadBoolAttributeValue(transformer, "isRasterExport", false);
            transformerMetaData.IsStochasticTime = this.ReadBoolAttributeValue(transformer, "isStochasticTime", false);
            transformerMetaData.IsMultiprocessing = this.ReadBoolAttributeValue(transformer, "isMultiprocessing", true);

            // The three export kinds are exclusive in this order: isExport wins over
            // isFolderExport, which wins over isRasterExport. Each fills in a default forms class
            // only when no className was given, and each turns pipelining off.
            if (transformerMetaData.IsExport)
            {
                if (transformerMetaData.ClassName == null)
                {
                    transformerMetaData.ClassName = "PelbeRex.Core.Forms.ExportTransformer";
                    transformerMetaData.ClassAssembly = "PelbeRex.Core.Forms";
                }

                transformerMetaData.IsPipeline = false;
            }
            else if (transformerMetaData.IsFolderExport)
            {
                if (transformerMetaData.ClassName == null)
                {
                    transformerMetaData.ClassName = "PelbeRex.Core.Forms.FolderExportTransformer";
                    transformerMetaData.ClassAssembly = "PelbeRex.Core.Forms";
                }

                transformerMetaData.IsPipeline = false;
            }
            else if (transformerMetaData.IsRasterExport)
            {
                if (transformerMetaData.ClassName == null)
                {
                    transformerMetaData.ClassName = "PelbeRex.Core.Forms.RasterExportTransformer";
                    transformerMetaData.ClassAssembly = "PelbeRex.Core.Forms";
                }

                // A raster export is also treated as a folder export. Its dataSheet and column
                // attributes are required, but their values are kept only through the custom
                // properties read above.
                transformerMetaData.IsFolderExport = true;
                transformerMetaData.IsPipeline = false;

                this.ReadRequiredStringAttributeValue(transformer, "dataSheet");
                this.ReadRequiredStringAttributeValue(transformer, "column");
            }

            // This check runs after the export branches, so any export transformer that also sets
            // isStochasticTime fails, because those branches already set IsPipeline to false.
            if (transformerMetaData.IsStochasticTime)
            {
                if (!transformerMetaData.IsPipeline)
                {
                    Error("The 'isStochasticTime' attribute requires the 'isPipeline' attribute to be True: '{0}'", transformerMetaData.Name);
                }

                if (transformerMetaData.ClassName != null)
                {
                    Error("The 'isStochasticTime' attribute cannot be combined with the class attributes: '{0}'", transformerMetaData.Name);
                }

                // Stochastic time transformers always use the built-in core class, which is why an
                // explicit class is refused above.
                transformerMetaData.ClassName = "PelbeRex.Core.StochasticTimeTransformer";
                transformerMetaData.ClassAssembly = "PelbeRex.Core";

                transformerMetaData.IsPipeline = true;
            }

            // Names already carry the namespace here, so two packages can each have a transformer
            // with the same short name.
            if (this.TransformerMetaData.Contains(transformerMetaData.Name))
            {
                Error("The transformer already exists: '{0}'", transformerMetaData.Name);
            }

            // Child elements of the transformer other than dataSheet are ignored.
            this.SetTransformerDataSheets(transformer, transformerMetaData);

            this.TransformerMetaData.Add(transformerMetaData);
        }

        /// <summary>
        /// Sets the transformer datasheets.
        /// </summary>
        /// <param name="transformer">XML element.</param>
        /// <param name="transformerMetaData">TransformerMetaData object.</param>
        private void SetTransformerDataSheets(XElement transformer, TransformerMetaData transformerMetaData)
        {
            foreach (XElement datasheet in transformer.Elements())
            {
                if (datasheet.Name.LocalName == "dataSheet")
                {
                    string name = this.ReadRequiredStringAttributeValue(datasheet, "name");

                    // Names with an underscore keep their namespace, so "core_Terminology" stays
                    // as it is and can point into another package, while "Stratum" becomes
                    // "demo_Stratum".
                    name = this.AddPelbeRexNames(name);

                    if (transformerMetaData.PipelineDataSheetMetaData.Contains(name))
                    {
                        Error("The transformer pipeline dataSheet already exists: '{0}'.", name);
                    }

                    // The type attribute is required; spatialMultiProcessing and allowParentRef
                    // default to False.
                    PipelineDataSheetType type = this.ReadDataSheetType(datasheet);
                    bool isSpatialMultiProcessing = this.ReadBoolAttributeValue(datasheet, "spatialMultiProcessing", false);
                    bool allowParentRef = this.ReadBoolAttributeValue(datasheet, "allowParentRef", false);

                    PipelineDataSheetMetaData pipelineMetaData = new PipelineDataSheetMetaData(name, type, isSpatialMultiProcessing, allowParentRef);
                    transformerMetaData.PipelineDataSheetMetaData.Add(pipelineMetaData);
                }
            }
        }

        /// <summary>
        /// Adds a datasheet to the package.
        /// </summary>
        /// <param name="dataSheetNode">The XML element.</param>
        private void AddDataSheet(XElement dataSheetNode)
        {
            // The order of the calls below matters. AddNamedObject prefixes the name, and
            // AddPrimaryKey then splits that prefixed name to build the key column name.
            // AddShortName relies on DisplayName, which AddNamedObject set.
            DataSheetMetaData dataSheet = new DataSheetMetaData();

            // Common basics
            this.AddNamedObject(dataSheetNode, dataSheet, true);
            this.AddDisplayNameFormatSettings(dataSheetNode, dataSheet);
            this.AddClass(dataSheetNode, dataSheet);
            this.AddView(dataSheetNode, dataSheet);
            this.AddCustumProperties(dataSheetNode, dataSheet);
            this.AddPrimaryKey(dataSheet);
            this.AddShortName(dataSheet, dataSheetNode);
            this.AddClipboardDateFormat(dataSheet);

            // Check for Run Control, which has alternate settings
            if (this.ReadBoolAttributeValue(dataSheetNode, "isRunControl", false))
            {
                // At most one run control per package. It gets the fixed system columns and then
                // the user columns, and skips the scope, member, validation and record handling
                // below.
                if (this.RunControl != null)
                {
                    Error("Only one datasheet per Package can have the 'isRunControl' attribute: {0}", dataSheet.Name);
                }

                this.AddSystemData(dataSheetNode, dataSheet);
                this.AddDataSheetColumns(dataSheet, dataSheetNode);
                this.RunControl = dataSheet;
            }
            else
            {
                // Non-Run Control datasheets
                dataSheet.DataScope = this.GetDataScope(dataSheetNode);
                dataSheet.IsSingleRow = this.ReadBoolAttributeValue(dataSheetNode, "isSingleRow", false);
                dataSheet.ValueMember = ReadStringAttributeValue(dataSheetNode, "valueMember");
                dataSheet.DisplayMember = ReadStringAttributeValue(dataSheetNode, "displayMember");
                dataSheet.Filter = ReadStringAttributeValue(dataSheetNode, "filter");
                dataSheet.SortColumns = ReadStringAttributeValue(dataSheetNode, "sortColumns");
                dataSheet.FilterColumns = ReadStringAttributeValue(dataSheetNode, "filterColumns");
                dataSheet.AllowSpecialColumns = this.ReadBoolAttributeValue(dataSheetNode, "allowSpecialColumns", true);
                dataSheet.NoRowLimit = this.ReadBoolAttributeValue(dataSheetNode, "noRowLimit", false);
                dataSheet.AllowTextWrap = this.ReadBoolAttributeValue(dataSheetNode, "allowTextWrap", false);
                dataSheet.HasTransformerId = this.ReadBoolAttributeValue(dataSheetNode, "hasTransformerId", false);
                dataSheet.HasIteration = this.ReadBoolAttributeValue(dataSheetNode, "hasIteration", false);
                dataSheet.HasTimestep = this.ReadBoolAttributeValue(dataSheetNode, "hasTimestep", false);
                dataSheet.HasDistributions = this.ReadBoolAttributeValue(dataSheetNode, "hasDistributions", false);
                dataSheet.DistributionsGreaterEqualZero = this.ReadBoolAttributeValue(dataSheetNode, "distributionsGreaterEqualZero", true);

                // System columns go in before user columns, so a user column reusing a system name
                // such as ProjectId hits the duplicate check in AddDataSheetColumns.
                this.AddScopeBasedColumns(dataSheet);
                this.AddDataSheetColumns(dataSheet, dataSheetNode);
                this.AddValidations(dataSheetNode, dataSheet);
                this.AddDefaultRecords(dataSheetNode, dataSheet);
                // AddDisplayAndValueMember runs before VerifyValueAndDisplayMember so that a
                // Project sheet with only a displayMember first gets its primary key as
                // valueMember and then passes the both-or-neither check.
                this.AddDisplayAndValueMember(dataSheet);
                this.SetDataSheetSortOrder(dataSheet, dataSheetNode);
                this.VerifyValueAndDisplayMember(dataSheet);
                this.AddSortColumns(dataSheet);
                this.AddFilterColumns(dataSheet);
            }

            // Add the datasheet
            if (this.DataFeedMetaData.Contains(dataSheet.Name))
            {
                Error("The data sheet already exists: '{0}'.", dataSheet.Name);
            }

            // Every datasheet starts inside its own feed with the same name, scope, view and
            // display-name settings. SetBuiltForPackages later moves sheets listed in dataFeed
            // elements into a shared feed.
            DataFeedMetaData dataFeed = new DataFeedMetaData(this)
            {
                Name = dataSheet.Name,
                DisplayName = dataSheet.DisplayName,
                DataScope = dataSheet.DataScope,
                ViewClassName = dataSheet.ViewClassName,
                ViewClassAssembly = dataSheet.ViewClassAssembly,
                DisplayNameSource = dataSheet.DisplayNameSource,
                DisplayNameColumn = dataSheet.DisplayNameColumn,
                DisplayNameFormat = dataSheet.DisplayNameFormat
            };

            dataSheet.DataFeedMetaData = dataFeed;
            dataFeed.DataSheetMetaData.Add(dataSheet);
            this.DataFeedMetaData.Add(dataFeed);
        }

        /// <summary>
        /// Adds datasheet columns to datasheet.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="dataSheetNode">XML element.</param>
        private void AddDataSheetColumns(DataSheetMetaData dataSheet, XElement dataSheetNode)
        {
            foreach (XElement columnElement in dataSheetNode.Elements())
            {
                // Other children of the datasheet, such as validation and record elements, are
                // handled by separate passes over the same element.
                if (columnElement.Name.LocalName != "column")
                {
                    continue;
                }

                DataSheetColumnMetaData column = new DataSheetColumnMetaData(dataSheet);

                // Column names are not given the namespace; they must only be unique within their
                // datasheet.
                this.AddNamedObject(columnElement, column, false);
                this.AddDisplayNameFormatSettings(columnElement, column);

                if (this.ReadBoolAttributeValue(columnElement, "isPrimary", false))
                {
                    Error("Not expecting 'isPrimary' for a user defined column: {0}", column.Name);
                }

                if (Package.RESERVED_COLUMN_NAMES.ContainsKey(this.Name))
                {
                    Error("The column name is reserved for the system: {0}", this.Name);
                }

                // The type names are exact strings such as "Integer" or "Double"; see
                // ReadDataType.
                column.DataType = this.ReadDataType(this.ReadRequiredStringAttributeValue(columnElement, "dataType"));
                column.DataSize = this.ReadColumnDataSize(columnElement);
                column.Format = ReadStringAttributeValue(columnElement, "format");
                column.Formula1 = ReadStringAttributeValue(columnElement, "formula1");
                column.Formula2 = ReadStringAttributeValue(columnElement, "formula2");
                column.ValidationType = this.ReadColumnValidationType(ReadStringAttributeValue(columnElement, "validationType"));
                column.ValidationCondition = this.ReadColumnValidationCondition(ReadStringAttributeValue(columnElement, "validationCondition"));
                column.AllowDBNull = this.ReadBoolAttributeValue(columnElement, "allowDbNull", true);
                column.IsOptional = this.ReadBoolAttributeValue(columnElement, "isOptional", false);
                column.InitOptionalVisible = this.ReadBoolAttributeValue(columnElement, "initOptionalVisible", false);
                column.ColumnAlignment = this.ReadColumnAlignment(ReadStringAttributeValue(columnElement, "columnAlignment"));
                column.HeaderAlignment = this.ReadColumnAlignment(ReadStringAttributeValue(columnElement, "headerAlignment"));
                column.DefaultValue = ReadDefaultValue(columnElement);
                column.IsIndex = this.ReadBoolAttributeValue(columnElement, "isIndex", false);
                column.IsExternalFile = this.ReadBoolAttributeValue(columnElement, "isExternalFile", false);
                column.IsExternalFileAbsolute = this.ReadBoolAttributeValue(columnElement, "externalFileAbsolute", false);
                column.ExternalFileFilter = ReadStringAttributeValue(columnElement, "externalFileFilter");
                column.AutoSizeMode = this.ReadColumnAutoSizeMode(ReadStringAttributeValue(columnElement, "autoSizeMode"));
                // Without attributes, fillWeight and width are 100 and minimumWidth is 5. A value
                // that is present but not an integer fails through ReadIntegerAttributeValue.
                column.FillWeight = this.ReadIntegerAttributeValue(columnElement, "fillWeight", 100);
                column.Width = this.ReadIntegerAttributeValue(columnElement, "width", 100);
                column.MinimumWidth = this.ReadIntegerAttributeValue(columnElement, "minimumWidth", 5);
                column.IsVisible = this.ReadBoolAttributeValue(columnElement, "isVisible", true);
                column.IsReadOnly = this.ReadBoolAttributeValue(columnElement, "isReadOnly", false);

                this.AddColumnProperties(columnElement, column);
                // VerifyColumnValidations runs before SetColumnValidationTable, so a List column
                // is known to have formula1 before its table is built. A Datasheet column's
                // formula1 also gets its namespace here.
                this.VerifyColumnValidations(column);
                this.SetColumnValidationTable(column);
                SetColumnAlignments(columnElement, column);
                // SetColumnDefaults runs last, so an AnyValue Integer column becomes WholeNumber
                // only after the validation checks above have run.
                SetColumnDefaults(column);

                if (!this.IsAlphaNumeric(column.Name))
                {
                    Error("A column name must contain only alpha-numeric characters: '{0}'.", column.Name);
                }

                // An optional column can be hidden, so it has to accept nulls; for example,
                // isOptional True with allowDbNull False is refused.
                if (column.IsOptional && column.AllowDBNull == false)
                {
                    Error("An optional column must allow null values: '{0}'.", column.Name);
                }

                if (dataSheet.DataSheetColumnMetaData.Contains(column.Name))
                {
                    Error("The data sheet column already exists: '{0}'.", column.Name);
                }

                if (column.ValidationTable != null || column.ValidationType == ColumnValidationType.IsDataSheet)
                {
                    // The combo sort column name is derived from the column name, so a column
                    // "Stratum" gets "PelbeRex_ComboSortStratum"; only list, boolean and
                    // datasheet-backed columns get one.
                    column.ComboSortColumnName = "PelbeRex_ComboSort" + column.Name;
                }

                dataSheet.DataSheetColumnMetaData.Add(column);
            }
        }

        /// <summary>
        /// Adds a layout to the package.
        /// </summary>
        /// <param name="node">The XML element.</param>
        private void AddLayout(XElement node)
        {
            // Create a layout object and add the attributes
            string layoutType = this.ReadRequiredStringAttributeValue(node, "type");
            // The type attribute is also stored as a property by the loop below, since every
            // attribute of the layout element is copied.
            Layout layout = new Layout(layoutType, this);

            foreach (XAttribute attr in node.Attributes())
            {
                if (string.IsNullOrWhiteSpace(attr.Value))
                {
                    Error("The attribute must have a value: '{0}'", attr.Name.LocalName);
                }

                // Only the configurationSheet and displayNameSource values are namespaced.
                // Assigning to attr.Value changes the loaded XML attribute as well as the stored
                // property.
                if (attr.Name.LocalName == "configurationSheet")
                {
                    attr.Value = this.AddPelbeRexNames(attr.Value);
                }
                else if (attr.Name.LocalName == "displayNameSource")
                {
                    attr.Value = this.AddPelbeRexNames(attr.Value);
                }

                layout.Properties.Add(new MetaDataProperty(attr.Name.LocalName, attr.Value.Trim()));
            }

            // Process child elements
            this.AddLayoutItems(node, layout.Items);

            // Add the layout
            if (layoutType == "Library")
            {
                if (this.LibraryDataSheetLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.LibraryDataSheetLayout = layout;
            }
            else if (layoutType == "Project")
            {
                if (this.ProjectDataSheetLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.ProjectDataSheetLayout = layout;
            }
            else if (layoutType == "Scenario")
            {
                if (this.ScenarioDataSheetLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.ScenarioDataSheetLayout = layout;
            }
            else if (layoutType == "Export")
            {
                if (this.ExportTransformerLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.ExportTransformerLayout = layout;
            }
            else if (layoutType == "Chart")
            {
                if (this.ChartVariableLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.ChartVariableLayout = layout;
            }
            else if (layoutType == "Map")
            {
                if (this.MapVariableLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.MapVariableLayout = layout;
            }
            else if (layoutType == "Image")
            {
                if (this.ImageVariableLayout != null)
                {
                    Error("The layout has already been defined: {0}", layoutType);
                }

                this.ImageVariableLayout = layout;
            }
            else
            {
                Error("The layout name is not valid: {0}", layoutType);
            }
        }

        /// <summary>
        /// Adds layout items and groups to a layout item collection.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="items">The layout item collection.</param>
        private void AddLayoutItems(XElement node, LayoutItemCollection items)
        {
            foreach (XElement child in node.Elements())
            {
                // The element name is compared as an XName, so only item and group elements
                // without an XML namespace match. Other children are skipped without error.
                if (child.Name == "item")
                {
                    string name = this.ReadRequiredStringAttributeValue(child, "name");
                    string displayName = ReadStringAttributeValue(child, "displayName");
                    bool visibleIfBuiltFor = this.ReadBoolAttributeValue(child, "visibleIfBuiltForPackageInPipeline", false);

                    // Item names always get this package's namespace and may not carry their own,
                    // so "core_X" is refused here by AddPackageName.
                    name = this.AddPackageName(name);
                    LayoutItem item = new LayoutItem(name, displayName, false, visibleIfBuiltFor);

                    foreach (XAttribute attr in child.Attributes())
                    {
                        if (string.IsNullOrWhiteSpace(attr.Value))
                        {
                            Error("The attribute must have a value: '{0}'", attr.Name.LocalName);
                        }

                        // The showAlways attribute is kept for the core package, and its value
                        // must be exactly True or False after trimming.
                        if (attr.Name.LocalName == "showAlways")
                        {
                            if (this.Name != "core")
                            {
                                Error("The 'showAlways' layout attribute is reserved for the core package: '{0}'", name);
                            }

                            if (attr.Value.Trim() != "True" && attr.Value.Trim() != "False")
                            {
                                Error("The boolean value is not valid: '{0}'", attr.Value);
                            }
                        }

                        // These three attributes name datasheets of this package, so they get this
                        // package's namespace through AddPackageName, which refuses any existing
                        // prefix.
                        if (attr.Name.LocalName == "dataSheet"
                         || attr.Name.LocalName == "idRasterDatasheet"
                         || attr.Name.LocalName == "idLookupDatasheet")
                        {
                            string sheetName = this.AddPackageName(attr.Value);
                            item.Properties.Add(new MetaDataProperty(attr.Name.LocalName, sheetName.Trim()));
                        }
                        else
                        {
                            item.Properties.Add(new MetaDataProperty(attr.Name.LocalName, attr.Value.Trim()));
                        }
                    }

                    // Duplicate names are checked per collection, so the same item name may appear
                    // in two different groups.
                    if (items.Contains(item.Name))
                    {
                        CoreShared.ThrowArgumentException("The layout item has already been added: {0}", item);
                    }

                    items.Add(item);
                }
                else if (child.Name == "group")
                {
                    string name = this.ReadRequiredStringAttributeValue(child, "name");
                    string displayName = ReadStringAttributeValue(child, "displayName");

                    name = this.AddPackageName(name);
                    LayoutItem group = new LayoutItem(name, displayName, true);

                    foreach (XAttribute attr in child.Attributes())
                    {
                        if (string.IsNullOrWhiteSpace(attr.Value))
                        {
                            Error("The attribute must have a value: '{0}'", attr.Name.LocalName);
                        }

                        // Unlike item attributes, a group's dataSheet uses AddPelbeRexNames, so it
                        // may point into another package. The new value is written back into the
                        // XML attribute before being copied.
                        if (attr.Name.LocalName == "dataSheet")
                        {
                            attr.SetValue(this.AddPelbeRexNames(attr.Value));
                        }

                        group.Properties.Add(new MetaDataProperty(attr.Name.LocalName, attr.Value.Trim()));
                    }

                    // Groups nest: the group's own children are read into its Items collection
                    // before the group is added to its parent.
                    this.AddLayoutItems(child, group.Items);

                    if (items.Contains(group.Name))
                    {
                        CoreShared.ThrowArgumentException("The layout group has already been added: {0}", group);
                    }

                    items.Add(group);
                }
            }
        }

        /// <summary>
        /// Adds a data provider to the package.
        /// </summary>
        /// <param name="dataProviderNode">The XML element.</param>
        private void AddDataProvider(XElement dataProviderNode)
        {
            DataProviderMetaData dataProvider = new DataProviderMetaData();

            this.AddNamedObject(dataProviderNode, dataProvider, true);
            this.AddClass(dataProviderNode, dataProvider);
            this.AddCustumProperties(dataProviderNode, dataProvider);

            // The filter is required and VerifyFilter demands exactly one '|' separator, as in
            // "Text files|*.txt".
            dataProvider.Filter = this.ReadRequiredStringAttributeValue(dataProviderNode, "filter");
            // A transferType of "Library|Datasheet" combines the Library and DataSheet flags; an
            // unknown part fails the load.
            dataProvider.TransferType = this.GetDataTransferType(dataProviderNode);
            this.VerifyFilter(dataProvider.Filter);

            if (this.DataProviderMetaData.Contains(dataProvider.Name))
            {
                Error("The data provider already exists: {0}", dataProvider.Name);
            }

            this.DataProviderMetaData.Add(dataProvider);
        }

        /// <summary>
        /// Sets the package update provider.
        /// </summary>
        /// <param name="updateProviderNode">The XMl element.</param>
        private void SetUpdateProvider(XElement updateProviderNode)
        {
            // At most one updateProvider element per package.
            if (this.UpdateProviderMetaData != null)
            {
                RaiseException("An update provider already exists for this package.");
            }

            this.UpdateProviderMetaData = new UpdateProviderMetaData();

            this.AddClass(updateProviderNode, this.UpdateProviderMetaData);
            this.AddCustumProperties(updateProviderNode, this.UpdateProviderMetaData);

            // AddClass only insists that className and classAssembly come as a pair, allowing both
            // to be absent, so these checks make the pair required for an update provider.
            if (this.UpdateProviderMetaData.ClassName == null)
            {
                RaiseException("A class name is required for an update provider.");
            }

            if (this.UpdateProviderMetaData.ClassAssembly == null)
            {
                RaiseException("A class assembly is required for an update provider.");
            }
        }

        /// <summary>
        /// Adds a validation metadata.
        /// </summary>
        /// <param name="validationNode">The XML element.</param>
        /// <param name="dataSheet">The parent datasheet.</param>
        private void AddValidations(XElement validationNode, DataSheetMetaData dataSheet)
        {
            foreach (XElement vn in validationNode.Elements())
            {
                if (vn.Name.LocalName == "validation")
                {
                    this.AddValidation(vn, dataSheet);
                }
            }
        }

        /// <summary>
        /// Adds a record metadata.
        /// </summary>
        /// <param name="recordNode">The XML element.</param>
        /// <param name="dataSheet">The parent datasheet.</param>
        private void AddDefaultRecords(XElement recordNode, DataSheetMetaData dataSheet)
        {
            foreach (XElement rn in recordNode.Elements())
            {
                if (rn.Name.LocalName == "record")
                {
                    this.AddDefaultRecord(rn, dataSheet);
                }
            }
        }

        /// <summary>
        /// Sets the system data for the Package.
        /// </summary>
        /// <param name="dataSheetNode">The XML element</param>
        /// <param name="dataSheet">The datasheet.</param>
        private void AddSystemData(XElement dataSheetNode, DataSheetMetaData dataSheet)
        {
            // The run control is always a single-row, Scenario-scoped sheet, whatever the XML
            // says.
            dataSheet.IsSingleRow = true;
            dataSheet.DataScope = DataScope.Scenario;
            DataSheetColumnMetaData scenarioIdColumn = this.GetIdColumn(dataSheet, "ScenarioId", false);
            // The run control's primary key is auto-numbered, and its ScenarioId is not indexed.
            DataSheetColumnMetaData primaryKeyColumn = this.GetPrimaryKeyColumn(dataSheet, true);
            DataSheetColumnMetaData minTimestep = null;
            DataSheetColumnMetaData maxTimestep = null;
            DataSheetColumnMetaData minIteration = null;
            DataSheetColumnMetaData maxIteration = null;

            dataSheet.DataSheetColumnMetaData.Add(primaryKeyColumn);
            dataSheet.DataSheetColumnMetaData.Add(scenarioIdColumn);

            // Each bound column is added only if not already present. Defaults are minimum
            // timestep 1, maximum timestep 5, and minimum and maximum iteration 1. The XML only
            // controls each column's visibility through the showMinTimestep, showMaxTimestep,
            // showMinIteration and showMaxIteration attributes.
            if (!dataSheet.DataSheetColumnMetaData.Contains("MinimumTimestep"))
            {
                minTimestep = this.GetIdColumn(dataSheet, "MinimumTimestep", false);
                SetSummaryDefaults(minTimestep);
                minTimestep.DefaultValue = 1;
                minTimestep.DisplayName = "Minimum Timestep";
                minTimestep.IsVisible = this.ReadBoolAttributeValue(dataSheetNode, "showMinTimestep", true);
                // The timestep display names follow the TimestepLabel column of core_Terminology,
                // so "Minimum {0}" reads as "Minimum" followed by that label.
                SetSummaryTimestepDisplayNameFormat(minTimestep, "TimestepLabel", "Minimum {0}");
                dataSheet.DataSheetColumnMetaData.Add(minTimestep);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains("MaximumTimestep"))
            {
                maxTimestep = this.GetIdColumn(dataSheet, "MaximumTimestep", false);
                SetSummaryDefaults(maxTimestep);
                maxTimestep.DefaultValue = 5;
                maxTimestep.DisplayName = "Maximum Timestep";
                maxTimestep.IsVisible = this.ReadBoolAttributeValue(dataSheetNode, "showMaxTimestep", true);
                SetSummaryTimestepDisplayNameFormat(maxTimestep, "TimestepLabel", "Maximum {0}");
                dataSheet.DataSheetColumnMetaData.Add(maxTimestep);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains("MinimumIteration"))
            {
                minIteration = this.GetIdColumn(dataSheet, "MinimumIteration", false);
                SetSummaryDefaults(minIteration);
                minIteration.DefaultValue = 1;
                minIteration.DisplayName = "Minimum Iteration";
                minIteration.IsVisible = this.ReadBoolAttributeValue(dataSheetNode, "showMinIteration", true);
                dataSheet.DataSheetColumnMetaData.Add(minIteration);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains("MaximumIteration"))
            {
                maxIteration = this.GetIdColumn(dataSheet, "MaximumIteration", false);
                SetSummaryDefaults(maxIteration);
                maxIteration.DefaultValue = 1;
                maxIteration.DisplayName = "Maximum Iteration";
                maxIteration.IsVisible = this.ReadBoolAttributeValue(dataSheetNode, "showMaxIteration", true);
                dataSheet.DataSheetColumnMetaData.Add(maxIteration);
            }

            // Two LessEqual rules keep each minimum at or below its maximum, one for iterations
            // and one for timesteps.
            DataSheetValidationMetaData iterationValidationMetaData = new DataSheetValidationMetaData(DataSheetValidationType.LessEqual);
            iterationValidationMetaData.Columns.Add(minIteration);
            iterationValidationMetaData.Columns.Add(maxIteration);
            dataSheet.ValidationMetaData.Add(iterationValidationMetaData);

            DataSheetValidationMetaData timestepValidationMetaData = new DataSheetValidationMetaData(DataSheetValidationType.LessEqual);
            timestepValidationMetaData.Columns.Add(minTimestep);
            timestepValidationMetaData.Columns.Add(maxTimestep);
            dataSheet.ValidationMetaData.Add(timestepValidationMetaData);
        }

        /// <summary>
        /// Sets the metadata scope default columns.
        /// </summary>
        /// <param name="dataSheet">The datasheet.</param>
        private void AddScopeBasedColumns(DataSheetMetaData dataSheet)
        {
            // The columns added depend on the scope. Library sheets get only an auto-numbered key.
            // Project sheets get a key plus ProjectId. Scenario sheets get a key plus ScenarioId
            // and the optional columns named by the has* flags.
            if (dataSheet.DataScope == DataScope.Library)
            {
                DataSheetColumnMetaData primaryKey = this.GetPrimaryKeyColumn(dataSheet, true);
                dataSheet.DataSheetColumnMetaData.Add(primaryKey);
            }
            else if (dataSheet.DataScope == DataScope.Project)
            {
                // In Project scope the key is auto-numbered only when no displayMember is set.
                DataSheetColumnMetaData primaryKeyColumn = this.GetPrimaryKeyColumn(dataSheet, dataSheet.DisplayMember == null);
                DataSheetColumnMetaData projectIdColumn = this.GetIdColumn(dataSheet, "ProjectId", false);

                dataSheet.DataSheetColumnMetaData.Add(primaryKeyColumn);
                dataSheet.DataSheetColumnMetaData.Add(projectIdColumn);
            }
            else if (dataSheet.DataScope == DataScope.Scenario)
            {
                DataSheetColumnMetaData primaryKeyColumn = this.GetPrimaryKeyColumn(dataSheet, true);
                // ScenarioId is indexed only for multi-row sheets, since a single-row sheet holds
                // one row per scenario.
                DataSheetColumnMetaData scenarioIdColumn = this.GetIdColumn(dataSheet, "ScenarioId", !dataSheet.IsSingleRow);
                dataSheet.DataSheetColumnMetaData.Add(primaryKeyColumn);
                dataSheet.DataSheetColumnMetaData.Add(scenarioIdColumn);

                if (dataSheet.HasTransformerId)
                {
                    DataSheetColumnMetaData transformerIdColumn = this.GetIdColumn(dataSheet, "TransformerId", true);
                    transformerIdColumn.IsOptional = true;
                    dataSheet.DataSheetColumnMetaData.Add(transformerIdColumn);
                }

                if (dataSheet.HasIteration)
                {
                    DataSheetColumnMetaData iterationColumn = this.GetIdColumn(dataSheet, "Iteration", true);
                    iterationColumn.IsOptional = true;
                    dataSheet.DataSheetColumnMetaData.Add(iterationColumn);
                }

                if (dataSheet.HasTimestep)
                {
                    DataSheetColumnMetaData timestepColumn = this.GetIdColumn(dataSheet, "Timestep", true);
                    timestepColumn.IsOptional = true;
                    // Like the run control timestep columns, this column takes its display name
                    // from the TimestepLabel column of core_Terminology.
                    timestepColumn.DisplayNameSource = "core_Terminology";
                    timestepColumn.DisplayNameColumn = "TimestepLabel";

                    dataSheet.DataSheetColumnMetaData.Add(timestepColumn);
                }

                // hasDistributions adds a mean, a distribution type that looks up
                // core_DistributionType, a non-negative standard deviation, and optional minimum
                // and maximum with a LessEqual rule between them.
                if (dataSheet.HasDistributions)
                {
                    DataSheetColumnMetaData meanColumn = this.GetWholeNumberColumn(dataSheet, "DistributionMean", "Mean");
                    dataSheet.DataSheetColumnMetaData.Add(meanColumn);

                    DataSheetColumnMetaData typeColumn = this.GetIdColumn(dataSheet, "DistributionType", false);
                    typeColumn.DisplayName = "Distribution";
                    typeColumn.ValidationType = ColumnValidationType.IsDataSheet;
                    typeColumn.Formula1 = "core_DistributionType";
                    typeColumn.IsOptional = true;
                    // The distribution type column is built here rather than in
                    // AddDataSheetColumns, so its combo sort column name is set by hand in the
                    // same form.
                    typeColumn.ComboSortColumnName = "PelbeRex_ComboSort" + typeColumn.Name;
                    dataSheet.DataSheetColumnMetaData.Add(typeColumn);

                    DataSheetColumnMetaData sdColumn = this.GetWholeNumberGreaterEqualZeroColumn(dataSheet, "DistributionSD", "Standard Deviation");
                    sdColumn.IsOptional = true;
                    dataSheet.DataSheetColumnMetaData.Add(sdColumn);

                    DataSheetColumnMetaData minColumn = this.GetWholeNumberColumn(dataSheet, "DistributionMin", "Minimum");
                    minColumn.IsOptional = true;
                    dataSheet.DataSheetColumnMetaData.Add(minColumn);

                    DataSheetColumnMetaData maxColumn = this.GetWholeNumberColumn(dataSheet, "DistributionMax", "Maximum");
                    maxColumn.IsOptional = true;
                    dataSheet.DataSheetColumnMetaData.Add(maxColumn);

                    DataSheetValidationMetaData validationMetaData = new DataSheetValidationMetaData(DataSheetValidationType.LessEqual);
                    validationMetaData.Columns.Add(minColumn);
                    validationMetaData.Columns.Add(maxColumn);
                    dataSheet.ValidationMetaData.Add(validationMetaData);
                }
            }
        }

        /// <summary>
        /// Gets primary key column.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="autoNum">True if the column is autonumber.</param>
        /// <returns></returns>
        private DataSheetColumnMetaData GetPrimaryKeyColumn(DataSheetMetaData dataSheet, bool autoNum)
        {
            // The key column is named from PrimaryKeyColumnName, which AddPrimaryKey has already
            // set, for example "StratumId" for "demo_Stratum".
            return new DataSheetColumnMetaData(dataSheet)
            {
                Name = dataSheet.PrimaryKeyColumnName,
                DisplayName = dataSheet.PrimaryKeyColumnName,
                IsAutoNum = autoNum,
                IsPrimaryKey = true,
                DataType = typeof(int)
            };
        }

        /// <summary>
        /// Gets an id column.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="isIndex">True if the column is index.</param>
        /// <returns></returns>
        private DataSheetColumnMetaData GetIdColumn(DataSheetMetaData dataSheet, string columnName, bool isIndex)
        {
            // An int column with whole-number validation whose display name equals its name;
            // callers override the display name where needed.
            return new DataSheetColumnMetaData(dataSheet)
            {
                Name = columnName,
                DisplayName = columnName,
                DataType = typeof(int),
                ValidationType = ColumnValidationType.IsWholeNumber,
                IsIndex = isIndex
            };
        }

        /// <summary>
        /// Gets an double column.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="displayName">Column display name.</param>
        /// <returns></returns>
        private static DataSheetColumnMetaData GetDoubleColumn(DataSheetMetaData dataSheet, string columnName, string displayName)
        {
            return new DataSheetColumnMetaData(dataSheet)
            {
                Name = columnName,
                DisplayName = displayName,
                DataType = typeof(double),
                ValidationType = ColumnValidationType.IsDecimal
            };
        }

        /// <summary>
        /// Gets a whole number greater or equal zero column.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="displayName">Column display name.</param>
        /// <returns></returns>
        private DataSheetColumnMetaData GetWholeNumberGreaterEqualZeroColumn(DataSheetMetaData dataSheet, string columnName, string displayName)
        {
            // The column holds doubles with decimal validation; the condition GreaterEqual with
            // formula1 "0" limits it to values of zero or more.
            DataSheetColumnMetaData column = GetDoubleColumn(dataSheet, columnName, displayName);
            column.ValidationCondition = ColumnValidationCondition.GreaterEqual;
            column.Formula1 = "0";
            return column;
        }

        /// <summary>
        /// Gets a whole number column.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="displayName">Column display name.</param>
        /// <returns></returns>
        private DataSheetColumnMetaData GetWholeNumberColumn(DataSheetMetaData dataSheet, string columnName, string displayName)
        {
            DataSheetColumnMetaData column = GetDoubleColumn(dataSheet, columnName, displayName);

            // The zero lower bound applies only when the sheet's distributionsGreaterEqualZero
            // flag is on, and that flag defaults to True.
            if (dataSheet.DistributionsGreaterEqualZero)
            {
                column.ValidationCondition = ColumnValidationCondition.GreaterEqual;
                column.Formula1 = "0";
            }

            return column;
        }

        /// <summary>
        /// Errors out the package.
        /// </summary>
        /// <param name="message">The error message.</param>
        private void RaiseException(string message)
        {
            // Every failure message starts with the package name, for example "Package 'demo':
            // ...".
            CoreShared.ThrowPackageException("Package '" + this.Name + "': " + message);
        }

        /// <summary>
        /// Parses an error string.
        /// </summary>
        /// <param name="error">String containing the error.</param>
        /// <param name="args">Arguments associated with the error string.</param>
        private void Error(string error, params object[] args)
        {
            // Formats with the invariant culture, so numbers in messages do not depend on the
            // user's locale.
            this.RaiseException(string.Format(CultureInfo.InvariantCulture, error, args));
        }

        /// <summary>
        /// Gets the unnamespaced column name for foreign key columns.
        /// </summary>
        /// <param name="name">The name of the column.</param>
        /// <returns>The column name without namespace (if it exists).</returns>
        private static string GetUnnamspaceForeignKeyColumnName(string name)
        {
            // Returns the part after the separator, so "demo_Stratum" gives "Stratum".
            return Package.Split(name)[1];
        }

        /// <summary>
        /// Splits the name by underscore.
        /// </summary>
        /// <param name="name">Name to split</param>
        /// <returns>Parsed name into namespace[0] and name[1].</returns>
        private static string[] Split(string name)
        {
            // Exactly one underscore is required: "demo_Stratum" splits into two parts, while
            // "Stratum" and "a_b_c" both fail.
            string[] elements = name.Split(new char[] { '_' });

            if (elements.Length != 2)
            {
                CoreShared.ThrowArgumentException("The name must be in the form: namespace_name.");
            }

            return elements;
        }

        /// <summary>
        /// Verifies if the package name is alphanumeric.
        /// </summary>
        /// <param name="name">Package name.</param>
        /// <returns>True if the package name is valid, False otherwise.</returns>
        private bool IsAlphaNumeric(string name)
        {
            foreach (char c in name)
            {
                // Characters above 127 are refused before Char.IsLetterOrDigit runs, so accented
                // letters such as 'é' fail even though .NET counts them as letters. An empty
                // string passes, since the loop never runs.
                if (c > 127)
                {
                    return false;
                }

                if (!Char.IsLetterOrDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Obtains the version and checks for validity.
        /// </summary>
        private void SetVersion(XElement package)
        {
            // The version must pass VersionUtils.IsValidVersion before the three parts are read.
            // "3.2.1", for example, gives major 3, minor 2 and build 1.
            this.Version = this.ReadRequiredStringAttributeValue(package, "version");

            if (!PelbeRex.Process.VersionUtils.IsValidVersion(this.Version))
            {
                RaiseException(Properties.Resources.CORE_VERSION_ERROR);
            }

            string[] versionParts = this.Version.Split(new char[] { '.' });
            this.VersionMajor = Convert.ToInt32(versionParts[0]);
            this.VersionMinor = Convert.ToInt32(versionParts[1]);
            this.VersionBuild = Convert.ToInt32(versionParts[2]);

            this.SchemaVersion = PelbeRex.Process.VersionUtils.SchemaVersionFromVersionString(this.Version);

            // For the core package the schema version written to the file is kept in
            // SchemaVersionOriginal, and SchemaVersion becomes the fixed value from
            // GetSchemaVersionCurrent.
            if (this.Name == "core")
            {
                this.SchemaVersionOriginal = this.SchemaVersion;
                this.SchemaVersion = this.GetSchemaVersionCurrent();
            }
        }

        /// <summary>
        /// Returns the current schema version
        /// </summary>
        /// <returns>Schema version, as a double.</returns>
        private double GetSchemaVersionCurrent()
        {
            // A fixed value used only for the core package.
            return 3.2;
        }

        /// <summary>
        /// Obtains the minimum version of PelbeRex required by the package.
        /// </summary>
        /// <param name="package">The XML element.</param>
        private void GetMinPelbeRexVersion(XElement package)
        {
            this.MinPelbeRexVersion = ReadStringAttributeValue(package, "minPelbeRexVersion");

            if (this.MinPelbeRexVersion != null)
            {
                if (!PelbeRex.Process.VersionUtils.IsValidVersion(this.MinPelbeRexVersion))
                {
                    RaiseException("The 'minPelbeRexVersion' version must be in the form Major.Minor.Build (example: 1.0.0).");
                }

                // The load fails when comparing the required version with the running system gives
                // a negative result.
                if (PelbeRex.Process.VersionUtils.CompareVersionToSystem(this.MinPelbeRexVersion) < 0)
                {
                    Error("The package '{0}' requires at least version '{1}' of PelbeRex.", this.Name, this.MinPelbeRexVersion);
                }
            }
            else
            {
                this.MinPelbeRexVersion = "3.0.0";
            }
        }

        /// <summary>
        /// Requires that the name have a package namespace.
        /// </summary>
        /// <param name="aName">The name.</param>
        /// <returns>The namespace prepended name.</returns>
        private string AddPackageName(string aName)
        {
            // A null name passes through, so optional attributes can be fed straight in.
            if (aName == null)
            {
                return aName;
            }

            // The name must be bare. "Stratum" becomes "demo_Stratum", while "core_Stratum" is
            // refused because the underscore is not alphanumeric.
            if (!this.IsAlphaNumeric(aName))
            {
                Error("The object name must contain only alpha-numeric characters and must not have a namespace prefix: {0}", aName);
            }

            return this.Namespace + aName;
        }

        /// <summary>
        /// Adds the package namespace to a name that has none.
        /// </summary>
        /// <param name="aName">The name</param>
        /// <returns>The PelbeRex name</returns>
        private string AddPelbeRexNames(string aName)
        {
            if (aName == null)
            {
                return aName;
            }

            string n = aName;

            // Only a name without any underscore gets this package's namespace; a prefixed name
            // such as "core_Terminology" keeps its own.
            if (n.IndexOf('_') < 0)
            {
                n = this.Namespace + aName;
            }

            // Only the text between the first and second underscore is checked, and the namespace
            // part is not checked at all.
            if (!this.IsAlphaNumeric(n.Split(new char[] { '_' })[1]))
            {
                Error("The non-namespace part of an object name must contain only alpha-numeric characters: {0}", aName);
            }

            return n;
        }

        /// <summary>
        /// Reads a required string attribue value from an XElement attribute.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="attName">The attribute name.</param>
        /// <returns>The values as a string.</returns>
        private string ReadRequiredStringAttributeValue(XElement node, string attName)
        {
            XAttribute att = node.Attribute(attName);
            // A whitespace-only value counts as missing. The message quotes at most the first 100
            // characters of the element's XML, followed by "...".
            if (att == null || string.IsNullOrWhiteSpace(att.Value))
            {
                string raiseValue = node.ToString();
                if (raiseValue.Length > 100)
                {
                    raiseValue = node.ToString().Substring(0, 100) + "...";
                }
                Error("Could not find attribute '{0}' in: {1}", attName, raiseValue);
            }

            // The returned value is trimmed, so " Stratum " reads as "Stratum".
            return att.Value.Trim();
        }

        /// <summary>
        /// Non-verbose access the XML attribute value. 
        /// The value may be null if the attribute does not exist
        /// without throwing an exception.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="attName">The attribute name.</param>
        /// <returns>The value of the attribute.</returns>
        private static string ReadStringAttributeValue(XElement node, string attName)
        {
            // Missing, empty and whitespace-only attributes all give null, so callers test for
            // null alone.
            XAttribute att = node.Attribute(attName);
            if (att != null && !string.IsNullOrWhiteSpace(att.Value))
            {
                return att.Value.Trim();
            }

            return null;
        }

        /// <summary>
        /// Reads the 'True' and 'False' and translates it into a boolean. Otherwise, 
        /// it throws an exception.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="attName">The attribute name.</param>
        /// <param name="defaultValue">The default value if the attribute name is not found.</param>
        /// <returns></returns>
        private bool ReadBoolAttributeValue(XElement node, string attName, bool defaultValue)
        {
            string value = ReadStringAttributeValue(node, attName);

            if (value == null)
            {
                return defaultValue;
            }

            // The match is exact and case-sensitive after trimming, so "true" or "yes" fails the
            // load instead of falling back to the default.
            if (value == "True")
            {
                return true;
            }

            if (value == "False")
            {
                return false;
            }

            Error("The boolean value is not valid: '{0}'", value);
            return false;
        }

        /// <summary>
        /// Reads an integer attribute.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="attName">The attribute name.</param>
        /// <param name="defaultValue">The default attribute value.</param>
        /// <returns></returns>
        private int ReadIntegerAttributeValue(XElement node, string attName, int defaultValue)
        {
            string value = ReadStringAttributeValue(node, attName);

            if (value == null)
            {
                return defaultValue;
            }

            int intVal;

            // Parsing uses the current culture. Values that are missing or blank take the default;
            // values present but not integers fail.
            if (!int.TryParse(value, out intVal))
            {
                Error("The integer value is not valid: '{0}'", value);
            }

            return intVal;
        }

        /// <summary>
        /// Reads the string attribute value.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="attName">The attribute name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns></returns>
        private static string ReadStringAttributeValue(XElement node, string attName, string defaultValue)
        {
            // Like the two-argument overload, except that a missing or blank value gives the
            // caller's default instead of null.
            string value = ReadStringAttributeValue(node, attName);

            if (value == null)
            {
                return defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Adds object.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="metaData">The metadata object.</param>
        /// <param name="printPackageName">Whether or not to add a namespace.</param>
        private void AddNamedObject(XElement node, MetaDataBase metaData, bool printPackageName)
        {
            // The display name defaults to the bare name before the namespace is added, so a
            // datasheet "Stratum" is shown as "Stratum" but stored as "demo_Stratum".
            metaData.Name = this.ReadRequiredStringAttributeValue(node, "name");
            metaData.DisplayName = ReadStringAttributeValue(node, "displayName");

            if (metaData.DisplayName == null)
            {
                metaData.DisplayName = metaData.Name;
            }

            if (printPackageName)
            {
                metaData.Name = this.AddPackageName(metaData.Name);
            }
        }

        /// <summary>
        /// Reads the DisplayName details.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="metaData">The metadata object.</param>
        private void AddDisplayNameFormatSettings(XElement node, MetaDataBase metaData)
        {
            // A source without an underscore gets this package's namespace. Once a source is
            // given, displayNameColumn becomes required.
            metaData.DisplayNameSource = this.AddPelbeRexNames(ReadStringAttributeValue(node, "displayNameSource"));

            if (metaData.DisplayNameSource != null)
            {
                metaData.DisplayNameColumn = this.ReadRequiredStringAttributeValue(node, "displayNameColumn");
            }

            metaData.DisplayNameFormat = ReadStringAttributeValue(node, "displayNameFormat", null);
        }

        /// <summary>
        /// Adds class to the metadata object.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="classMetaData">The class metadata.</param>
        private void AddClass(XElement node, MetaDataClass classMetaData)
        {
            // className and classAssembly must come together; one without the other fails. Both
            // may be absent.
            classMetaData.ClassName = ReadStringAttributeValue(node, "className");
            classMetaData.ClassAssembly = ReadStringAttributeValue(node, "classAssembly");

            if (classMetaData.ClassName != null && classMetaData.ClassAssembly == null)
            {
                RaiseException("A class assembly must be specified if the class name is specified.");
            }

            if (classMetaData.ClassAssembly != null && classMetaData.ClassName == null)
            {
                RaiseException("A class name must be specified if the class assembly is specified.");
            }
        }

        /// <summary>
        /// Adds a class view to the metadata.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <param name="classMetaData">The class metadata.</param>
        private void AddView(XElement node, MetaDataClass classMetaData)
        {
            // The same both-or-neither rule as AddClass, applied to the view class.
            classMetaData.ViewClassName = ReadStringAttributeValue(node, "viewClassName");
            classMetaData.ViewClassAssembly = ReadStringAttributeValue(node, "viewClassAssembly");

            if (classMetaData.ViewClassName != null && classMetaData.ViewClassAssembly == null)
            {
                RaiseException("A view class assembly must be specified if the class name is specified.");
            }

            if (classMetaData.ViewClassAssembly != null && classMetaData.ViewClassName == null)
            {
                RaiseException("A view class name must be specified if the class assembly is specified.");
            }
        }

        /// <summary>
        /// Adds primary key to the datasheet.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        private void AddPrimaryKey(DataSheetMetaData dataSheet)
        {
            // Assumes the datasheet name already carries its namespace, so the split finds exactly
            // two parts.
            string name = GetUnnamspaceForeignKeyColumnName(dataSheet.Name);
            dataSheet.PrimaryKeyColumnName = name + "Id";
        }

        /// <summary>
        /// Adds custom properties.
        /// </summary>
        /// <param name="node">XElement object.</param>
        /// <param name="classMetaData">MetaDataClass object.</param>
        private void AddCustumProperties(XElement node, MetaDataClass classMetaData)
        {
            // Delegates to AddProperties, so every attribute not in KNOWN_COLUMN_KEYWORDS is
            // stored on the object.
            this.AddProperties(node, classMetaData.Properties);
        }

        /// <summary>
        /// Adds column properties.
        /// </summary>
        /// <param name="node">XElement object.</param>
        /// <param name="column">DataSheetColumnMetaData object.</param>
        private void AddColumnProperties(XElement node, DataSheetColumnMetaData column)
        {
            foreach (XAttribute attr in node.Attributes())
            {
                // As soon as one attribute is outside the known keywords, the property collection
                // is initialized and AddProperties copies every unknown attribute in one pass. The
                // break stops the outer loop from copying them again.
                if (!Package.KNOWN_COLUMN_KEYWORDS.ContainsKey(attr.Name.LocalName))
                {
                    column.InitProperties();
                    this.AddProperties(node, column.Properties);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds properties.
        /// </summary>
        /// <param name="node">XElement object.</param>
        /// <param name="metaDataProperty">The property collection.</param>
        private void AddProperties(XElement node, MetaDataPropertyCollection metaDataProperty)
        {
            foreach (XAttribute attr in node.Attributes())
            {
                // These checks run on every attribute, known or not, so a blank value or a '^' or
                // '!' anywhere on the element fails the load.
                if (string.IsNullOrWhiteSpace(attr.Value))
                {
                    Error("The attribute must have a value: '{0}'", attr.Name.LocalName);
                }

                if (attr.Value.Contains("^") || attr.Value.Contains("!"))
                {
                    Error("The attribute cannot contain '{0}' or '{1}': '{2}'", "^", "!", attr.Name.LocalName);
                }

                if (!Package.KNOWN_COLUMN_KEYWORDS.ContainsKey(attr.Name.LocalName))
                {
                    // Add the namespace to dataSheet and configurationSheet
                    if (attr.Name.LocalName == "dataSheet"
                     || attr.Name.LocalName == "configurationSheet")
                    {
                        // A dataSheet or configurationSheet value without an underscore gets the
                        // namespace, and the change is written back into the XML attribute.
                        attr.Value = this.AddPelbeRexNames(attr.Value);
                    }

                    metaDataProperty.Add(new MetaDataProperty(attr.Name.LocalName, attr.Value.Trim()));
                }
            }
        }

        /// <summary>
        /// Returns the data scope given the XML element.
        /// </summary>
        /// <param name="node">XElement object.</param>
        /// <returns>DataScope object.</returns>
        private DataScope GetDataScope(XElement node)
        {
            string dsTypeString = ReadStringAttributeValue(node, "dataScope");

            // Without a dataScope attribute the scope is Scenario.
            if (dsTypeString == null)
            {
                return DataScope.Scenario;
            }

            if (dsTypeString == "Library")
            {
                return DataScope.Library;
            }

            if (dsTypeString == "Project")
            {
                return DataScope.Project;
            }

            if (dsTypeString == "Scenario")
            {
                return DataScope.Scenario;
            }

            // The return after Error only satisfies the compiler; the load has already been
            // reported as failed.
            Error("The dataScope attribute value is not valid: '{0}'", dsTypeString);
            return DataScope.Library;
        }

        /// <summary>
        /// Sets Display and Value members.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        private void AddDisplayAndValueMember(DataSheetMetaData dataSheet)
        {
            // This applies only to Project sheets that name a displayMember. The valueMember then
            // defaults to the primary key column, for example "StratumId".
            if (dataSheet.DataScope != DataScope.Project)
            {
                return;
            }

            if (dataSheet.DisplayMember == null)
            {
                return;
            }

            if (dataSheet.ValueMember == null)
            {
                dataSheet.ValueMember = dataSheet.PrimaryKeyColumnName;
            }

            if (dataSheet.IsSingleRow)
            {
                Error("A single row datasheet cannot validate: '{0}'", dataSheet.Name);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains(dataSheet.ValueMember))
            {
                Error("The datasheet '{0}' does not have valueMember column '{1}'.", dataSheet.Name, dataSheet.ValueMember);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains(dataSheet.DisplayMember))
            {
                Error("The datasheet '{0}' does not have displayMember column '{1}'.", dataSheet.Name, dataSheet.DisplayMember);
            }

            // The value column must hold ints and the display column strings. Once both checks
            // pass, the sheet can validate, the display column refuses nulls, and a Unique rule is
            // added on it.
            if (dataSheet.DataSheetColumnMetaData[dataSheet.ValueMember].DataType != typeof(int))
            {
                Error("The valueMember column must have a dataType of Integer: '{0}'", dataSheet.ValueMember);
            }

            if (dataSheet.DataSheetColumnMetaData[dataSheet.DisplayMember].DataType != typeof(string))
            {
                Error("The displayMember column must have a dataType of String: '{0}'", dataSheet.DisplayMember);
            }

            dataSheet.CanValidate = true;
            dataSheet.DataSheetColumnMetaData[dataSheet.DisplayMember].AllowDBNull = false;

            DataSheetValidationMetaData validationMetaData = new DataSheetValidationMetaData(DataSheetValidationType.Unique);
            validationMetaData.Columns.Add(dataSheet.DataSheetColumnMetaData[dataSheet.DisplayMember]);
            dataSheet.ValidationMetaData.Add(validationMetaData);
        }

        /// <summary>
        /// Adds validation data to the datasheet.
        /// </summary>
        /// <param name="validationNode">XElement object.</param>
        /// <param name="dataSheet"></param>
        private void AddValidation(XElement validationNode, DataSheetMetaData dataSheet)
        {
            // Types
            DataSheetValidationType type = this.ReadDataSheetValidationType(this.ReadRequiredStringAttributeValue(validationNode, "validationType"));

            // Load columns in the form column1|column2
            string c = this.ReadRequiredStringAttributeValue(validationNode, "columns");

            if (c == null)
            {
                RaiseException("Missing validation columns");
            }

            // A string split always yields at least one part, and an empty part fails the column
            // lookup below.
            string[] cs = c.Split(new char[] { '|' });

            if (cs.Length == 0)
            {
                RaiseException("The validation columns attribute is not in the correct format.");
            }

            // Create validation
            DataSheetValidationMetaData validation = new DataSheetValidationMetaData(type);

            // Add the columns
            foreach (string cse in cs)
            {
                string tcse = cse.Trim();

                if (!dataSheet.DataSheetColumnMetaData.Contains(tcse))
                {
                    Error("The validation column does not exist: '{0}'.", tcse);
                }

                // Column lookups happen here, after AddDataSheetColumns, so validations can name
                // both system and user columns.
                validation.Columns.Add(dataSheet.DataSheetColumnMetaData[tcse]);
            }

            // Add the validation
            dataSheet.ValidationMetaData.Add(validation);
        }

        /// <summary>
        /// Adds a record to the datasheet.
        /// </summary>
        /// <param name="recordNode">The XML element.</param>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        private void AddDefaultRecord(XElement recordNode, DataSheetMetaData dataSheet)
        {
            // Load columns and values in the form column1|column2 and value1|value2
            string c = this.ReadRequiredStringAttributeValue(recordNode, "columns");
            string v = this.ReadRequiredStringAttributeValue(recordNode, "values");
            // The columns and values lists must have the same number of parts: "Name|Value" with
            // "A|1" pairs Name with "A" and Value with "1".
            string[] cs = c.Split(new char[] { '|' });
            string[] vs = v.Split(new char[] { '|' });

            if (cs.Length != vs.Length)
            {
                RaiseException("Default record columns and values different in count.");
            }

            // Verify column is present
            foreach (string cstr in cs)
            {
                // Column names here are matched untrimmed, unlike in AddValidation.
                if (!dataSheet.DataSheetColumnMetaData.Contains(cstr))
                {
                    Error("Cannot find default record column: '{0}'", cstr);
                }
            }

            // Create default record
            DataSheetDefaultRecordMetaData drmd = new DataSheetDefaultRecordMetaData(c, v);

            // Add to datasheet
            dataSheet.DefaultRecordMetaData.Add(drmd);
        }

        /// <summary>
        /// Sets the sort order for the datasheet.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="dataSheetNode">XElement object.</param>
        private void SetDataSheetSortOrder(DataSheetMetaData dataSheet, XElement dataSheetNode)
        {
            string so = ReadStringAttributeValue(dataSheetNode, "sortOrder");

            if (so == null)
            {
                return;
            }

            // Only SortNone, SortAsc and SortDesc are accepted. Without the attribute, the sheet's
            // SortOrder is left untouched.
            dataSheet.SortOrder = this.ReadDataSheetSortOrder(so);
        }

        /// <summary>
        /// Sets the clipboard data format for the datasheet.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        private void AddClipboardDateFormat(DataSheetMetaData dataSheet)
        {
            // The format name includes the package name, for example
            // "PelbeRex_DataSheetClipboardFormat-demo", so every datasheet in one package shares
            // it.
            dataSheet.ClipboardDataFormat = string.Format("{0}-{1}", "PelbeRex_DataSheetClipboardFormat", this.Name);
        }

        /// <summary>
        /// Add short name to datasheet.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        /// <param name="dataSheetNode">XElement object.</param>
        private void AddShortName(DataSheetMetaData dataSheet, XElement dataSheetNode)
        {
            dataSheet.ShortName = ReadStringAttributeValue(dataSheetNode, "shortName");

            if (dataSheet.ShortName == null)
            {
                dataSheet.ShortName = dataSheet.DisplayName;
            }

            // The short name falls back to the display name and is cut to its first 31 characters.
            if (dataSheet.ShortName.Length > 31)
            {
                dataSheet.ShortName = dataSheet.ShortName.Substring(0, 31);
            }
        }

        /// <summary>
        /// Reads the column data size.
        /// </summary>
        /// <param name="node">XML element.</param>
        /// <returns></returns>
        private int? ReadColumnDataSize(XElement node)
        {
            string val = ReadStringAttributeValue(node, "dataSize");

            if (val == null)
            {
                return null;
            }

            int intVal;

            // A missing dataSize gives null instead of a number, so callers can tell "not set"
            // apart from any size.
            if (!int.TryParse(val, out intVal))
            {
                Error("The column data size must be an integer: '{0}'", val);
            }

            return (intVal);
        }

        /// <summary>
        /// Reads and returns the column default value.
        /// </summary>
        /// <param name="node">XML element.</param>
        /// <returns></returns>
        private static object ReadDefaultValue(XElement node)
        {
            string defaultValue = ReadStringAttributeValue(node, "defaultValue");

            if (defaultValue == null)
            {
                return null;
            }

            // The literal "NULL" becomes DBNull.Value. Any other text is kept as a string, and a
            // missing attribute gives null.
            if (defaultValue == "NULL")
            {
                return DBNull.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Sets column alignments.
        /// </summary>
        /// <param name="columnNode">XML element.</param>
        /// <param name="column">DataSheetColumnMetaData object.</param>
        private static void SetColumnAlignments(XElement columnNode, DataSheetColumnMetaData column)
        {
            // The attributes are read again here only to find out whether they were given, because
            // ReadColumnAlignment had already turned a missing value into Left.
            bool columnSet = false;

            if (ReadStringAttributeValue(columnNode, "columnAlignment") != null)
            {
                columnSet = true;
            }

            bool headerSet = false;

            if (ReadStringAttributeValue(columnNode, "headerAlignment") != null)
            {
                headerSet = true;
            }

            // Without a format, int columns get "d" and double columns "N4".
            if (column.Format == null)
            {
                if (column.DataType == typeof(int))
                {
                    column.Format = "d";
                }
                else if (column.DataType == typeof(double))
                {
                    column.Format = "N4";
                }
            }

            if (!columnSet)
            {
                // Unless the XML set an alignment, single-row sheets align left. Otherwise int
                // columns align right, except list and datasheet combos, and doubles align right
                // too.
                if (column.DataSheetMetaData.IsSingleRow)
                {
                    column.ColumnAlignment = ColumnAlignment.Left;
                }
                else if (column.DataType == typeof(int))
                {
                    if (column.ValidationType == ColumnValidationType.IsDataSheet
                     || column.ValidationType == ColumnValidationType.IsList)
                    {
                        // Never right align combos and booleans
                        column.ColumnAlignment = ColumnAlignment.Left;
                    }
                    else
                    {
                        column.ColumnAlignment = ColumnAlignment.Right;
                    }
                }
                else if (column.DataType == typeof(double))
                {
                    column.ColumnAlignment = ColumnAlignment.Right;
                }
            }

            // Single-row sheets also get left-aligned headers unless headerAlignment was given.
            if (!headerSet && column.DataSheetMetaData.IsSingleRow)
            {
                column.HeaderAlignment = ColumnAlignment.Left;
            }
        }

        /// <summary>
        /// Sets column validation table.
        /// </summary>
        /// <param name="column">DataSheetColumnMetaData object.</param>
        private void SetColumnValidationTable(DataSheetColumnMetaData column)
        {
            if (m_validationTables == null)
            {
                m_validationTables = new Dictionary<string, ValidationTable>();
            }

            if (column.ValidationType == ColumnValidationType.IsList)
            {
                // List tables are cached by datasheet, column and package version, for example
                // "demo_Stratum-Kind-1.0.0". A reload of the same version reuses the cached table,
                // and formula2 supplies the sort order.
                string tableKey = column.DataSheetMetaData.Name + "-" + column.Name + "-" + this.Version;

                if (!m_validationTables.ContainsKey(tableKey))
                {
                    ValidationTable vt = this.GetValidationTable(column.Name, column.Formula1, this.ReadDataSheetSortOrder(column.Formula2));
                    m_validationTables.Add(tableKey, vt);
                }

                column.ValidationTable = m_validationTables[tableKey];
            }
            else if (column.DataType == typeof(bool))
            {
                if (!m_validationTables.ContainsKey("SSim_Boolean_ValidationTable"))
                {
                    m_validationTables.Add("SSim_Boolean_ValidationTable", GetValidationTableStatic());
                }

                column.ValidationTable = m_validationTables["SSim_Boolean_ValidationTable"];
            }
        }

        /// <summary>
        /// Gets a static validation table.
        /// </summary>
        /// <returns></returns>
        private static ValidationTable GetValidationTableStatic()
        {
            // Create table
            DataTable dataTable = new DataTable("PelbeRex_Boolean");

            // Create columns
            dataTable.Locale = CultureInfo.InvariantCulture;
            // The same two-column shape as list tables: a long Value and a string Display.
            dataTable.Columns.Add(new DataColumn("Value", typeof(long)));
            dataTable.Columns.Add(new DataColumn("Display", typeof(string)));

            // Create rows
            dataTable.Rows.Add(Booleans.BoolToInt(true), "Yes");
            dataTable.Rows.Add(Booleans.BoolToInt(false), "No");

            // Return the table
            return new ValidationTable(dataTable, "Value", "Display", SortOrder.None);
        }

        /// <summary>
        /// Gets the validation table data.
        /// </summary>
        /// <param name="name">The data sheet column name.</param>
        /// <param name="validationList">The validation list.</param>
        /// <param name="sortOrder">The sort order.</param>
        /// <returns></returns>
        private ValidationTable GetValidationTable(string name, string validationList, SortOrder sortOrder)
        {
            // Verify
            if (validationList == null)
            {
                RaiseException("Cannot create a list validation because the formula1 attribute has not been set.");
            }

            // Create table
            DataTable dataTable = new DataTable(name);

            // Create columns
            dataTable.Locale = CultureInfo.InvariantCulture;
            dataTable.Columns.Add(new DataColumn("Value", typeof(long)));
            dataTable.Columns.Add(new DataColumn("Display", typeof(string)));

            // formula1 holds value:label pairs separated by '|'. For example, "1:Low|2:High" gives
            // the rows (1, "Low") and (2, "High"), while "Low" or "x:Low" fails the format checks.
            foreach (string valDisplay in validationList.Split(new char[] { '|' }))
            {
                // Verify format
                string[] valDisplays = valDisplay.Split(new char[] { ':' });

                if (valDisplays.Length != 2)
                {
                    Error("The validation list values are not in the correct format: '{0}'", validationList);
                }

                // Verify integer value
                int val;

                if (!int.TryParse(valDisplays[0], out val))
                {
                    Error("The validation list values are not in the correct format: '{0}'", validationList);
                }

                // Add row to table
                dataTable.Rows.Add(Convert.ToInt64(val), valDisplays[1]);
            }

            // Create a validation table
            ValidationTable validationTable = new ValidationTable(dataTable, "Value", "Display", sortOrder);

            // Verify no duplicate values
            Dictionary<string, bool> d = new Dictionary<string, bool>();

            // Values are compared as invariant strings of the stored longs, so "1:Low|1:High"
            // fails as a duplicate even though the labels differ.
            foreach (DataRow dr in validationTable.DataSource.Rows)
            {
                if (d.ContainsKey(Convert.ToString(dr["Value"], CultureInfo.InvariantCulture)))
                {
                    RaiseException("A validation list must contain unique values.");
                }

                d[Convert.ToString(dr["Value"], CultureInfo.InvariantCulture)] = true;
            }

            return validationTable;
        }

        /// <summary>
        /// Sets column deafults.
        /// </summary>
        /// <param name="c">DataSheetColumnMetaData object.</param>
        internal static void SetSummaryDefaults(DataSheetColumnMetaData c)
        {
            // Whole numbers of zero or more, shown with format "d" and a left-aligned header.
            // AddSystemData applies this to its minimum and maximum timestep and iteration
            // columns.
            c.ValidationType = ColumnValidationType.IsWholeNumber;
            c.ValidationCondition = ColumnValidationCondition.GreaterEqual;
            c.HeaderAlignment = ColumnAlignment.Left;
            c.Formula1 = "0";
            c.Format = "d";
        }

        /// <summary>
        /// Sets timestep summary display name format.
        /// </summary>
        /// <param name="c">DataSheetColumnMetaData object.</param>
        /// <param name="columnName">Column name.</param>
        /// <param name="format">Format.</param>
        internal static void SetSummaryTimestepDisplayNameFormat(DataSheetColumnMetaData c, string columnName, string format)
        {
            // The display name comes from the named column of core_Terminology, inserted into
            // format at {0}.
            c.DisplayNameSource = "core_Terminology";
            c.DisplayNameColumn = columnName;
            c.DisplayNameFormat = format;
        }

        /// <summary>
        /// Sets column default data.
        /// </summary>
        /// <param name="column">DataSheetColumnMetaData object.</param>
        private static void SetColumnDefaults(DataSheetColumnMetaData column)
        {
            // An AnyValue column narrows to WholeNumber for ints and Decimal for doubles; other
            // data types keep AnyValue.
            if (column.ValidationType == ColumnValidationType.IsAnyValue)
            {
                if (column.DataType == typeof(int))
                {
                    column.ValidationType = ColumnValidationType.IsWholeNumber;
                }
                else if (column.DataType == typeof(double))
                {
                    column.ValidationType = ColumnValidationType.IsDecimal;
                }
            }
        }

        /// <summary>
        /// Verifies the value and display members.
        /// </summary>
        /// <param name="dataSheet">DataSheetMetaData object.</param>
        private void VerifyValueAndDisplayMember(DataSheetMetaData dataSheet)
        {
            // valueMember and displayMember must be given together, and both must name existing
            // columns.
            if (dataSheet.DisplayMember == null && dataSheet.ValueMember == null)
            {
                return;
            }

            if (dataSheet.ValueMember == null)
            {
                Error("The valueMember is missing for data sheet: '{0}'", dataSheet.Name);
            }

            if (dataSheet.DisplayMember == null)
            {
                Error("The displayMember is missing for data sheet: '{0}'", dataSheet.Name);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains(dataSheet.ValueMember))
            {
                Error("The valueMember column does not exist: '{0}'", dataSheet.ValueMember);
            }

            if (!dataSheet.DataSheetColumnMetaData.Contains(dataSheet.DisplayMember))
            {
                Error("The displayMember column does not exist: '{0}'", dataSheet.DisplayMember);
            }
        }

        /// <summary>
        /// Verifies the sort columns.
        /// </summary>
        /// <param name="dataSheet">The data sheet.</param>
        private void AddSortColumns(DataSheetMetaData dataSheet)
        {
            if (dataSheet.SortColumns == null)
            {
                return;
            }

            // Only checks that each '|'-separated, trimmed name is a column of the sheet. The
            // SortColumns string itself is stored unchanged.
            foreach (string name in dataSheet.SortColumns.Split(new char[] { '|' }))
            {
                string tname = name.Trim();

                if (!dataSheet.DataSheetColumnMetaData.Contains(tname))
                {
                    Error("The sort column does not exist: '{0}'", tname);
                }
            }
        }

        /// <summary>
        /// Adds filter columns.
        /// </summary>
        /// <param name="dataSheet">The data sheet.</param>
        private void AddFilterColumns(DataSheetMetaData dataSheet)
        {
            if (dataSheet.FilterColumns == null)
            {
                return;
            }

            foreach (string name in dataSheet.FilterColumns.Split(new char[] { '|' }))
            {
                string tname = name.Trim();

                if (!dataSheet.DataSheetColumnMetaData.Contains(tname))
                {
                    Error("The filter column does not exist: '{0}'", tname);
                }

                // Unlike sort columns, each filter column is also marked on its column metadata.
                dataSheet.DataSheetColumnMetaData[tname].IsFilterColumn = true;
            }
        }

        /// <summary>
        /// Returns the data transfer type.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <returns></returns>
        private DataTransferType GetDataTransferType(XElement node)
        {
            string[] types = this.ReadRequiredStringAttributeValue(node, "transferType").Split(new char[] { '|' });

            // Split always yields at least one part, so an empty or unknown part fails through the
            // loop below.
            if (types.Length == 0)
            {
                RaiseException("The transfer type is not valid.");
            }

            // Starts from the enum's default and ORs in one flag per recognized part; parts are
            // case-sensitive.
            DataTransferType transferType = default(DataTransferType);

            foreach (string t in types)
            {
                if (t == "Library")
                {
                    transferType |= DataTransferType.Library;
                }
                else if (t == "Scenario")
                {
                    transferType |= DataTransferType.Scenario;
                }
                else if (t == "Datasheet")
                {
                    transferType |= DataTransferType.DataSheet;
                }
                else
                {
                    RaiseException("The transfer type is not valid.");
                }
            }

            return transferType;
        }

        /// <summary>
        /// Returns the transformer datasheet type.
        /// </summary>
        /// <param name="node">The XML element.</param>
        /// <returns></returns>
        private PipelineDataSheetType ReadDataSheetType(XElement node)
        {
            string type = this.ReadRequiredStringAttributeValue(node, "type");

            // Type names are exact: Input, Output or Both.
            if (type == "Input")
            {
                return PipelineDataSheetType.Input;
            }

            if (type == "Output")
            {
                return PipelineDataSheetType.Output;
            }

            if (type == "Both")
            {
                return PipelineDataSheetType.Both;
            }

            Error("A transformer dataSheet 'type' must be 'Input', 'Output', or 'Both': '{0}'.", type);
            return PipelineDataSheetType.Input;
        }

        /// <summary>
        /// Returns the column data type.
        /// </summary>
        /// <param name="type">The string representation of the type.</param>
        /// <returns></returns>
        private Type ReadDataType(string type)
        {
            // Only five data type names are recognized, and any other is an error; the null return
            // after Error is never reached by a successful load.
            if (type == "Boolean")
            {
                return typeof(bool);
            }

            if (type == "Integer")
            {
                return typeof(int);
            }

            if (type == "Double")
            {
                return typeof(double);
            }

            if (type == "String")
            {
                return typeof(string);
            }

            if (type == "Date")
            {
                return typeof(DateTime);
            }

            Error("The dataType attribute value is not valid: '{0}'", type);
            return null;
        }

        /// <summary>
        /// Returns the validation type.
        /// </summary>
        /// <param name="type">The string representation of the type.</param>
        /// <returns></returns>
        private DataSheetValidationType ReadDataSheetValidationType(string type)
        {
            // Only Unique, UniqueOrNull and LessEqual are valid for datasheet validation elements.
            if (type == "Unique")
            {
                return DataSheetValidationType.Unique;
            }

            if (type == "UniqueOrNull")
            {
                return DataSheetValidationType.UniqueOrNull;
            }

            if (type == "LessEqual")
            {
                return DataSheetValidationType.LessEqual;
            }

            Error("The data sheet validationType attribute value is not valid: '{0}'", type);
            return DataSheetValidationType.Unique;
        }

        /// <summary>
        /// Returns the column validation type.
        /// </summary>
        /// <param name="type">The string representation of the type.</param>
        /// <returns></returns>
        private ColumnValidationType ReadColumnValidationType(string type)
        {
            // A missing validationType means AnyValue, which SetColumnDefaults may later narrow
            // for int and double columns.
            if (type == "AnyValue" || type == null)
            {
                return ColumnValidationType.IsAnyValue;
            }

            if (type == "WholeNumber")
            {
                return ColumnValidationType.IsWholeNumber;
            }

            if (type == "String")
            {
                return ColumnValidationType.IsString;
            }

            if (type == "Decimal")
            {
                return ColumnValidationType.IsDecimal;
            }

            if (type == "Date")
            {
                return ColumnValidationType.IsDate;
            }

            if (type == "Unique")
            {
                return ColumnValidationType.IsUnique;
            }

            if (type == "List")
            {
                return ColumnValidationType.IsList;
            }

            if (type == "Datasheet")
            {
                return ColumnValidationType.IsDataSheet;
            }

            Error("The data sheet column validationType attribute value is not valid: '{0}'", type);
            return ColumnValidationType.IsAnyValue;
        }

        /// <summary>
        /// Returns the column validation condition.
        /// </summary>
        /// <param name="condition">The string representation of the condition.</param>
        /// <returns></returns>
        private ColumnValidationCondition ReadColumnValidationCondition(string condition)
        {
            // A missing condition means None. The names match the XML spelling exactly, such as
            // "GreaterEqual".
            if (condition == "None" || condition == null)
            {
                return ColumnValidationCondition.None;
            }

            if (condition == "Between")
            {
                return ColumnValidationCondition.Between;
            }

            if (condition == "Equal")
            {
                return ColumnValidationCondition.Equal;
            }

            if (condition == "Greater")
            {
                return ColumnValidationCondition.Greater;
            }

            if (condition == "GreaterEqual")
            {
                return ColumnValidationCondition.GreaterEqual;
            }

            if (condition == "Less")
            {
                return ColumnValidationCondition.Less;
            }

            if (condition == "LessEqual")
            {
                return ColumnValidationCondition.LessEqual;
            }

            if (condition == "NotBetween")
            {
                return ColumnValidationCondition.NotBetween;
            }

            if (condition == "NotEqual")
            {
                return ColumnValidationCondition.NotEqual;
            }

            Error("The data sheet column validationCondition attribute value is not valid: '{0}'", condition);
            return ColumnValidationCondition.None;
        }

        /// <summary>
        /// Returns the column alignment.
        /// </summary>
        /// <param name="alignment">The string representation of the alignment.</param>
        /// <returns></returns>
        private ColumnAlignment ReadColumnAlignment(string alignment)
        {
            // A missing alignment reads as Left, which is why SetColumnAlignments checks the raw
            // attribute to tell default from explicit.
            if (alignment == "Left" || alignment == null)
            {
                return ColumnAlignment.Left;
            }

            if (alignment == "Right")
            {
                return ColumnAlignment.Right;
            }

            if (alignment == "Center")
            {
                return ColumnAlignment.Center;
            }

            Error("The data sheet columnAlignment attribute value is not valid: '{0}'", alignment);
            return ColumnAlignment.Left;
        }

        /// <summary>
        /// Returns the column auto size mode.
        /// </summary>
        /// <param name="mode">The string representation of the mode.</param>
        /// <returns></returns>
        private AutoSizeMode ReadColumnAutoSizeMode(string mode)
        {
            if (mode == "None")
            {
                return AutoSizeMode.None;
            }

            // A missing autoSizeMode means Fill, whereas "None" must be written out.
            if (mode == "Fill" || mode == null)
            {
                return AutoSizeMode.Fill;
            }

            if (mode == "ColumnHeader")
            {
                return AutoSizeMode.ColumnHeader;
            }

            if (mode == "AllCells")
            {
                return AutoSizeMode.AllCells;
            }

            if (mode == "DisplayedCells")
            {
                return AutoSizeMode.DisplayedCells;
            }

            Error("The data sheet column autoSizeMode attribute value is not valid: '{0}'", mode);
            return AutoSizeMode.None;
        }

        /// <summary>
        /// Returns the sort order.
        /// </summary>
        /// <param name="sortOrder">The string representation of the sort order.</param>
        /// <returns></returns>
        private SortOrder ReadDataSheetSortOrder(string sortOrder)
        {
            // Both a missing value and "SortNone" mean no sorting; anything other than SortAsc or
            // SortDesc fails.
            if (sortOrder == null || sortOrder == "SortNone")
            {
                return SortOrder.None;
            }

            if (sortOrder == "SortAsc")
            {
                return SortOrder.Ascending;
            }

            if (sortOrder == "SortDesc")
            {
                return SortOrder.Descending;
            }

            Error("The sort order is not valid: '{0}'", sortOrder);
            return SortOrder.Ascending;
        }

        /// <summary>
        /// Verifies the column validations.
        /// </summary>
        /// <param name="column">DataSheetColumnMetaData object.</param>
        private void VerifyColumnValidations(DataSheetColumnMetaData column)
        {
            // Numeric columns with any condition need a numeric formula1, parsed with the
            // invariant culture. For example, GreaterEqual with formula1 "0" passes, and Between
            // with "1" and "10" passes only when formula2 is also given.
            if (column.ValidationType == ColumnValidationType.IsWholeNumber || column.ValidationType == ColumnValidationType.IsDecimal)
            {
                // If null, can be null if and only if there are no condition validations
                if (column.ValidationCondition != ColumnValidationCondition.None)
                {
                    // If not null, must be a double
                    if (column.Formula1 == null)
                    {
                        Error("Missing formula1 attribute: '{0}'", column.Name);
                    }

                    double d;

                    if (!double.TryParse(column.Formula1, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    {
                        Error("The formula1 attribute value must be a number: '{0}'", column.Name);
                    }

                    // If between, must have formula2 be a double
                    if (column.ValidationCondition == ColumnValidationCondition.Between ||
                        column.ValidationCondition == ColumnValidationCondition.NotBetween)
                    {
                        if (column.Formula2 == null)
                        {
                            Error("Missing formula2 attribute: '{0}'", column.Name);
                        }

                        if (!double.TryParse(column.Formula2, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                        {
                            Error("formula2 attribute value must be a number: '{0}'", column.Name);
                        }
                    }
                }
            }
            else if (column.ValidationType == ColumnValidationType.IsList)
            {
                // List columns must carry their value:label list in formula1, which
                // SetColumnValidationTable turns into a table.
                if (column.Formula1 == null)
                {
                    Error("A 'List' validation requires the list values in formula1: '{0}'", column.Name);
                }
            }
            else if (column.ValidationType == ColumnValidationType.IsDataSheet)
            {
                if (column.Formula1 == null)
                {
                    Error("A 'DataSheet' validation requires the data sheet name in formula1: '{0}'", column.Name);
                }

                // Datasheet lookups are allowed only on Project and Scenario sheets. formula1
                // names the target sheet and gets the namespace when it has none.
                if (column.DataSheetMetaData.DataScope != DataScope.Project && column.DataSheetMetaData.DataScope != DataScope.Scenario)
                {
                    Error("'DataSheet' validations are only supported for data sheets with a Project or a Scenario scope: '{0}'", column.Name);
                }

                column.Formula1 = this.AddPelbeRexNames(column.Formula1);
            }
        }

        /// <summary>
        /// Verifies the data provider filter.
        /// </summary>
        /// <param name="filter">The filter value.</param>
        private void VerifyFilter(string filter)
        {
            // A filter "Text files|*.txt" gives two parts and passes; one without '|' or with more
            // than one '|' fails.
            string[] filters = filter.Split(new char[] { '|' });

            if (filters.Length == 0)
            {
                Error("The filter is not in the correct format: {0}", filter);
                return;
            }

            if (filters.Length != 2)
            {
                Error("Multiple filters are not allowed: {0}", filter);
            }
        }
    }
}
