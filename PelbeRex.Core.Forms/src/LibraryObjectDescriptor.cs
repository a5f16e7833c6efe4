/*
 * Serializable record of public fields naming a library item, its type, its source library and its
 * source project.
 */
using System;

namespace PelbeRex.Core.Forms
{
    [Serializable]
    internal class LibraryObjectDescriptor
    {
        public int ItemId;
        public string ItemType;
        public string SourceLibrary;
        public bool RequiresProject;
        public int SourceProjectId;
    }
}
