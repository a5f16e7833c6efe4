/*
 * Turns an object graph into a JSON string by dispatching on runtime type: null, strings and
 * enums, numbers and bools, DateTime, List<> or arrays, Dictionary<,>, and finally any other
 * object through its public properties. Each branch builds text in its own StringBuilder and calls
 * Serialize again for nested values, so lists, dictionaries and objects can nest to any depth.
 * Escape and the two type tests are helpers called only from Serialize, and no state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// Minimal reflection-based JSON writer for simple objects, lists and dictionaries.
    /// </summary>
    internal class Json
    {
        /// <summary>
        /// The order of the checks matters: a string is caught before the list test, and a DateTime
        /// is formatted with "o" and sent back through the string branch, so it comes out quoted.
        /// </summary>
        internal static string Serialize(object obj)
        {
            StringBuilder sb = new StringBuilder();

            if (obj == null)
            {
                return "null";
            }

            if (obj is string || obj is Enum)
            {
                // Backslashes become forward slashes, e.g. "C:\a" becomes "C:/a"; quotes and
                // control characters are escaped so the output stays valid JSON.
                sb.Append("\"");
                sb.Append(Escape(obj.ToString().Replace("\\", "/")));
                sb.Append("\"");
                return sb.ToString();
            }

            if (obj is int || obj is long || obj is float || obj is double || obj is decimal || obj is bool)
            {
                // Lowercasing turns True into true; numbers use invariant culture formatting.
                sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
                // The whole text is lowercased, so a large double such as 1.5E+20 comes out as
                // 1.5e+20, which is still valid JSON.
                string s = sb.ToString().ToLower();
                return s;
            }

            if (obj is DateTime)
            {
                return Serialize(((DateTime)obj).ToString("o", CultureInfo.InvariantCulture));
            }

            // Array implements IList, so the single cast below serves both arrays and List<>
            // values.
            if (IsGenericList(obj) || obj is Array)
            {
                IList obj2 = (IList)obj;
                // A comma is written after every element but the last: for three elements the
                // countdown drops to 2, 1, 0, so only the first two are followed by commas, and an
                // empty list yields [].
                int commaCountdown = obj2.Count;
                sb.Append("[");
                foreach (object value in obj2)
                {
                    sb.Append(Serialize(value));

                    if (--commaCountdown > 0)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("]");
                return sb.ToString();
            }

            if (IsGenericDictionary(obj))
            {
                IDictionary obj2 = (IDictionary)obj;
                int commaCountdown = obj2.Count;
                sb.Append("{");
                foreach (DictionaryEntry kvp in obj2)
                {
                    // Keys are converted to strings first, so a non-string key such as an int is
                    // written with quotes.
                    sb.Append(Serialize(Convert.ToString(kvp.Key, CultureInfo.InvariantCulture)));
                    sb.Append(":");
                    sb.Append(Serialize(kvp.Value));

                    if (--commaCountdown > 0)
                    {
                        sb.Append(",");
                    }
                }
                sb.Append("}");
                return sb.ToString();
            }

            // Any other type is written as an object of all its public non-indexed properties, recursively.
            List<PropertyInfo> props = new List<PropertyInfo>(obj.GetType().GetProperties());
            // Indexers are removed because reading them with GetValue(obj) and no index arguments
            // would throw.
            props.RemoveAll(p => p.GetIndexParameters().Length > 0);
            int commaCountdown1 = props.Count;
            sb.Append("{");
            foreach (PropertyInfo prop in props)
            {
                sb.Append("\"");
                sb.Append(prop.Name);
                sb.Append("\"");
                sb.Append(":");
                sb.Append(Serialize(prop.GetValue(obj)));
                if (--commaCountdown1 > 0)
                {
                    sb.Append(",");
                }
            }
            sb.Append("}");
            return sb.ToString();
        }

        private static string Escape(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (c == '"')
                {
                    sb.Append("\\\"");
                }
                else if (c < ' ')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        private static bool IsGenericList(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is IList))
            {
                return false;
            }

            // A non-generic IList such as ArrayList returns false here and is then written through
            // the property branch instead.
            if (!obj.GetType().IsGenericType)
            {
                return false;
            }

            // This matches only List<> itself, not other generic IList types.
            if (!obj.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(List<>)))
            {
                return false;
            }

            return true;
        }

        private static bool IsGenericDictionary(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (!(obj is IDictionary))
            {
                return false;
            }

            if (!obj.GetType().IsGenericType)
            {
                return false;
            }

            // As with lists, only Dictionary<,> passes, so another generic IDictionary such as
            // SortedDictionary<,> returns false and is written through its properties.
            if (!obj.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(Dictionary<,>)))
            {
                return false;
            }

            return true;
        }
    }
}
