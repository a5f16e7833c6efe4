/*
 * Converts between bool and stored integer values: true becomes -1 and false 0. Reading back
 * treats DBNull, null and 0 as false and any other integer as true.
 */
using System;

namespace PelbeRex.Core
{
    public static class Booleans
    {
        public static int BoolToInt(bool value)
        {
            if (value) return -1;

            return 0;
        }

        public static bool BoolFromValue(object value)
        {
            if (value == System.DBNull.Value) return false;

            if (value == null) return false;

            int i;
            // The text form is parsed, so 5 or "5" gives true, while "abc" or "1.5" is rejected.
            bool result = int.TryParse(value.ToString(), out i);

            if (!result)
                CoreShared.ThrowArgumentException("The value must be an integer or NULL.");

            if (i == 0) return false;

            return true;
        }

        internal static bool StringToBool(string s)
        {
            // Accepts "Yes", "YES", "yes", etc.
            if (String.Compare(s, "Yes", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
