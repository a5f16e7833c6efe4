/*
 * Extends the shared naming base with the names and assemblies of a class and of a view class,
 * stored only as strings, and with a Properties collection. Alongside it, PackageMetaData holds a
 * package's name, version and external metadata, all fixed at construction.
 */
namespace PelbeRex.Core
{
    internal abstract class MetaDataClass : MetaDataBase
    {
        private string ClassNameField;
        public string ClassName { get { return ClassNameField; } set { ClassNameField = value; } }
        private string ClassAssemblyField;
        public string ClassAssembly { get { return ClassAssemblyField; } set { ClassAssemblyField = value; } }
        private string ViewClassNameField;
        public string ViewClassName { get { return ViewClassNameField; } set { ViewClassNameField = value; } }
        private string ViewClassAssemblyField;
        public string ViewClassAssembly { get { return ViewClassAssemblyField; } set { ViewClassAssemblyField = value; } }
        /// <summary>
        /// Created once in the protected constructor and never replaced, so every derived object,
        /// such as DataSheetMetaData, has a non-null property list that starts empty.
        /// </summary>
        private readonly MetaDataPropertyCollection PropertiesField;
        public MetaDataPropertyCollection Properties { get { return PropertiesField; } }
        protected MetaDataClass()
        {
            PropertiesField = new MetaDataPropertyCollection();
        }
    }
    internal class PackageMetaData
    {
        private readonly string NameField;
        public string Name { get { return NameField; } }
        private readonly string VersionField;
        public string Version { get { return VersionField; } }
        private readonly PackageMetaDataEx ExternalMetaDataField;
        public PackageMetaDataEx ExternalMetaData { get { return ExternalMetaDataField; } }
        public PackageMetaData(string name, string version, PackageMetaDataEx externalMetaData)
        {
            NameField = name;
            VersionField = version;
            ExternalMetaDataField = externalMetaData;
        }
    }
}
