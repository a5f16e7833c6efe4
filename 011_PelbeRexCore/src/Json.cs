using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Text;

namespace PelbeRex.Core
{
    /// <summary>
    /// Minimal reflection-based JSON writer for simple objects, lists and dictionaries.
    /// </summary>
    internal class Json
    {
        internal static string Serialize(object obj)
        {
            StringBuilder sb = new StringBuilder();

            if (obj == null)
            {
                return "null";
            }

            if (obj is string || obj is Enum)
            {
                // Strings are not escaped; backslashes become forward slashes, e.g. "C:\a" becomes
                // "C:/a", so paths stay valid JSON.
                sb.Append("\"");
                sb.Append(obj);
                sb.Append("\"");
                return sb.ToString().Replace("\\", "/");
            }

            if (obj is int || obj is double || obj is bool)
            {
                // Lowercasing turns True into true; doubles use the current culture's formatting.
                sb.Append(obj);
                string s = sb.ToString().ToLower();
                return s;
            }

            if (IsGenericList(obj))
            {
                IList obj2 = (IList)obj;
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
                    // Keys go through Serialize, so a non-string key such as an int is written
                    // without quotes.
                    sb.Append(Serialize(kvp.Key));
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

            // Any other type is written as an object of all its public properties, recursively.
            List<PropertyInfo> props = new List<PropertyInfo>(obj.GetType().GetProperties());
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

            if (!obj.GetType().GetGenericTypeDefinition().IsAssignableFrom(typeof(Dictionary<,>)))
            {
                return false;
            }

            return true;
        }
    }
}
