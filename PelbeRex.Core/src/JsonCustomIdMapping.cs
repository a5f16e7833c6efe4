/*
 * Holds the names, titles and value table for mapping raster pixel values to two lookup values.
 * The constructor sets the names and titles, and AddLookupValueMapping fills the table one pixel
 * value at a time. CustomIdLookupValueMappings turns the table into a list of three-key
 * dictionaries for output.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelbeRex.Core
{
    internal class JsonCustomIdMapping
    {
        private string customIdLookupDatasheetName;
        public string CustomIdLookupDatasheetName { get => customIdLookupDatasheetName; set => customIdLookupDatasheetName = value; }
        private string customIdRasterFileName;
        public string CustomIdRasterFileName { get => customIdRasterFileName; set => customIdRasterFileName = value; }
        private string customIdLookupTitle1;
        public string CustomIdLookupTitle1 { get => customIdLookupTitle1; set => customIdLookupTitle1 = value; }
        private string customIdLookupTitle2;
        public string CustomIdLookupTitle2 { get => customIdLookupTitle2; set => customIdLookupTitle2 = value; }
        /// <summary>
        /// Keyed by raster pixel value; each entry pairs the two lookup values.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string>> lookupValueMappings = new Dictionary<string, Tuple<string, string>>();
        public List<Dictionary<string, string>> CustomIdLookupValueMappings
        {
            get
            {
                // Builds a fresh list on every read, one dictionary per entry in the dictionary's
                // enumeration order, so edits to the returned list don't change the stored
                // mappings.
                return lookupValueMappings.Select(kvp => new Dictionary<string, string>(3)
                {
                    { "RasterPixelValue", kvp.Key },
                    { "LookupVal1", kvp.Value.Item1 },
                    { "LookupVal2", kvp.Value.Item2 },
                }).ToList();
            }
        }

        private string sourceFileName;
        internal string SourceFileName { get => sourceFileName; set => sourceFileName = value; }

        public JsonCustomIdMapping(
            string customIdLookupDatasheetName,
            string customIdRasterFileName,
            string sourceFileName, 
            string customIdLookupTitle1,
            string customIdLookupTitle2)
        {
            CustomIdLookupDatasheetName = customIdLookupDatasheetName;
            CustomIdRasterFileName = customIdRasterFileName;
            SourceFileName = sourceFileName;
            CustomIdLookupTitle1 = customIdLookupTitle1;
            CustomIdLookupTitle2 = customIdLookupTitle2;
        }

        internal void AddLookupValueMapping(string key, string val1, string val2)
        {
            // Indexer assignment lets a repeated key overwrite the earlier pair instead of
            // throwing: adding key "5" twice keeps only the second values. A null key throws.
            lookupValueMappings[key] = Tuple.Create(val1, val2);
        }
    }
}
