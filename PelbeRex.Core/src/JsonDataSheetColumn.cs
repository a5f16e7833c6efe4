/*
 * Describes one data sheet column: its data type, validation settings, formulas, linked sheet, and
 * visibility, optional and key flags.
 */
using System.Collections.Generic;

namespace PelbeRex.Core
{
    internal class JsonDataSheetColumn
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string DataType { get; set; }
        public bool IsExternalFile { get; set; }
        public bool IsRaster { get; set; }
        public string ValidationTable { get; set; }
        public string ValidationColumn { get; set; }
        public string ValidationType { get; set; }
        public string ValidationCondition { get; set; }
        public string Formula1 { get; set; }
        public string Formula2 { get; set; }
        public string DataSheet { get; set; }
        public string DataSheetDisplayName { get; set; }
        public bool IsVisible { get; set; }
        public bool IsOptional { get; set; }
        public bool IsPrimaryKey { get; set; }
        /// <summary>
        /// Unlike the lists on JsonDataSheet, this map has no initializer and stays null until
        /// assigned, so readers must check it before use.
        /// </summary>
        public Dictionary<string, string> Options { get; set; }
    }
}
