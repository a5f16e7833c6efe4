/*
 * Reads and writes small XML reference files that point at a file, folder, URL, external data or a
 * scenario in another library. Create checks the target against the reference type and saves a
 * root element with type, path and argument children. Load parses such a file back into an
 * instance. LoadRelative also resolves a relative stored path against a folder the caller gives.
 * Type names are converted to and from strings through CoreShared.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PelbeRex.Core
{
    internal class ExternalRef
    {
        private string m_refPath;
        private string m_refArg;

        internal string RefPath
        {
            get
            {
                return m_refPath;
            }
            set
            {
                m_refPath = value;
            }
        }

        internal string RefArg
        {
            get
            {
                return m_refArg;
            }
            set
            {
                m_refArg = value;
            }
        }

        /// <summary>
        /// Stays NotSet only for instances built directly, because Load rejects that value.
        /// </summary>
        internal ExternalReferenceType RefType = ExternalReferenceType.NotSet;

        public ExternalRef() { }

        /// <summary>
        /// The checks run in this order. refPath must be non-empty, refFileName must be rooted,
        /// refPath must not end in .ref in any letter case, and the two paths must differ. Only
        /// after these does the type-specific check run.
        /// </summary>
        public static void Create(string refFileName, ExternalReferenceType refType, string refPath, string refArg = null)
        {
            if (string.IsNullOrEmpty(refPath))
            {
                throw new ArgumentException("The reference path must be provided.");
            }

            if (!Path.IsPathRooted(refFileName))
            {
                throw new ArgumentException("The reference file name must be an absolute path.");
            }

            if (Path.GetExtension(refPath).ToLower() == ".ref")
            {
                throw new ArgumentException("The reference path cannot also be a reference file.");
            }

            if (CoreShared.PathsIdentical(refFileName, refPath))
            {
                throw new ArgumentException("The reference file name and reference path cannot be the same.");
            }

            if (refType == ExternalReferenceType.File)
            {
                // Existence is checked only for rooted paths. A relative path is accepted
                // unchecked, and LoadRelative later combines such a path with a base folder.
                if (Path.IsPathRooted(refPath))
                {
                    if (!File.Exists(refPath))
                    {
                        throw new ArgumentException("The reference path specifies a file that does not exist: " + refPath);
                    }
                }
            }
            else if (refType == ExternalReferenceType.Folder)
            {
                if (Path.IsPathRooted(refPath))
                {
                    if (!Directory.Exists(refPath))
                    {
                        throw new ArgumentException("The reference path specifies a folder that does not exist: " + refPath);
                    }
                }
            }
            else if (refType == ExternalReferenceType.Url || refType == ExternalReferenceType.ExtData)
            {
                // No validation
            }
            else if (refType == ExternalReferenceType.Library)
            {
                // Unlike File and Folder, a library path is checked even when relative;
                // File.Exists then resolves it against the current directory.
                if (!File.Exists(refPath))
                {
                    throw new ArgumentException("The refPath parameter specifies a library that does not exist: " + refPath);
                }

                if (refArg == null)
                {
                    throw new ArgumentException("The refArg parameter (a scenario id) is required for and external reference type of 'Library'.");
                }
            }
            else
            {
                // NotSet and any unlisted value end here.
                throw new ArgumentException("The reference type is not valid.");
            }

            XDocument doc = new XDocument();
            XElement root = new XElement(CoreConstants.EXT_REF_ELEMENT_NAME);

            doc.Add(root);
            root.Add(new XElement(CoreConstants.EXT_REF_TYPE_ELEMENT_NAME, CoreShared.StringFromExtRefType(refType)));
            root.Add(new XElement(CoreConstants.EXT_REF_PATH_ELEMENT_NAME, refPath));
            // A null refArg writes an empty element, which Load reads back as "" rather than null.
            root.Add(new XElement(CoreConstants.EXT_REF_ARG_ELEMENT_NAME, refArg));

            // XDocument.Save overwrites any existing file at refFileName.
            doc.Save(refFileName);
        }

        public static ExternalRef Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new ArgumentException("The external reference file does not exist.");
            }

            XDocument doc;

            try
            {
                doc = XDocument.Load(fileName);
            }
            catch (Exception)
            {
                // Any parse failure becomes this ArgumentException, and the parser's own exception
                // is not kept.
                throw new ArgumentException("The file is not an external reference file.");
            }

            XElement root = doc.Element(CoreConstants.EXT_REF_ELEMENT_NAME);

            if (root == null)
            {
                throw new ArgumentException("The file is not an external reference file.");
            }

            // Structural problems above throw ArgumentException. Missing or invalid content from
            // here on throws InvalidDataException.
            string type = GetElementString(root, CoreConstants.EXT_REF_TYPE_ELEMENT_NAME);

            if (type == null)
            {
                throw new InvalidDataException("The external reference file is missing the reference type.");
            }

            ExternalReferenceType refType = CoreShared.ExtRefTypeFromString(type);

            if (refType == ExternalReferenceType.NotSet)
            {
                throw new InvalidDataException("The external reference file type is not valid.");
            }

            string path = GetElementString(root, CoreConstants.EXT_REF_PATH_ELEMENT_NAME);

            if (path == null)
            {
                throw new InvalidDataException("The external reference file is missing the reference path.");
            }

            string arg = GetElementString(root, CoreConstants.EXT_REF_ARG_ELEMENT_NAME);

            // The argument is required only for Library. Because an empty element reads as "",
            // only an absent element triggers this.
            if ((arg == null) && refType == ExternalReferenceType.Library)
            {
                throw new InvalidDataException("The external reference file is missing the reference argument.");
            }

            ExternalRef result = new ExternalRef();
            result.RefType = refType;
            result.RefPath = path;
            result.RefArg = arg;

            return result;
        }

        /// <summary>
        /// Returns a new instance and leaves the loaded one unchanged. For example, a stored
        /// Data\input.csv with relativeToPath C:\Lib gives C:\Lib\Data\input.csv. Path.Combine does
        /// not collapse ".." segments.
        /// </summary>
        public static ExternalRef LoadRelative(string fileName, string relativeToPath)
        {
            ExternalRef result = ExternalRef.Load(fileName);

            if (Path.IsPathRooted(result.RefPath))
            {
                CoreShared.ThrowArgumentException("The reference file does not contain a relative path: {0}", fileName);
            }

            return new ExternalRef()
            {
                RefType = result.RefType,
                RefPath = Path.Combine(relativeToPath, result.RefPath),
                RefArg = result.RefArg
            };
        }

        /// <summary>
        /// Returns null only when no element of that name exists. If there are several, the first
        /// one's text is used, and an empty element gives "".
        /// </summary>
        private static string GetElementString(XElement root, string name)
        {
            if (root.Elements(name).Any())
            {
                return root.Element(name).Value;
            }

            return null;
        }
    }
}
