/*
 * Builds a text description of the operating system for logging.
 */
using System;
using System.Linq;
using System.Management;

namespace PelbeRex.Core
{
    internal class PipelineUtils
    {
        internal static string GetOsInformation()
        {
            string result = "";

            try
            {
                // Queries WMI for the OS caption. Any exception is swallowed and leaves result
                // empty, and FirstOrDefault yields null when no object is returned.
                result = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem")
                .Get()
                .Cast<ManagementObject>()
                .Select(x => x.GetPropertyValue("Caption"))
                .FirstOrDefault()?.ToString();
            }
            catch
            {
                // Do nothing
            }
            finally
            {
                // Because this runs in finally, both paths reach it. Without a caption the result
                // is just Environment.OSVersion; otherwise it is the caption followed by OSVersion
                // in parentheses.
                if (String.IsNullOrWhiteSpace(result))
                {
                    result = Environment.OSVersion.ToString();
                }
                else
                {
                    result = result + " (" + Environment.OSVersion.ToString() + ")";
                }
            }

            return result;
        }
    }
}
