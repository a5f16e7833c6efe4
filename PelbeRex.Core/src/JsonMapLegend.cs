/*
 * Builds a map legend from a legend file. The file name gives the layout number and the variable,
 * and each content line after the first two gives one dictionary per legend entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace PelbeRex.Core
{
    internal class JsonMapLegend
    {
        public int? MapLayout { get; set; }
        public string Variable { get; set; }
        public List<Dictionary<string, string>> Values { get; set; }

        public JsonMapLegend(string legendFile)
        {
            // 'L_Map3_cover_type.csv' splits into L, Map3, cover and type, giving layout 3 and
            // variable cover_type. With exactly three parts there is no layout, and parts 1 and 2
            // form the variable. If part 1 has no digits, Convert.ToInt32 fails on the empty
            // match.
            string[] values = Path.GetFileNameWithoutExtension(legendFile).Split(new char[] { '_' });
            int entries = 0;

            if (values.Length > 3)
            {
                this.MapLayout = Convert.ToInt32(Regex.Match(values[1], @"\d+").Value);
                this.Variable = "";
                for (int i = 2; i < values.Length; ++i)
                {
                    this.Variable += values[i] + (i <= values.Length - 2 ? "_" : "");
                }
            }
            else if (values.Length == 3)
            {
                this.MapLayout = null;
                this.Variable = values[1] + "_" + values[2];
            }
            else
            {
                CoreShared.ThrowPublishException("Legend files in undetectable format");
            }

            List<Dictionary<string, string>> legendList = new List<Dictionary<string, string>>();
            foreach (string commaLine in File.ReadLines(legendFile))
            {
                // The first two lines are skipped. Each later line needs at least six
                // comma-separated fields, Value, R, G, B, A and Label, in that order, and a label
                // containing a comma is cut at that comma.
                if (entries < 2)
                {
                    ++entries;
                }
                else
                {
                    string[] elements = commaLine.Split(new char[] {','});
                    Dictionary<string, string> elementValues = new Dictionary<string, string>()
                    {
                        { "Value", elements[0] },
                        { "R", elements[1] },
                        { "G", elements[2] },
                        { "B", elements[3] },
                        { "A", elements[4] },
                        { "Label", elements[5] }
                    };
                    legendList.Add(elementValues);
                }
            }

            this.Values = legendList;
        }
    }
}
