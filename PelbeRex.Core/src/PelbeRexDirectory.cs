/*
 * Lists the entries of a folder as PelbeRexDirectory objects, one per subfolder and one per file
 * that loads as a folder-type ExternalRef. GetDirectories adds subfolders before files and hands
 * each path to LoadFromPath, which decides whether the path yields an entry; paths that yield none
 * are skipped.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace PelbeRex.Core
{
    internal class PelbeRexDirectory
    {
        /// <summary>
        /// Location whose contents the entry stands for; for an external reference this is the
        /// referenced folder, not the reference file.
        /// </summary>
        public string FullName;
        /// <summary>
        /// Path actually found inside the parent folder; equal to FullName for a plain subfolder.
        /// </summary>
        public string SourcePath;

        public PelbeRexDirectory(string fullPath, string sourcePath)
        {
            FullName = fullPath;
            SourcePath = sourcePath;
        }
    }

    internal class PelbeRexDirectoryService
    {
        //Returns the list of files and directories in specified directory. 
        //If encounter any external reference file in the existing files/directories will return those referenced directories instead (using the external file path).
        public static List<PelbeRexDirectory> GetDirectories(string parentDirectory)
        {
            List<PelbeRexDirectory> list = new List<PelbeRexDirectory>();
            
            string[] directories = Directory.GetDirectories(parentDirectory);
            string[] files = Directory.GetFiles(parentDirectory);

            foreach (string directory in directories)
            {
                PelbeRexDirectory d = LoadFromPath(directory);
                if (d != null)
                {
                    list.Add(d);
                }
            }

            foreach (string file in files)
            {
                PelbeRexDirectory d = LoadFromPath(file);
                if (d != null)
                {
                    list.Add(d);
                }
            }

            return list;
        }
        
        public static PelbeRexDirectory LoadFromPath(string path)
        {
            PelbeRexDirectory d = null;

            // Real folders map to themselves; every other path is tried as an external reference
            // file.
            if (Directory.Exists(path))
            {
                d = new PelbeRexDirectory(path, path);
            }
            else
            {
                ExternalRef extRef = null;

                try
                {
                    extRef = ExternalRef.Load(path);
                }
                catch(Exception ex)
                {
                    // A file that fails to load is logged as a warning and then treated like any
                    // non-folder file, so one bad file never stops the listing.
                    Trace.TraceWarning("Failed to load external reference file '{0}': {1}", path, ex.Message);
                }

                if (extRef != null)
                {
                    // References of any other type give null, so the caller leaves them out.
                    if (extRef.RefType == ExternalReferenceType.Folder)
                    {
                        d = new PelbeRexDirectory(extRef.RefPath, path);
                    }
                }
            }

            return d;
        }
    }
}
