/*
 * Event data for a data sheet that also carries column values by name; values go in through
 * AddValue and come out through GetValue as raw objects, with a default, or as invariant-culture
 * text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelbeRex.Core
{
    public class DataSheetMonitorEventArgs : DataSheetEventArgs
    {
        private readonly Dictionary<string, object> m_changes = new Dictionary<string, object>();

        internal DataSheetMonitorEventArgs(DataSheet dataSheet) : base(dataSheet) { }

        internal void AddValue(string columnName, object value)
        {
            // Dictionary.Add throws if the same column name is added twice. Names are matched
            // exactly, with case.
            m_changes.Add(columnName, value);
        }

        public object GetValue(string columnName)
        {
            if (!m_changes.ContainsKey(columnName))
            {
                // A missing column and a stored null both give null here, so the overloads below
                // cannot tell them apart.
                return null;
            }

            return m_changes[columnName];
        }

        public string GetValue(string columnName, string defaultValue)
        {
            object value = this.GetValue(columnName);

            if (value == null)
            {
                return defaultValue;
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public string GetValue(string columnName, string defaultValue, string format)
        {
            object value = this.GetValue(columnName);

            if (value == null)
            {
                return defaultValue;
            }

            string s = Convert.ToString(value, CultureInfo.InvariantCulture);

            if (format != null)
            {
                // The format is applied to text that has already been converted. For example, 12.5
                // with "{0} ha" gives "12.5 ha".
                s = string.Format(format, s);
            }

            return s;
        }
    }
}
