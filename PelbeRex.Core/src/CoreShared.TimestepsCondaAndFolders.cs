/*
 * Shared helpers that turn timestep text and scenario data into integer timestep lists, manage
 * conda installations and environments for transformers, locate external programs, and restore
 * libraries from zip backups. Timestep bounds come from a configured value when one exists, else
 * from datasheets, and are combined across active result scenarios. Date timesteps are converted
 * to the same integer form as integer ones by DateTimeToOADateTimestep, so every list here holds
 * ints. Conda work centres on the folder GetCondaEnvironmentFolder derives from the conda settings
 * and a transformer's condaEnv metadata: the missing, create and delete methods all test or act on
 * that one path, and CallConda runs activation and then conda in a single shell. A restore reads
 * the target library name from the archive, extracts into a fresh temp folder, then moves the
 * library and its sibling folders into place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Globalization;
using System.Diagnostics;

namespace PelbeRex.Core
{
    /// <summary>
    /// Contains methods shared internally by PelbeRex Core
    /// </summary>
    internal static partial class CoreShared
    {
        /// <summary>
        /// Gets the minimum timestep for Line and Area Chart series elements.  Null is returned if 
        /// all descriptors are null or all minimums are null.
        /// </summary>
        /// <param name="scenario">Scenario to use when getting timesteps</param>
        /// <param name="layout">>Layout to use when getting empty timesteps</param>
        /// <param name="yDescriptors">List of Y-variable descriptors</param>
        /// <param name="xDescriptor">X-variable descriptor equal to null</param>
        /// <param name="store">Datastore to use when getting empty timesteps</param>
        internal static DateTime? GetMinTimestepAsDateTime(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, DataStore store)
        {
            // A null or empty descriptor list yields null before any sheet or datasheet is read,
            // so the scenario, layout and store are not touched in that case.
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            // The configured value takes precedence: when GetConfigSheetMinValueAsDateTime finds a
            // Timestep minimum, the datasheet is not consulted at all, even if its data start
            // earlier.
            DateTime? timestepMin = GetConfigSheetMinValueAsDateTime(scenario, layout, "Timestep", store);

            if (timestepMin != null)
            {
                return (DateTime)timestepMin;
            }
            else
            {
                return GetMinTimestepAsDateTime_PrivateDatasheet(scenario, yDescriptors, xDescriptor, "Timestep", store);
            }
        }

        /// <summary>
        /// Gets the maximum timestep for Line and Area Chart series elements.  Null is returned if
        /// all descriptors are null or all maxima are null.
        /// </summary>
        /// <param name="scenario">Scenario to use when getting timesteps</param>
        /// <param name="layout">Layout to use when getting empty timesteps</param>
        /// <param name="yDescriptors">List of Y-variable descriptors</param>
        /// <param name="xDescriptor">X-variable descriptor equal to null</param>
        /// <param name="store">Datastore to use when getting empty timesteps</param>
        internal static DateTime? GetMaxTimestepAsDateTime(Scenario scenario, Layout layout, IEnumerable<DescriptorBase> yDescriptors, 
            DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0)
            {
                return null;
            }

            // Same precedence as for the minimum: a configured Timestep maximum is returned as it
            // is, and only a null one falls through to the scenario's datasheet.
            DateTime? timestepMax = GetConfigSheetMaxValueAsDateTime(scenario, layout, "Timestep", store);

            if (timestepMax != null)
            {
                return (DateTime)timestepMax;
            }
            else
            {
                return GetMaxTimestepAsDateTime_PrivateDatasheet(scenario, yDescriptors, xDescriptor, "Timestep", store);
            }
        }

        /// <summary>
        /// Gets the minimum timestep for Data frames.  Null is returned if 
        /// no descriptors or results exist, or if all minimums are null.
        /// </summary>
        /// <param name="activeResults">Result collection to use when getting timesteps</param>
        /// <param name="layout">>Layout to use when getting empty timesteps</param>
        /// <param name="yDescriptors">List of Y-variable descriptors</param>
        /// <param name="xDescriptor">X-variable descriptor equal to null</param>
        /// <param name="store">Datastore to use when getting empty timesteps</param>
        internal static int? GetMinTimestepAsInteger(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, DataStore store)
        {
            // Each active result scenario is asked for its own minimum through the per-scenario
            // overload, and the smallest non-null answer wins.
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            // hasMinimum, not the int.MaxValue seed, records whether any scenario gave a value, so
            // a collection where every scenario returns null yields null rather than the seed.
            // Example: scenarios returning 5, null and 3 give 3.
            bool hasMinimum = false;
            int minimum = int.MaxValue;

            foreach (Scenario scenario in activeResults)
            {
                int? timestep = GetMinTimestepAsInteger(scenario, layout, yDescriptors, xDescriptor, store);

                if (timestep != null && timestep < minimum)
                {
                    minimum = (int)timestep;
                    hasMinimum = true;
                }
            }

            if (hasMinimum)
            {
                return minimum;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the maximum timestep for Data frames.  Null is returned if 
        /// no descriptors or results exist, or if all maximums are null.
        /// </summary>
        /// <param name="activeResults">Result collection to use when getting timesteps</param>
        /// <param name="layout">Layout to use when getting empty timesteps</param>
        /// <param name="yDescriptors">List of Y-variable descriptors</param>
        /// <param name="xDescriptor">X-variable descriptor equal to null</param>
        /// <param name="store">Datastore to use when getting empty timesteps</param>
        internal static int? GetMaxTimestepAsInteger(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            // Mirror of the minimum: the int.MinValue seed is only a starting point, and
            // hasMaximum decides between a value and null. Example: scenarios returning 2, null
            // and 9 give 9; all null give null.
            bool hasMaximum = false;
            int maximum = int.MinValue;

            foreach (Scenario scenario in activeResults)
            {
                int? timestep = GetMaxTimestepAsInteger(scenario, layout, yDescriptors, xDescriptor, store);

                if (timestep != null && timestep > maximum)
                {
                    hasMaximum = true;
                    maximum = (int)timestep;
                }
            }

            if (hasMaximum)
            {
                return maximum;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the minimum timestep for Line and Area Chart series elements.  Null is returned if 
        /// no descriptors or results exist, or if all minimums are null.
        /// </summary>
        /// <param name="activeResults">Result collection to use when getting timesteps</param>
        /// <param name="layout">Layout to use when getting empty timesteps</param>
        /// <param name="yDescriptors">List of Y-variable descriptors</param>
        /// <param name="xDescriptor">X-variable descriptor equal to null</param>
        /// <param name="store">Datastore to use when getting empty timesteps</param>
        internal static DateTime? GetMinTimestepAsDateTime(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            // Same scheme with DateTime.MaxValue as the seed; the earliest non-null date across
            // the scenarios is kept, and null is returned when no scenario gives one.
            bool hasMinimum = false;
            DateTime minimum = DateTime.MaxValue;

            foreach (Scenario scenario in activeResults)
            {
                DateTime? timestep = GetMinTimestepAsDateTime(scenario, layout, yDescriptors, xDescriptor, store);

                if (timestep != null && timestep < minimum)
                {
                    minimum = (DateTime)timestep;
                    hasMinimum = true;
                }
            }

            if (hasMinimum)
            {
                return minimum;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the maximum timestep for Line and Area Chart series elements.  Null is returned if 
        /// no descriptors or results exist, or if all maximums are null.
        /// </summary>
        /// <param name="activeResults">Result collection to use when getting timesteps</param>
        /// <param name="layout">Layout to use when getting empty timesteps</param>
        /// <param name="yDescriptors">List of Y-variable descriptors</param>
        /// <param name="xDescriptor">X-variable descriptor equal to null</param>
        /// <param name="store">Datastore to use when getting empty timesteps</param>
        internal static DateTime? GetMaxTimestepAsDateTime(ScenarioResultCollection activeResults, Layout layout, IEnumerable<DescriptorBase> yDescriptors,
            DescriptorBase xDescriptor, DataStore store)
        {
            if (yDescriptors == null || yDescriptors.Count() == 0 || activeResults.Count == 0)
            {
                return null;
            }

            // The latest non-null date across the scenarios is kept; DateTime.MinValue is only the
            // seed, never a result, because hasMaximum must be set first.
            bool hasMaximum = false;
            DateTime maximum = DateTime.MinValue;

            foreach (Scenario scenario in activeResults)
            {
                DateTime? timestep = GetMaxTimestepAsDateTime(scenario, layout, yDescriptors, xDescriptor, store);

                if (timestep != null && timestep > maximum)
                {
                    hasMaximum = true;
                    maximum = (DateTime)timestep;
                }
            }

            if (hasMaximum)
            {
                return maximum;
            }
            else
            {
                return null;
            }
        }

        #region Timesteps Format

        /// <summary>
        /// Parses one integer timestep after trimming and appends it unless it is already present,
        /// so the list keeps distinct values. Example: ' 7 ' adds 7 once; 'x' adds nothing and
        /// returns false, which makes the list builders stop.
        /// </summary>
        internal static bool TryAddSingleTimestepInteger(string s, List<int> l)
        {
            int currTimestepAsInteger;

            if (!int.TryParse(s.Trim(), out currTimestepAsInteger))
            {
                return false;
            }

            if (!l.Contains(currTimestepAsInteger))
            {
                l.Add(currTimestepAsInteger);
            }

            return true;
        }

        /// <summary>
        /// Like the integer form, but the text must match one of
        /// CoreConstants.SYSTEM_ALL_DATE_FORMATS exactly under the invariant culture. The date is
        /// stored in its integer timestep form, so date and integer lists share one representation
        /// and duplicate checks compare those integers.
        /// </summary>
        internal static bool TryAddSingleTimestepDate(string s, List<int> l)
        {
            DateTime currTimestepAsDate;

            if (!DateTime.TryParseExact(s.Trim(), CoreConstants.SYSTEM_ALL_DATE_FORMATS, CultureInfo.InvariantCulture, DateTimeStyles.None, out currTimestepAsDate))
            {
                return false;
            }

            int currTimestepAsInteger = DateTimeToOADateTimestep(currTimestepAsDate);
            
            if (!l.Contains(currTimestepAsInteger))
            {
                l.Add(currTimestepAsInteger);
            }

            return true;
        }

        internal static bool TryAddTimestepRangeInteger(string s, List<int> l)
        {
            // Splitting on '-' gives exactly two parts only for 'a-b'. A negative bound such as
            // '-3-5' gives three parts and is refused, and '3-' leaves an empty part that
            // int.TryParse rejects; spaces around the numbers are allowed by int.TryParse.
            string[] minMaxString = s.Trim().Split('-');

            if (minMaxString.Count() != 2)
            {
                return false;
            }

            int timestep1;
            int timestep2;

            if (!int.TryParse(minMaxString[0], out timestep1) || !int.TryParse(minMaxString[1], out timestep2))
            {
                return false;
            }

            // Reversed bounds are accepted: '9-4' adds 4 through 9.
            if (timestep1 > timestep2)
            {
                (timestep1, timestep2) = (timestep2, timestep1);
            }

            // The existing values go into a dictionary so each membership test in the range loop
            // is a hash lookup rather than a scan of the list. Every value in l must be distinct,
            // since Dictionary.Add throws on a repeated key; the adders here only append values
            // not already present.
            Dictionary<int, bool> d = new Dictionary<int, bool>();
	
            foreach (int t in l)
            {
                d.Add(t, true);
            }

            // Inclusive on both ends: '3-5' appends 3, 4 and 5 after what was already listed,
            // skipping any of them already there.
            for (int t = timestep1; t <= timestep2; t++)
            {
                if (!d.ContainsKey(t))
                {
                    l.Add(t);
                }
            }

            return true;
        }

        internal static bool TryAddTimestepRangeDateTime(string s, List<int> l)
        {
            // A range of two dates splits into six parts; a string that splits into exactly four
            // parts is refused here. Whatever else passes must yield a date from both its first
            // three and its last three parts, which the two range parsers only manage for six
            // parts.
            int thisAdds = s.Trim().Split('-').Count();

            if (thisAdds == 4)
            {
                return false;
            }

            DateTime? t1 = TryParseTimestepRangeDateTime1(s);

            if (t1 == null)
            {
                return false;
            }

            DateTime? t2 = TryParseTimestepRangeDateTime2(s);

            if (t2 == null)
            {
                return false;
            }

            DateTime minTimestep = (DateTime)t1;
            DateTime maxTimestep = (DateTime)t2;

            // Reversed dates are swapped so the later one becomes the end of the range.
            if (minTimestep > maxTimestep)
            {
                DateTime temp = minTimestep;
                minTimestep = maxTimestep;
                maxTimestep = temp;
            }

            // Both ends are converted to the integer timestep form before the range is filled, so
            // the list receives every integer between them, inclusive.
            int minTimestepAsInteger = DateTimeToOADateTimestep(minTimestep);
            int maxTimestepAsInteger = DateTimeToOADateTimestep(maxTimestep);

            Dictionary<int, bool> d = new Dictionary<int, bool>();

            foreach (int t in l)
            {
                d.Add(t, true);
            }

            for (int t = minTimestepAsInteger; t <= maxTimestepAsInteger; t++)
            {
                if (!d.ContainsKey(t))
                {
                    l.Add(t);
                }
            }

            return true;
        }

        /// <summary>
        /// Column-chart timestep text is a comma-separated list of single integers and 'a-b'
        /// ranges; blank text selects only max. Example: '1, 4-6, 4' with an empty list gives 1, 4,
        /// 5, 6. The first bad item returns false at once and leaves the items added before it in
        /// l, unsorted.
        /// </summary>
        internal static bool GetTimestepsListAsInteger_ColChart(string text, int max, List<int> l)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                l.Add(max);
                return true;
            }

            string[] elements = text.Split(',');

            foreach (string s in elements)
            {
                // Any dash makes the item a range, so a negative single value goes to the range
                // parser and fails there.
                if (s.Contains("-"))
                {
                    if (!TryAddTimestepRangeInteger(s, l))
                    {
                        return false;
                    }

                    continue;
                }

                if (!TryAddSingleTimestepInteger(s, l))
                {
                    return false;
                }
            }

            // Sorting happens only on success, because single values and ranges are appended in
            // the order they appear in the text.
            l.Sort();
            return true;
        }

        internal static bool GetTimestepsListAsDateTime_ColChart(string text, DateTime max, List<int> l)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                // Blank text selects only the max date, converted to its integer timestep form.
                l.Add(DateTimeToOADateTimestep(max));
                return true;
            }

            string[] elements = text.Split(',');

            foreach (string s in elements)
            {
                // Items are told apart by their dash count: two dashes for one date, five for a
                // range of two dates, such as the 'yyyy-MM-dd - yyyy-MM-dd' text that
                // FormatTimestepRangeAsDateTime writes. Any other count fails the whole text.
                int delimNum = s.Count(x => x == '-');

                if (delimNum == 5)
                {
                    if (!TryAddTimestepRangeDateTime(s, l))
                    {
                        return false;
                    }

                    continue;
                }
                else if (delimNum == 2)
                {
                    if (!TryAddSingleTimestepDate(s, l))
                    {
                        return false;
                    }

                    continue;
                }
                
                return false;
            }

            l.Sort();
            return true;
        }

        /// <summary>
        /// Line charts take one range rather than a list. Blank text fills every integer timestep
        /// from min to max inclusive; otherwise each end that is missing, unparseable or written as
        /// NULL falls back to min or max.
        /// </summary>
        internal static void GetTimestepsListAsDateTime_LineChart(string text, DateTime min, DateTime max, List<int> l)
        {
            int minTimestep = DateTimeToOADateTimestep(min);
            int maxTimestep = DateTimeToOADateTimestep(max);

            if (string.IsNullOrWhiteSpace(text))
            {
                for (int i = minTimestep; i <= maxTimestep; i++)
                {
                    l.Add(i);
                }

                return;
            }

            // Example: text 'NULL - <date>' splits into four parts, so the start parser sees NULL
            // and gives null, min becomes the start, and the end parser reads the last three parts
            // as the end date. Text that fits neither parser gives the full min to max span.
            DateTime? t1 = TryParseTimestepRangeDateTime1(text);

            if (t1 == null)
            {
                t1 = min;
            }

            DateTime? t2 = TryParseTimestepRangeDateTime2(text);

            if (t2 == null)
            {
                t2 = max;
            }

            DateTime minTimestepText = (DateTime)t1;
            DateTime maxTimestepText = (DateTime)t2;

            // Reversed ends are swapped so the loop below runs upwards.
            if (minTimestepText > maxTimestepText)
            {
                DateTime temp = minTimestepText;
                minTimestepText = maxTimestepText;
                maxTimestepText = temp;
            }

            // minTimestep and maxTimestep are reused for the bounds taken from the text, so the
            // loop covers only the chosen span, which may lie outside min to max when the text
            // names dates beyond them.
            minTimestep = DateTimeToOADateTimestep(minTimestepText);
            maxTimestep = DateTimeToOADateTimestep(maxTimestepText);

            for (int i = minTimestep; i <= maxTimestep; i++)
            {
                l.Add(i);
            }
        }

        /// <summary>
        /// Example with min 0 and max 20: blank text gives 0 through 20, '5-NULL' gives 5 through
        /// 20, '12-3' gives 3 through 12, and 'abc' gives 0 through 20 because neither end parses.
        /// The list is appended to, not cleared.
        /// </summary>
        internal static void GetTimestepsListAsInteger_LineChart(string text, int min, int max, List<int> l)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                for (int i = min; i <= max; i++)
                {
                    l.Add(i);
                }

                return;
            }

            int? t1 = TryParseTimestepRangeInteger1(text);

            if (t1 == null)
            {
                t1 = min;
            }

            int? t2 = TryParseTimestepRangeInteger2(text);

            if (t2 == null)
            {
                t2 = max;
            }

            int minTimestep = (int)t1;
            int maxTimestep = (int)t2;

            if (minTimestep > maxTimestep)
            {
                int temp = minTimestep;
                minTimestep = maxTimestep;
                maxTimestep = temp;
            }

            for (int i = minTimestep; i <= maxTimestep; i++)
            {
                l.Add(i);
            }
        }

        internal static DateTime? TryParseTimestepDateTime(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // Only text that splits on '-' into exactly three parts is tried. The parts are
            // trimmed and rejoined before matching SYSTEM_ALL_DATE_FORMATS, so spaces around the
            // dashes are tolerated; blank text or any other part count gives null.
            string[] dt = text.Trim().Split('-');

            if (dt.Length == 3)
            {
                DateTime result;

                if (!DateTime.TryParseExact((String.Format(CultureInfo.InvariantCulture,
                                                   "{0}-{1}-{2}",
                                                   dt[0].Trim(),
                                                   dt[1].Trim(),
                                                   dt[2].Trim())),
                                       CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                                       CultureInfo.InvariantCulture,
                                       DateTimeStyles.None,
                                       out result))
                {
                    return null;
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// 'NULL', blank, non-integer and negative text all map to null, so a caller cannot tell an
        /// explicit NULL from bad input. Zero is a valid timestep.
        /// </summary>
        internal static int? TryParseTimestepInteger(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            string trimmed = text.Trim();

            if (trimmed == "NULL")
            {
                return null;
            }

            if (!int.TryParse(trimmed, out int result))
            {
                return null;
            }

            if (result < 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Start of a date range, taken from the first three dash-separated parts. Part counts of
        /// 2, 4 and 6 pass the first check, but 2 then fails the three-part test, and a first part
        /// of NULL means an open start.
        /// </summary>
        internal static DateTime? TryParseTimestepRangeDateTime1(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            string[] dtlist = text.Trim().Split('-');

            if (dtlist.Length != 2 &&
                dtlist.Length != 4 &&
                dtlist.Length != 6)
            {
                return null;
            }

            string dtMin = dtlist[0].Trim();

            if (dtMin == "NULL")
            {
                return null;
            }

            if (dtlist.Length < 3)
            {
                return null;
            }

            DateTime result;

            if (!DateTime.TryParseExact((String.Format(CultureInfo.InvariantCulture,
                                               "{0}-{1}-{2}",
                                               dtlist[0].Trim(),
                                               dtlist[1].Trim(),
                                               dtlist[2].Trim())),
                                   CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                                   CultureInfo.InvariantCulture,
                                   DateTimeStyles.None,
                                   out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// End of a date range, taken from the last three parts, so with four parts ('NULL - date')
        /// the end still parses while the start gives null. A last part of NULL means an open end.
        /// </summary>
        internal static DateTime? TryParseTimestepRangeDateTime2(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            string[] dtlist = text.Trim().Split('-');

            if (dtlist.Length != 2 &&
                dtlist.Length != 4 &&
                dtlist.Length != 6)
            {
                return null;
            }

            string dtMax = dtlist[dtlist.Length - 1].Trim();

            if (dtMax == "NULL")
            {
                return null;
            }

            if (dtlist.Length < 3)
            {
                return null;
            }

            DateTime result;

            if (!DateTime.TryParseExact((String.Format(CultureInfo.InvariantCulture,
                                               "{0}-{1}-{2}",
                                               dtlist[dtlist.Length - 3].Trim(),
                                               dtlist[dtlist.Length - 2].Trim(),
                                               dtlist[dtlist.Length - 1].Trim())),
                                   CoreConstants.SYSTEM_ALL_DATE_FORMATS,
                                   CultureInfo.InvariantCulture,
                                   DateTimeStyles.None,
                                   out result))
            {
                return null;
            }

            return result;
        }

        internal static int? TryParseTimestepRangeInteger1(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // The text is split without trimming, so exactly one dash is allowed; a negative bound
            // or a date adds parts and gives null. Example: '3-10' gives 3 here and 10 from
            // TryParseTimestepRangeInteger2.
            string[] tslist = text.Split('-');

            if (tslist.Length != 2)
            {
                return null;
            }

            string tsMin = tslist[0].Trim();

            if (tsMin == "NULL")
            {
                return null;
            }

            if (!int.TryParse(tsMin, out int result))
            {
                return null;
            }

            if (result < 0)
            {
                return null;
            }

            return result;
        }

        internal static int? TryParseTimestepRangeInteger2(string text)
        {
            if (String.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            // The same rules apply to the part after the dash: NULL, a non-integer or a negative
            // number gives null, and 'NULL-10' gives null here but 10 as the end.
            string[] tslist = text.Split('-');

            if (tslist.Length != 2)
            {
                return null;
            }

            string tsMax = tslist[1].Trim();

            if (tsMax == "NULL")
            {
                return null;
            }

            if (!int.TryParse(tsMax, out int result))
            {
                return null;
            }

            if (result < 0)
            {
                return null;
            }

            return result;
        }

        internal static string FormatTimestepRangeAsInteger(string text)
        {
            // Normalises the spacing of an 'a-b' range: '3-10' and ' 3 -10' both become '3 - 10'.
            // The text must contain a dash so that a second part exists.
            string[] tsrange = text.Split('-');

            return String.Format(CultureInfo.InvariantCulture,
                                 "{0} - {1}",
                                 tsrange[0].Trim(),
                                 tsrange[1].Trim());
        }

        internal static string FormatTimestepRangeAsDateTime(string text)
        {
            // Rewrites a two-date range as 'yyyy-MM-dd - yyyy-MM-dd'. Each date is rebuilt from
            // three trimmed parts and read with Convert.ToDateTime, so the text needs at least six
            // dash-separated parts.
            string[] tsrange = text.Split('-');

            string a = String.Format(CultureInfo.InvariantCulture,
                                     "{0}-{1}-{2}",
                                     tsrange[0].Trim(),
                                     tsrange[1].Trim(),
                                     tsrange[2].Trim());

            string b = String.Format(CultureInfo.InvariantCulture,
                                     "{0}-{1}-{2}",
                                     tsrange[3].Trim(),
                                     tsrange[4].Trim(),
                                     tsrange[5].Trim());

            DateTime dta = Convert.ToDateTime(a);
            DateTime dtb = Convert.ToDateTime(b);

            return String.Format(CultureInfo.InvariantCulture,
                                 "{0} - {1}",
                                 dta.ToString("yyyy-MM-dd"),
                                 dtb.ToString("yyyy-MM-dd"));
        }

        internal static string FormatTimestepsFreeFormAsInteger(string text)
        {
            // Rebuilds free-form integer timestep text item by item with ', ' between items. The
            // trailing ', ' is removed by trimming the space and then the comma. Example: '1,3-5
            // ,7' becomes '1, 3 - 5, 7', and empty text becomes an empty string.
            StringBuilder sb = new StringBuilder();

            string[] timesteps = text.Split(',');

            foreach (string t in timesteps)
            {
                if (t.Contains("-"))
                {
                    sb.AppendFormat("{0}, ", FormatTimestepRangeAsInteger(t));
                    continue;
                }

                sb.AppendFormat("{0}, ", t.Trim());
            }

            return sb.ToString().TrimEnd().TrimEnd(',');
        }

        internal static string FormatTimestepsFreeFormAsDateTime(string text)
        {
            StringBuilder sb = new StringBuilder();

            string[] timesteps = text.Split(',');

            foreach (string t in timesteps)
            {
                // Same layout for dates: five dashes mark a range, and every other item is read as
                // one date and written as yyyy-MM-dd.
                int delimNum = t.Count(x => x == '-');

                if (delimNum == 5)
                {
                    sb.AppendFormat("{0}, ", FormatTimestepRangeAsDateTime(t));
                    continue;
                }
                
                DateTime dt = Convert.ToDateTime(t.Trim());
                sb.AppendFormat("{0}, ", dt.ToString("yyyy-MM-dd"));
            }

            return sb.ToString().TrimEnd().TrimEnd(',');
        }

        internal static int? GetTimestepZero(Scenario scenario, Layout layout, ChartDescriptorCollection yVariableDescriptors, 
            ChartDescriptor xVariableDescriptor, bool isDateTime, DataStore store)
        {
            // Gives the scenario's first timestep as an integer whichever kind the chart uses. A
            // date minimum is converted with DateTimeToOADateTimestep, an integer minimum is
            // returned as it is, and null passes through when no minimum is found.
            if (isDateTime)
            {
                DateTime? ts = GetMinTimestepAsDateTime(scenario, layout, yVariableDescriptors, xVariableDescriptor, store);

                if (ts == null)
                {
                    return null;
                }

                return DateTimeToOADateTimestep((DateTime)ts);
            }

            int? ts2 = GetMinTimestepAsInteger(scenario, layout, yVariableDescriptors, xVariableDescriptor, store);

            if (ts2 == null)
            {
                return null;
            }

            return (int)ts2;
        }

        internal static List<int?> CreateTimestepList_FileViz(List<int> timesteps, FileVizDescriptorCollection descriptors, Project project)
        {
            // A leading null entry stands for rows without a timestep and goes before the real
            // timesteps. Example: timesteps 1 and 2 with a datasheet lacking a Timestep column
            // give null, 1, 2, and a null list gives just null.
            List<int?> l = new List<int?>();

            if (AreTimestepsMissing(timesteps, descriptors, project))
            {
                l.Add(null);
            }

            if (timesteps != null)
            {
                foreach (int timestep in timesteps)
                {
                    l.Add(timestep);
                }
            }

            return l;
        }

        private static bool AreTimestepsMissing(List<int> timesteps, FileVizDescriptorCollection descriptors, Project project)
        {
            // A null list counts as missing. Otherwise only the first active result scenario is
            // inspected, and a datasheet of any descriptor without a Timestep column there counts
            // as missing; there must be at least one active result, since First throws on an empty
            // sequence.
            if (timesteps == null)
            {
                return true;
            }

            ScenarioResultCollection activeResults = GetActiveResultScenarios(project);
		    
            foreach (FileVizDescriptor d in descriptors) 
            {
                if (!activeResults.First().GetDataSheet(d.DatasheetName).Columns.Contains("Timestep")) 
                {
                    return true;
                }
            }
		  
            return false;
        }

        #endregion

        #region Conda

        internal static bool IsCondaInstalled(string installFolder = null)
        {
            // With no folder given, the configured conda folder from GetCondaPath is tried first.
            // If it lacks the conda executable, or a folder is given, the check moves to that
            // folder or to the default one. GetDefaultCondaEnvironmentFolder creates the default
            // folder when it is absent, so this check can create a directory.
            string currentlyIntstalledFolder = CoreShared.GetCondaPath();

            if (!string.IsNullOrEmpty(currentlyIntstalledFolder) && installFolder == null)
            {
                if (File.Exists(Path.Combine(currentlyIntstalledFolder, CoreShared.GetCondaExeName())))
                {
                    return true;
                }
            }

            if (string.IsNullOrEmpty(installFolder))
            {
                installFolder = CoreShared.GetDefaultCondaEnvironmentFolder();
            }

            return File.Exists(Path.Combine(installFolder, CoreShared.GetCondaExeName()));
        }

        internal static bool IsCondaTransformer(TransformerMetaData meta)
        {
            // A transformer counts as a conda transformer by having a condaEnv property alone; the
            // property's value is not read here.
            if (!meta.Properties.Contains("condaEnv"))
            {
                return false;
            }

            return true;
        }

        internal static bool CanTransformerUseCondaAtRuntime(TransformerMetaData meta, Library library)
        {
            // Both the condaEnv property and the library's runtime setting are required; thanks to
            // the short-circuit the library is consulted only when the property exists.
            if (!meta.Properties.Contains("condaEnv") || !library.CanUseCondaAtRuntime(meta))
            {
                return false;
            }

            return true;
        }

        internal static bool PackageUsesConda(Package pkg)
        {
            // True as soon as one transformer of the package has condaEnv; a package with no
            // transformers gives false.
            bool hasCondaTransformer = false;

            foreach (TransformerMetaData tm in pkg.TransformerMetaData)
            {
                if (CoreShared.IsCondaTransformer(tm))
                {
                    hasCondaTransformer = true;
                    break;
                }
            }

            return hasCondaTransformer;
        }

        public static bool IsPackageCondaInstallMissing(Package pkg, string installFolder)
        {
            // Only packages that use conda can be missing an installation. Both flags passed to
            // CheckCondaInstallation are false, so this check neither installs nor throws, and a
            // null folder means the configured or default one.
            bool condaRequired = PackageUsesConda(pkg);
            bool condaMissing = false;

            if (condaRequired && !CheckCondaInstallation(false, false, installFolder))
            {
                condaMissing = true;
            }

            return condaMissing;
        }

        internal static bool IsPackageCondaEnvironmentMissing(Package pkg)
        {
            // True when at least one conda transformer's environment folder is absent; the first
            // such transformer ends the search.
            bool condaEnvMissing = false;

            foreach (TransformerMetaData tm in pkg.TransformerMetaData)
            {
                if (IsCondaTransformer(tm) && IsCondaEnvironmentMissing(tm))
                {
                    condaEnvMissing = true;
                    break;
                }
            }

            return condaEnvMissing;
        }

        internal static bool CondaYAMLFileExists(Package pkg)
        {
            // Each conda transformer's YAML file is looked for in its package folder and, failing
            // that, beside the running assembly. The first file found in neither place gives
            // false. Built-for packages are not searched here, and a package without conda
            // transformers gives true.
            foreach (TransformerMetaData tm in pkg.TransformerMetaData)
            {
                if (IsCondaTransformer(tm))
                {
                    string condaYaml = tm.Properties["condaEnv"].Value;
                    string fileAndPath = Path.Combine(tm.Package.Location, condaYaml);
                    string noMods = null;

                    if (File.Exists(fileAndPath))
                    {
                        noMods = fileAndPath;
                    }

                    if (!File.Exists(fileAndPath) && !File.Exists(noMods))
                    {
                        noMods = Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), condaYaml);
                    }

                    if (!File.Exists(noMods))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        internal static void RemoveCondaEnvironmentOnPackageRemoval(Package RemovePkg)
        {
            // Environments are deleted only when none of the package's conda environments is
            // missing; if even one is absent, none are removed. The package is wrapped in a
            // one-item collection for DeleteOldEnvironments.
            if (!CoreShared.IsPackageCondaEnvironmentMissing(RemovePkg))
            {
                PackageCollection pkgs = new PackageCollection();

                pkgs.Add(RemovePkg);
                DeleteOldEnvironments(pkgs);
            }
        }

        internal static string GetCondaExeName()
        {
            // This is the file whose presence IsCondaInstalled checks, relative to the conda
            // folder: condabin/conda under Mono, and _conda.exe at the top of the folder
            // otherwise.
            if (IsRunningOnMono)
            {
                return Path.Combine("condabin", "conda");
            }

            return "_conda.exe";
        }

        internal static string GetCondaShellProgram()
        {
            // CallConda pairs this program with its matching argument form, -c for bash and /c for
            // cmd.exe.
            if (IsRunningOnMono)
            {
                return "/bin/bash";
            }

            return "cmd.exe";
        }

        internal static string GetCondaActivationCommand(TransformerMetaData meta)
        {
            string envFolder = GetCondaEnvironmentFolder(meta);
            string activationScript = CoreShared.GetCondaActivationScript();

            // Both the activation script and the environment folder are wrapped in double quotes
            // so paths with spaces reach the shell as single arguments.
            return String.Format(CultureInfo.InvariantCulture, "\"{0}\" \"{1}\"", activationScript, envFolder);
        }

        internal static string GetCondaRLibPath(TransformerMetaData meta)
        {
            // R packages of a conda environment live in lib/R/library beneath the folder that
            // GetCondaEnvironmentFolder computes.
            string envFolder = GetCondaEnvironmentFolder(meta);
            return Path.Combine(Path.Combine(Path.Combine(envFolder, "lib"), "R"), "library");
        }

        internal static string GetCondaPath()
        {
            // Three outcomes: null when no settings file exists, the default folder when the file
            // exists but holds no path, and the stored path otherwise. The stored path is not
            // checked for a conda executable here.
            CondaSettings settings = new CondaSettings();

            if (!File.Exists(settings.FileName))
            {
                return null;
            }

            if (string.IsNullOrEmpty(settings.CondaPath))
            {
                return CoreShared.GetDefaultCondaEnvironmentFolder();
            }

            return settings.CondaPath;
        }

        internal static void SetCondaPath(string condaFolder)
        {
            // Stores the folder in the conda settings and saves at once; the folder is not
            // validated here.
            CondaSettings settings = new CondaSettings();

            settings.CondaPath = condaFolder;
            settings.Save();
        }

        internal static void ClearCondaPath()
        {
            // The path is cleared but the settings are still saved. If the saved file exists,
            // GetCondaPath reads its empty path and returns the default folder rather than null.
            CondaSettings settings = new CondaSettings();

            settings.CondaPath = null;
            settings.Save();
        }

        internal static void ValidateCondaPath(string condaPath)
        {
            // Three refusals: an empty path, a folder that does not exist, and a folder that is
            // not empty but has no conda executable. An existing empty folder is accepted so that
            // conda can be installed into it.
            if (string.IsNullOrEmpty(condaPath))
            {
                ThrowArgumentException("Please choose a valid conda installation folder.");
            }

            string condaExe = Path.Combine(condaPath, GetCondaExeName());

            if (!Directory.Exists(condaPath))
            {
                ThrowArgumentException("The conda installation folder does not exist: {0}", condaPath);
                return;
            }

            if (!File.Exists(condaExe) && !CheckIfCondaInstallDirEmpty(condaPath))
            {
                ThrowArgumentException("The folder is not empty and does not contain a valid conda executable: {0}. " + 
                                       Environment.NewLine +
                                       "To install conda to a custom location, make sure the folder specified is empty.", 
                                       condaPath);
            }
        }

        internal static void CreateCondaSettings()
        {
            // Writes whatever GetCondaPath resolves at this moment: null when no settings file
            // existed yet, or the default folder when the file had an empty path, so in the second
            // case the saved path is no longer empty.
            CondaSettings settings = new CondaSettings();
            settings.CondaPath = CoreShared.GetCondaPath();
            settings.Save();
        }

        internal static string GetRuntimeCondaInstallationFolder()
        {
            // The configured folder when one resolves, else the default. Each GetCondaPath call
            // reads the settings again.
            if (!string.IsNullOrEmpty(CoreShared.GetCondaPath()))
            {
                return CoreShared.GetCondaPath();
            }

            return CoreShared.GetDefaultCondaEnvironmentFolder();
        }

        internal static string GetDefaultCondaEnvironmentFolder()
        {
            // The default is a Conda subfolder of the application's local data folder and is
            // created on first use, so the returned folder exists.
            string folder = PelbeRex.Process.LocalApplicationData.GetFolderName(false);
            folder = Path.Combine(folder, "Conda");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }

        internal static string GetCondaEnvironmentFolder(TransformerMetaData meta)
        {
            // The environment path takes the form <conda folder>/envs[/<package>-<version>]/<YAML
            // file name without extension>; with no settings file, the default folder takes the
            // place of the conda folder.
            string condaHome = GetCondaPath();
            string folder;

            if (!string.IsNullOrEmpty(condaHome))
            {
                folder = Path.Combine(condaHome, "envs");
            }
            else
            {
                folder = Path.Combine(CoreShared.GetDefaultCondaEnvironmentFolder(), "envs");
            }

            // The metadata must hold both condaEnv and condaEnvVersion, because both are read
            // through the indexer.
            string condaYAMLFile = meta.Properties["condaEnv"].Value;
            string condaYAMLVersion = meta.Properties["condaEnvVersion"].Value;
            string condaYaml = Path.Combine(meta.Package.Location, condaYAMLFile);
            string envName = Path.GetFileNameWithoutExtension(meta.Properties["condaEnv"].Value);

            // When the package ships its own YAML file, the environment is grouped under the
            // package name and YAML version. Example: package pkg, version 2 and condaEnv env.yml
            // give envs/pkg-2/env. Otherwise a package built for more than one package takes its
            // subfolder name from the built-for package holding the file, and any other
            // environment sits directly under envs.
            if (File.Exists(condaYaml))
            {
                folder = Path.Combine(folder, meta.Package.Name + "-" + condaYAMLVersion);
            }
            else
            {
                if (meta.Package.BuiltForPackages.Count > 1)
                {
                    folder = GetCondaEnvironmentFolderHelper(meta, condaYAMLFile, condaYAMLVersion, folder);
                }
            }

            folder = Path.Combine(folder, envName);
            return folder;
        }

        internal static bool OnlyUsesBuiltForConda(Package pkg)
        {
            string condaHome = GetCondaPath();
            string folder;

            if (!string.IsNullOrEmpty(condaHome))
            {
                folder = Path.Combine(condaHome, "envs");
            }
            else
            {
                folder = Path.Combine(CoreShared.GetDefaultCondaEnvironmentFolder(), "envs");
            }

            // True only when some conda transformer takes its YAML file from a built-for package.
            // The first transformer without condaEnv, or with the file in its own package, returns
            // false at once, and transformers whose package is built for one package or fewer are
            // passed over.
            foreach (TransformerMetaData tm in pkg.TransformerMetaData)
            {
                if (!tm.Properties.Contains("condaEnv"))
                {
                    return false;
                }

                string condaEnv = tm.Properties["condaEnv"].Value;
                string condaEnvVersion = tm.Properties["condaEnvVersion"].Value;
                string condaYaml = Path.Combine(tm.Package.Location, condaEnv);
                string envName = Path.GetFileNameWithoutExtension(tm.Properties["condaEnv"].Value);

                if (File.Exists(condaYaml))
                {
                    return false;
                }

                if (tm.Package.BuiltForPackages.Count > 1)
                {
                    List<Package> tempPackages = GetBuiltForPackages(tm);

                    foreach (Package bfp in tempPackages)
                    {
                        string tempYamlFile = GetTempYamlFile(bfp, condaEnv);

                        if (File.Exists(tempYamlFile))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private static List<Package> GetBuiltForPackages(TransformerMetaData tm)
        {
            PackageManager pm = new PackageManager();
            List<Package> tempPackages = new List<Package>();

            // Only built-for packages installed at a matching major.minor version are kept, and
            // the one named core is left out, so the list may be shorter than BuiltForPackages or
            // empty.
            foreach (BuiltForPackage bfp in tm.Package.BuiltForPackages)
            {
                if (pm.IsPackageInstalledMajorMinor(bfp.Name, bfp.Version))
                {
                    if (bfp.Name != "core")
                    {
                        Package pkg = pm.GetInstalledPackageMajorMinor(bfp.Name, bfp.Version);
                        tempPackages.Add(pkg);
                    }
                }
            }

            return tempPackages;
        }

        private static string GetTempYamlFile(Package bfp, string condaEnv)
        {
            // The YAML file is looked for in the built-for package's folder under the same
            // relative name the transformer gives.
            return Path.Combine(bfp.Location, condaEnv);
        }

        private static string GetCondaEnvironmentFolderHelper(TransformerMetaData meta, string condaYAMLFile, string condaYAMLVersion, string folder)
        {
            // The first built-for package, in BuiltForPackages order, that holds the YAML file
            // gives the subfolder <its name>-<version>. When none holds it, folder comes back
            // unchanged.
            List<Package> tempPackages = GetBuiltForPackages(meta);

            foreach (Package bfp in tempPackages)
            {
                string tempYamlFile = GetTempYamlFile(bfp, condaYAMLFile);

                if (File.Exists(tempYamlFile))
                {
                    folder = Path.Combine(folder, bfp.Name + "-" + condaYAMLVersion);
                    return folder;
                }
            }

            return folder;
        }

        internal static void CreateMissingEnvironments(Package package)
        {
            PackageCollection pkgs = new PackageCollection();

            pkgs.Add(package);

            // The single package is wrapped in a collection so the overload below does the work.
            CreateMissingEnvironments(pkgs);
        }

        internal static void CreateMissingEnvironments(PackageCollection packages)
        {
            foreach (Package pkg in packages)
            {
                foreach (TransformerMetaData tm in pkg.TransformerMetaData)
                {
                    // Non-conda transformers are skipped, since IsCondaEnvironmentMissing reports
                    // them as present. For each missing environment the activation script is run
                    // first, so the conda command that follows in the same shell finds conda.
                    if (IsCondaEnvironmentMissing(tm))
                    {
                        List<string> commands = new List<string>();

                        string activationScript = CoreShared.GetCondaActivationScript();
                        activationScript = String.Format(CultureInfo.InvariantCulture, "\"{0}\"", activationScript);

                        string condaEnvFolder = CoreShared.GetCondaEnvironmentFolder(tm);
                        string yamlFile = CoreShared.GetCondaYAMLFileName(tm);

                        // conda env create --prefix writes the environment into exactly the folder
                        // GetCondaEnvironmentFolder computes, which is the folder
                        // IsCondaEnvironmentMissing checks later.
                        string condaCreateCommand = String.Format(CultureInfo.InvariantCulture, "conda env create --prefix \"{0}\" --file \"{1}\"", condaEnvFolder, yamlFile);

                        commands.Add(activationScript);
                        commands.Add(condaCreateCommand);

                        CallConda(commands);

                        // CallConda does not report the shell's exit code, so success is judged by
                        // the environment folder existing afterwards. The CondaException carries
                        // the commands that were run.
                        if (!Directory.Exists(condaEnvFolder))
                        {
                            CondaException ex = new CondaException();
                            ex.Commands = commands;
                            throw ex;
                        }
                    }
                }
            }
        }

        internal static bool DeleteOldEnvironments(PackageCollection packages)
        {
            foreach (Package pkg in packages)
            {
                foreach (TransformerMetaData tm in pkg.TransformerMetaData)
                {
                    // Every existing conda environment of the packages has its whole folder
                    // deleted recursively. A folder still present afterwards leads to an error;
                    // after all deletions succeed, true is returned.
                    if (!IsCondaEnvironmentMissing(tm) && IsCondaTransformer(tm))
                    {
                        string condaEnvFolder = CoreShared.GetCondaEnvironmentFolder(tm);

                        Directory.Delete(condaEnvFolder, true);

                        if (Directory.Exists(condaEnvFolder))
                        {
                            ThrowArgumentException("Could not remove conda environment.");
                        }
                    }
                }
            }

            return true;
        }

        internal static bool IsCondaEnvironmentMissing(TransformerMetaData meta)
        {
            // Transformers without condaEnv are never reported missing. For the rest only the
            // presence of the computed folder counts, not what it contains.
            if (!meta.Properties.Contains("condaEnv"))
            {
                return false;
            }

            string condaEnvFolder = CoreShared.GetCondaEnvironmentFolder(meta);

            if (Directory.Exists(condaEnvFolder))
            {
                return false;
            }

            return true;
        }

        #endregion
    

        #region Conda Installation

        internal static bool CheckIfCondaInstallDirEmpty(string condaPath)
        {
            // True for a folder with no files and no subfolders. The folder must exist, as
            // enumerating a missing one throws.
            return !Directory.EnumerateFileSystemEntries(condaPath).Any();
        }

        /// <summary>
        /// True when conda is installed in the folder (the configured or default one when null).
        /// When it is not, install asks for it to be installed (not possible under Mono) and
        /// throwIfMissing makes the missing installation an error.
        /// </summary>
        internal static bool CheckCondaInstallation(bool install, bool throwIfMissing, string installFolder)
        {
            if (IsCondaInstalled(installFolder))
            {
                return true;
            }

            // Under Mono the install flag has no effect and the call goes on to the throwIfMissing
            // branch.
            if (install && !IsRunningOnMono)
            {
                EnsureCondaInstalled(installFolder, CoreConstants.CONDA_MINIFORGE);
                // The folder is checked again after installing because the installer's own result
                // is not inspected.
                return IsCondaInstalled(installFolder);
            }

            if (throwIfMissing)
            {
                ThrowCondaException(CoreConstants.CONDA_ENVIRONMENT_INFORMATION);
            }

            return false;
        }

        /// <summary>
        /// Downloads the installer of the chosen distribution (miniforge or miniconda) and runs it
        /// silently into the folder, which becomes the configured conda folder. Windows only: under
        /// Mono conda is installed by hand.
        /// </summary>
        internal static void EnsureCondaInstalled(string installFolder, string condaInstaller)
        {
            // Mono is refused before any download starts.
            if (IsRunningOnMono)
            {
                ThrowArgumentException("You must install conda manually when running under Mono.");
            }

            string url;
            string exeName;

            // The distribution name is compared case-insensitively against the two known
            // constants, and any other name is refused.
            if (string.Equals(condaInstaller, CoreConstants.CONDA_MINIFORGE, StringComparison.OrdinalIgnoreCase))
            {
                url = CoreConstants.CONDA_MINIFORGE_INSTALLER_URL;
                exeName = CoreConstants.CONDA_MINIFORGE_INSTALLER_EXE;
            }
            else if (string.Equals(condaInstaller, CoreConstants.CONDA_MINICONDA, StringComparison.OrdinalIgnoreCase))
            {
                url = CoreConstants.CONDA_MINICONDA_INSTALLER_URL;
                exeName = CoreConstants.CONDA_MINICONDA_INSTALLER_EXE;
            }
            else
            {
                ThrowArgumentException("The conda distribution is not valid: {0}", condaInstaller);
                return;
            }

            if (string.IsNullOrEmpty(installFolder))
            {
                installFolder = GetDefaultCondaEnvironmentFolder();
            }

            // The installer is saved in the temp folder under its fixed executable name.
            string installerFile = Path.Combine(Path.GetTempPath(), exeName);

            try
            {
                using (System.Net.WebClient client = new System.Net.WebClient())
                {
                    client.DownloadFile(url, installerFile);
                }

                // The arguments ask for a silent, current-user installation into installFolder
                // that neither registers Python nor changes PATH; /D= comes last and unquoted.
                ProcessStartInfo psi = new ProcessStartInfo(installerFile,
                    string.Format(CultureInfo.InvariantCulture, "/InstallationType=JustMe /RegisterPython=0 /AddToPath=0 /S /D={0}", installFolder));

                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;

                using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
                {
                    // Unlike CallConda, this wait has no time limit, and the installer's exit code
                    // is not read.
                    p.WaitForExit();
                }
            }
            finally
            {
                // The downloaded installer is deleted whether the download and the run succeed or
                // throw.
                TryDeleteFile(installerFile);
            }

            // Success is judged by the conda executable existing in the folder, and only then is
            // the folder stored as the configured conda path.
            if (!IsCondaInstalled(installFolder))
            {
                ThrowCondaException("The conda installation failed: {0}", installFolder);
            }

            SetCondaPath(installFolder);
        }

        // The script that activates an environment: Scripts\activate.bat, or bin/activate under Mono.
        internal static string GetCondaActivationScript()
        {
            // The folder comes from GetRuntimeCondaInstallationFolder, so a configured folder wins
            // over the default.
            string folder = GetRuntimeCondaInstallationFolder();

            if (IsRunningOnMono)
            {
                return Path.Combine(folder, "bin", "activate");
            }

            return Path.Combine(folder, "Scripts", "activate.bat");
        }

        /// <summary>
        /// The transformer's environment file: in its package, else in the built-for package that
        /// holds it, else beside the running assembly (the places CondaYAMLFileExists looks).
        /// </summary>
        internal static string GetCondaYAMLFileName(TransformerMetaData meta)
        {
            // Search order: the transformer's own package folder, then each installed built-for
            // package, then the running assembly's folder. If none has the file, the package path
            // is returned anyway, so the result can name a file that does not exist.
            string condaEnv = meta.Properties["condaEnv"].Value;
            string fileName = Path.Combine(meta.Package.Location, condaEnv);

            if (File.Exists(fileName))
            {
                return fileName;
            }

            if (meta.Package.BuiltForPackages.Count > 0)
            {
                foreach (Package bfp in GetBuiltForPackages(meta))
                {
                    string tempYamlFile = GetTempYamlFile(bfp, condaEnv);

                    if (File.Exists(tempYamlFile))
                    {
                        return tempYamlFile;
                    }
                }
            }

            string besideAssembly = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), condaEnv);
            return File.Exists(besideAssembly) ? besideAssembly : fileName;
        }

        /// <summary>
        /// Runs the commands one after another in one shell (cmd.exe, or bash under Mono), each
        /// only if the one before succeeded. A command naming a script file is run in the shell
        /// itself (call / source), so an activation carries over to the next command. A run that
        /// outlasts the conda time limit is stopped.
        /// </summary>
        internal static void CallConda(List<string> commands)
        {
            List<string> lines = new List<string>();

            foreach (string command in commands)
            {
                // A command that, with spaces and quotes stripped, names an existing file is
                // treated as a script and prefixed with call for cmd or source for bash. Example:
                // the quoted activate.bat path becomes call "...activate.bat", while the conda env
                // create line is left as it is.
                string path = command.Trim().Trim('"');

                if (File.Exists(path))
                {
                    lines.Add((IsRunningOnMono ? "source " : "call ") + command);
                }
                else
                {
                    lines.Add(command);
                }
            }

            // Joining with && makes each command run only when the one before it succeeded, so a
            // failed activation stops the create.
            string script = string.Join(" && ", lines);
            ProcessStartInfo psi;

            if (IsRunningOnMono)
            {
                // bash -c receives the script inside double quotes, so the script's own double
                // quotes are escaped with a backslash; cmd /c receives the script with its inner
                // quotes unchanged.
                psi = new ProcessStartInfo(GetCondaShellProgram(), "-c \"" + script.Replace("\"", "\\\"") + "\"");
            }
            else
            {
                psi = new ProcessStartInfo(GetCondaShellProgram(), "/c \"" + script + "\"");
            }

            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;

            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                // A run that outlasts CONDA_TIMEOUT_MILLISECONDS has its process tree killed
                // through KillProcessTree, and the script is put in the error message.
                if (!p.WaitForExit(CoreConstants.CONDA_TIMEOUT_MILLISECONDS))
                {
                    PelbeRex.Process.Management.KillProcessTree(p, IsRunningOnMono);
                    ThrowCondaException("The conda command did not finish in time: {0}", script);
                }
            }
        }

        #endregion

        #region External Programs

        private static bool IsIDEConfiguration(Library library, string dataSheetName, string columnName)
        {
            // False when the datasheet, its row or the column is missing; otherwise the column's
            // boolean value decides. The R, Python and Julia checks below differ only in the sheet
            // and column names they pass.
            DataSheet ds = library.GetDataSheet(dataSheetName);

            if (ds == null)
            {
                return false;
            }

            System.Data.DataRow row = ds.GetDataRow();

            if (row == null || !row.Table.Columns.Contains(columnName))
            {
                return false;
            }

            return GetDataBool(row, columnName);
        }

        // R runs in RStudio when the library's R configuration says so.
        internal static bool Is_R_IDE_Configuration(Library library)
        {
            return IsIDEConfiguration(library, "core_RConfig", "UseRStudio");
        }

        internal static bool Is_Python_IDE_Configuration(Library library)
        {
            return IsIDEConfiguration(library, "core_PyConfig", "UseSpyder");
        }

        internal static bool Is_Julia_IDE_Configuration(Library library)
        {
            return IsIDEConfiguration(library, "core_JlConfig", "UseVSCode");
        }

        // The first of the names found in a folder of the PATH variable, or null.
        private static string FindOnSearchPath(params string[] names)
        {
            // Names are tried in the order given, each over all PATH folders, so with python and
            // python3 a python anywhere on the path wins over an earlier python3.
            string path = Environment.GetEnvironmentVariable("PATH");

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            foreach (string name in names)
            {
                foreach (string folder in path.Split(Path.PathSeparator))
                {
                    if (string.IsNullOrWhiteSpace(folder))
                    {
                        continue;
                    }

                    // Quotes around a folder are removed and empty entries are skipped; a folder
                    // with invalid path characters, which makes Path.Combine throw
                    // ArgumentException, is passed over.
                    try
                    {
                        string candidate = Path.Combine(folder.Trim('"'), name);

                        if (File.Exists(candidate))
                        {
                            return candidate;
                        }
                    }
                    catch (ArgumentException) { }
                }
            }

            return null;
        }

        // The newest installation folder whose name starts with the prefix (for example R-4.3.1).
        private static string FindNewestFolder(string parentFolder, string prefix)
        {
            if (string.IsNullOrEmpty(parentFolder) || !Directory.Exists(parentFolder))
            {
                return null;
            }

            // Newest means last in case-insensitive ordinal order of the full paths, so of R-4.2.3
            // and R-4.3.1 the latter is chosen. A missing parent folder or no matching folder
            // gives null.
            return Directory.GetDirectories(parentFolder, prefix + "*")
                .OrderByDescending(f => f, StringComparer.OrdinalIgnoreCase)
                .FirstOrDefault();
        }

        // The installation folder under Program Files (64-bit first), or null when not there.
        internal static string GetProgramFilesFolder(string installationFolder)
        {
            // ProgramFiles is tried before ProgramFilesX86, and an empty root is skipped.
            foreach (Environment.SpecialFolder f in new Environment.SpecialFolder[] {
                Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
            {
                string root = Environment.GetFolderPath(f);

                if (string.IsNullOrEmpty(root))
                {
                    continue;
                }

                string folder = Path.Combine(root, installationFolder);

                if (Directory.Exists(folder))
                {
                    return folder;
                }
            }

            return null;
        }

        /// <summary>
        /// Rscript of the newest R under Program Files\R; under Mono, Rscript on the search path.
        /// Null when R is not found.
        /// </summary>
        internal static string GetProgramFilesRScriptPath()
        {
            if (IsRunningOnMono)
            {
                return FindOnSearchPath("Rscript");
            }

            // A null Program Files folder passes through FindNewestFolder as null. Then, and also
            // when the newest R folder has no bin/Rscript.exe, Rscript.exe is looked for on PATH.
            string rFolder = FindNewestFolder(GetProgramFilesFolder("R"), "R-");

            if (rFolder != null)
            {
                string exe = Path.Combine(rFolder, "bin", "Rscript.exe");

                if (File.Exists(exe))
                {
                    return exe;
                }
            }

            return FindOnSearchPath("Rscript.exe");
        }

        internal static string GetProgramFilesRStudioPath()
        {
            if (IsRunningOnMono)
            {
                return FindOnSearchPath("rstudio");
            }

            // Under Program Files, rstudio.exe is looked for in the folder itself and then in its
            // bin subfolder; PATH is not searched on Windows.
            string folder = GetProgramFilesFolder("RStudio");

            if (folder != null)
            {
                foreach (string exe in new string[] { Path.Combine(folder, "rstudio.exe"), Path.Combine(folder, "bin", "rstudio.exe") })
                {
                    if (File.Exists(exe))
                    {
                        return exe;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// python on the search path (python3 as well under Mono), else the newest per-user
        /// installation (Programs\Python\PythonXY). Null when not found.
        /// </summary>
        internal static string GetDefaultPyScriptPath()
        {
            if (IsRunningOnMono)
            {
                return FindOnSearchPath("python", "python3");
            }

            // PATH is tried before the per-user folder, so the first python.exe on the search path
            // wins even over a newer per-user installation.
            string found = FindOnSearchPath("python.exe");

            if (found != null)
            {
                return found;
            }

            string folder = FindNewestFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Python"), "Python");

            if (folder != null && File.Exists(Path.Combine(folder, "python.exe")))
            {
                return Path.Combine(folder, "python.exe");
            }

            return null;
        }

        internal static string GetDefaultJlScriptPath()
        {
            if (IsRunningOnMono)
            {
                return FindOnSearchPath("julia");
            }

            string found = FindOnSearchPath("julia.exe");

            if (found != null)
            {
                return found;
            }

            // Per-user installations are folders under Programs whose names start with Julia, with
            // the executable in their bin subfolder; PATH is searched before them.
            string folder = FindNewestFolder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs"), "Julia");

            if (folder != null && File.Exists(Path.Combine(folder, "bin", "julia.exe")))
            {
                return Path.Combine(folder, "bin", "julia.exe");
            }

            return null;
        }

        // Visual Studio Code: "code" on the search path, or its per-user installation on Windows.
        internal static string GetDefaultVSCodePath()
        {
            if (IsRunningOnMono)
            {
                return FindOnSearchPath("code");
            }

            // The per-user installation is checked before Program Files, and PATH is not searched
            // on Windows.
            string exe = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Microsoft VS Code", "Code.exe");

            if (File.Exists(exe))
            {
                return exe;
            }

            string folder = GetProgramFilesFolder("Microsoft VS Code");

            if (folder != null && File.Exists(Path.Combine(folder, "Code.exe")))
            {
                return Path.Combine(folder, "Code.exe");
            }

            return null;
        }

        #endregion

        #region Library Backups

        /// <summary>
        /// The library that a backup holds: the archive entry at its root whose name is a library
        /// file (.ssim), placed in the folder (the backup's own folder when null).
        /// </summary>
        internal static string GetBaseNameOfBackupLibrary(string backupFileName, string folder)
        {
            // The file's existence is checked before the archive is opened. The library is the
            // first entry, in archive order, that sits at the root after GetBackupEntryPath and
            // has the .ssim extension in any letter case. Example: entries 'x.ssim.data/t' and
            // './x.ssim' give x.ssim.
            if (!File.Exists(backupFileName))
            {
                ThrowArgumentException("The backup file does not exist: {0}", backupFileName);
            }

            string libraryName = null;

            using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.OpenRead(backupFileName))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in arc.Entries)
                {
                    string name = GetBackupEntryPath(entry.FullName);

                    if (!name.Contains(Path.DirectorySeparatorChar.ToString()) &&
                        string.Equals(Path.GetExtension(name), ".ssim", StringComparison.OrdinalIgnoreCase))
                    {
                        libraryName = name;
                        break;
                    }
                }
            }

            if (libraryName == null)
            {
                ThrowArgumentException("The backup file does not contain a library: {0}", backupFileName);
            }

            // Only the entry's file name is combined with the folder, so a null folder puts the
            // library beside the backup file.
            if (folder == null)
            {
                folder = Path.GetDirectoryName(Path.GetFullPath(backupFileName));
            }

            return Path.Combine(folder, libraryName);
        }

        // Entry names written on Windows use '\'; the leading ".\" of a top-level file is dropped.
        private static string GetBackupEntryPath(string entryName)
        {
            // Example: '.\lib.ssim' becomes 'lib.ssim', and 'lib.ssim.data\a.db' becomes
            // lib.ssim.data joined to a.db by the platform separator. Only one leading './' is
            // removed.
            string name = entryName.Replace('\\', '/');

            if (name.StartsWith("./", StringComparison.Ordinal))
            {
                name = name.Substring(2);
            }

            return name.Replace('/', Path.DirectorySeparatorChar);
        }

        internal static string CreateLibraryExtractionTempFolder(string baseName)
        {
            // The GUID in N form (32 hex digits) makes each extraction folder unique, so repeated
            // restores of the same library do not share a folder.
            string folder = Path.Combine(Path.GetTempPath(),
                Path.GetFileName(baseName) + "." + Guid.NewGuid().ToString("N", CultureInfo.InvariantCulture));

            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Extracts the backup into the folder and returns the folder, or null when the backup
        /// holds no library. Entries that would land outside the folder are refused.
        /// </summary>
        internal static string TryExtractLibrary(string backupFileName, string tempFolder)
        {
            // The trailing separator matters for the containment test: without it a folder /tmp/x
            // would also accept /tmp/xy. Each destination is made absolute with GetFullPath so
            // that '..' parts are resolved before the ordinal prefix check.
            string fullFolder = Path.GetFullPath(tempFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            bool hasLibrary = false;

            using (System.IO.Compression.ZipArchive arc = System.IO.Compression.ZipFile.OpenRead(backupFileName))
            {
                foreach (System.IO.Compression.ZipArchiveEntry entry in arc.Entries)
                {
                    string name = GetBackupEntryPath(entry.FullName);
                    string dest = Path.GetFullPath(Path.Combine(fullFolder, name));

                    if (!dest.StartsWith(fullFolder, StringComparison.Ordinal))
                    {
                        ThrowArgumentException("The backup file holds an entry outside its folder: {0}", entry.FullName);
                    }

                    // An empty entry Name marks a directory entry, which is only created.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(dest);
                        continue;
                    }

                    // Parent folders are created first because the archive may list a file before
                    // its folder, and existing files are overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    System.IO.Compression.ZipFileExtensions.ExtractToFile(entry, dest, true);

                    // The same root-level .ssim test as in GetBaseNameOfBackupLibrary. All entries
                    // are extracted before the result is decided, so a backup without a library
                    // still leaves files in the folder.
                    if (!name.Contains(Path.DirectorySeparatorChar.ToString()) &&
                        string.Equals(Path.GetExtension(name), ".ssim", StringComparison.OrdinalIgnoreCase))
                    {
                        hasLibrary = true;
                    }
                }
            }

            return hasLibrary ? tempFolder : null;
        }

        /// <summary>
        /// Moves the extracted library to the target name together with its folders: for a library
        /// "a.ssim" extracted as target "b.ssim", "a.ssim.data" becomes "b.ssim.data" and so on.
        /// </summary>
        internal static void MoveExtractedContentsToTargetFolder(string extractedFolder, string targetLibraryFileName)
        {
            // The library is the first .ssim file at the top of the extracted folder, in the order
            // Directory.GetFiles returns them.
            string sourceLibrary = Directory.GetFiles(extractedFolder, "*.ssim").FirstOrDefault();

            if (sourceLibrary == null)
            {
                ThrowArgumentException("No library was found in the extracted backup: {0}", extractedFolder);
            }

            string sourceName = Path.GetFileName(sourceLibrary);
            string targetFolder = Path.GetDirectoryName(Path.GetFullPath(targetLibraryFileName));

            // The target folder is created if needed before the library file is moved into it.
            CreateDirectoryIfRequired(targetFolder, true);
            MoveFile(sourceLibrary, targetLibraryFileName);

            // Sibling folders named after the library file keep their suffix. Each target folder
            // is deleted before the copy, so its old contents are replaced, and the extracted
            // folder is removed afterwards.
            foreach (string folder in Directory.GetDirectories(extractedFolder, sourceName + ".*"))
            {
                // Example: sourceName a.ssim and folder a.ssim.data give the suffix .data, so
                // target b.ssim gets b.ssim.data.
                string suffix = Path.GetFileName(folder).Substring(sourceName.Length);
                string target = targetLibraryFileName + suffix;

                DeleteDirectoryIfExists(target);
                CopyDirectory(folder, target);
                DeleteDirectoryIfExists(folder);
            }
        }

        // File.Move cannot cross volumes, so a copy is made instead when it fails.
        private static void MoveFile(string source, string target)
        {
            // File.Move refuses an existing target, so the target is deleted first; the move then
            // either renames the file or falls back to copy and delete.
            if (File.Exists(target))
            {
                File.Delete(target);
            }

            try
            {
                File.Move(source, target);
            }
            catch (IOException)
            {
                File.Copy(source, target);
                File.Delete(source);
            }
        }

        /// <summary>
        /// Restores the library of a backup into the folder (by default the folder above the
        /// backup folder when the backup is in one, else the backup's own folder) and returns the
        /// restored library's file name. An existing library is not replaced.
        /// </summary>
        internal static string ExtractLibraryFromBackup(string backupFileName, string folder)
        {
            // Steps in order: resolve the target library name, refuse an existing library through
            // ValidateTargetLibraryClean, extract into a fresh temp folder, move the result, and
            // delete the temp folder in every case.
            if (string.IsNullOrEmpty(backupFileName))
            {
                ThrowArgumentException("The backup file name is required.");
            }

            string fullBackupName = Path.GetFullPath(backupFileName);

            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.GetDirectoryName(fullBackupName);

                // When the backup sits in a folder with the backup folder extension, as in the
                // library file name plus BACKUP_FOLDER_EXTENSION that GetLibraryFolderDataRaw
                // gives, the library is restored one level up, beside that folder.
                if (string.Equals(Path.GetExtension(folder), CoreConstants.BACKUP_FOLDER_EXTENSION, StringComparison.OrdinalIgnoreCase))
                {
                    folder = Path.GetDirectoryName(folder);
                }
            }

            string libraryFileName = GetBaseNameOfBackupLibrary(fullBackupName, Path.GetFullPath(folder));
            ValidateTargetLibraryClean(libraryFileName);

            string tempFolder = CreateLibraryExtractionTempFolder(libraryFileName);

            try
            {
                string extracted = TryExtractLibrary(fullBackupName, tempFolder);

                if (extracted == null)
                {
                    ThrowArgumentException("The backup file does not contain a library: {0}", backupFileName);
                }

                MoveExtractedContentsToTargetFolder(extracted, libraryFileName);
            }
            finally
            {
                // The temp folder is removed even when extraction or the move throws; after a
                // successful move it holds only what was not moved.
                TryDeleteDirectory(tempFolder);
            }

            return libraryFileName;
        }

        /// <summary>
        /// The folder names recorded in a library file (core_SysFolder) and the default folder names
        /// beside it. Null when the file has no folder table.
        /// </summary>
        internal static RawLibraryPathData GetLibraryFolderDataRaw(string fileName)
        {
            // The data store is disposed on every path, including the early null return.
            using (DataStore store = Session.CreateDataStore(fileName))
            {
                if (!store.TableExists("core_SysFolder"))
                {
                    return null;
                }

                RawLibraryPathData data = new RawLibraryPathData();

                // The defaults are the library's file name with each folder extension appended, so
                // they follow the library wherever it is.
                data.RelativeDataFolder = fileName + CoreConstants.DATA_FOLDER_EXTENSION;
                data.RelativeExtDataFolder = fileName + CoreConstants.EXTDATA_FOLDER_EXTENSION;
                data.RelativeTempFolder = fileName + CoreConstants.TEMP_FOLDER_EXTENSION;
                data.RelativeBackupFolder = fileName + CoreConstants.BACKUP_FOLDER_EXTENSION;
                data.RelativePublishFolder = fileName + CoreConstants.PUBLISH_FOLDER_EXTENSION;

                System.Data.DataTable dt = store.CreateDataTable("core_SysFolder");

                // Custom names are read only when core_SysFolder has exactly one row; with none or
                // several rows they stay unset and only the defaults are filled.
                if (dt.Rows.Count == 1)
                {
                    System.Data.DataRow row = dt.Rows[0];

                    data.CustomDataFolder = GetSysFolderValue(row, "DataFolderName");
                    data.CustomExtDataFolder = GetSysFolderValue(row, "ExternalDataFolderName");
                    data.CustomTempFolder = GetSysFolderValue(row, "TempFolderName");
                    data.CustomBackupFolder = GetSysFolderValue(row, "BackupFolderName");
                    data.CustomPublishFolder = GetSysFolderValue(row, "PublishFolderName");
                }

                return data;
            }
        }

        private static string GetSysFolderValue(System.Data.DataRow row, string columnName)
        {
            // A missing column and a blank value both give null, so callers see no custom folder
            // in either case.
            if (!row.Table.Columns.Contains(columnName))
            {
                return null;
            }

            string value = GetDataStr(row, columnName);
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        #endregion
    }
}
