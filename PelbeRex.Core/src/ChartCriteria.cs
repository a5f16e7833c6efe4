/*
 * Records a chart's user selections as upper-cased string keys in the choice set kept by
 * CriteriaBase, and reads them back by their key patterns. Transformer, disaggregate and
 * include-data choices each have their own key form built by a private helper, and are set or
 * tested through SetKeySelected and Contains. Any other choice counts as a selected variable name.
 * The read methods split keys on hyphens, so the token positions they read depend on the key
 * formats below.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PelbeRex.Core
{
    internal class ChartCriteria : CriteriaBase
    {
        /// <summary>
        /// The name is upper-cased so lookups ignore case; "Grid" gives "TRANSFORMER-GRID".
        /// </summary>
        private static string CreateTransformerChoiceKey(string transformerName)
        {
            string ssName = transformerName.ToUpper();
            return string.Format(CultureInfo.InvariantCulture, "TRANSFORMER-{0}", ssName);
        }

        /// <summary>
        /// Variable "Cost" and column "Region" give "COST-DISAGG-REGION".
        /// </summary>
        private static string CreateDisaggregateChoiceKey(string variableName, string columnName)
        {
            string ssVariableName = variableName.ToUpper();
            string ssColumnName = columnName.ToUpper();

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}-DISAGG-{1}",
                ssVariableName,
                ssColumnName);
        }

        /// <summary>
        /// "Cost", "Region", 5 and "Src" give "COST-INCLUDE-REGION-ITEMID-5-ITEMSRC-SRC". A
        /// negative item id adds a second hyphen, as in "ITEMID--9999".
        /// </summary>
        private static string CreateIncludeDataItemChoiceKey(string variableName, string columnName, int itemId, string itemSource)
        {
            string ssVariableName = variableName.ToUpper();
            string ssColumnName = columnName.ToUpper();
            string ssItemSource = itemSource.ToUpper();

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}-INCLUDE-{1}-ITEMID-{2}-ITEMSRC-{3}",
                ssVariableName,
                ssColumnName,
                itemId,
                ssItemSource);
        }

        public ChartCriteria(int chartId) : base(chartId) 
        {
        }

        public bool IsTransformerSelected(string transformerName)
        {
            string ssKey = CreateTransformerChoiceKey(transformerName);
            return Contains(ssKey);
        }

        public void SelectTransformer(string transformerName, bool isSelected)
        {
            string ssKey = CreateTransformerChoiceKey(transformerName);
            SetKeySelected(ssKey, isSelected);
        }

        public bool IsDisaggregateSelected(string variableName, string columnName)
        {
            string ssKey = CreateDisaggregateChoiceKey(variableName, columnName);
            return Contains(ssKey);
        }

        public void SelectDisaggregate(string variableName, string columnName, bool isSelected)
        {
            string ssKey = CreateDisaggregateChoiceKey(variableName, columnName);
            SetKeySelected(ssKey, isSelected);
        }

        public bool IsIncludeDataItemSelected(string variableName, string columnName, int itemId, string itemSource)
        {
            string ssKey = CreateIncludeDataItemChoiceKey(variableName, columnName, itemId, itemSource);
            return Contains(ssKey);
        }

        public void SelectIncludeDataItem(string variableName, string columnName, int itemId, string itemSource, bool isSelected)
        {
            string ssKey = CreateIncludeDataItemChoiceKey(variableName, columnName, itemId, itemSource);
            SetKeySelected(ssKey, isSelected);
        }

        /// <summary>
        /// Variable choices are the keys carrying none of the three markers, returned sorted.
        /// </summary>
        internal List<string> GetSelectedVariables()
        {
            List<string> ssVariableNames = new List<string> { };

            foreach (var ssChoice in Choices)
            {
                if (ssChoice.Contains("TRANSFORMER-") || ssChoice.Contains("-DISAGG-") || ssChoice.Contains("-INCLUDE-"))
                {
                    continue;
                }

                ssVariableNames.Add(ssChoice);
            }

            ssVariableNames.Sort();

            return ssVariableNames;
        }

        /// <summary>
        /// Finds disaggregate choices by the upper-cased variable name plus a hyphen and returns
        /// their column names sorted. "COST-DISAGG-REGION" splits into three tokens and gives
        /// "REGION"; any other count reads token 3, which fits a variable name with one hyphen, as
        /// in "A-B-DISAGG-REGION".
        /// </summary>
        internal List<string> GetSelectedDisaggregates(string variableName)
        {
            List<string> ssColumnNames = new List<string> { };

            string ssName = variableName.ToUpper() + "-";

            foreach (var ssChoice in Choices)
            {
                if (ssChoice.StartsWith(ssName) && ssChoice.Contains("-DISAGG-"))
                {
                    string[] ssTokens = ssChoice.Split(new char[] { '-' });

                    if (ssTokens.Length == 3)
                    {
                        ssColumnNames.Add(ssTokens[2]);
                    }
                    else
                    {
                        ssColumnNames.Add(ssTokens[3]);
                    }
                }
            }

            ssColumnNames.Sort();

            return ssColumnNames;
        }

        /// <summary>
        /// Turns the variable's include choices into sorted "COLUMN=ITEMID" strings.
        /// "COST-INCLUDE-REGION-ITEMID-5-ITEMSRC-SRC" has seven tokens and gives "REGION=5"; other
        /// counts read tokens 3 and 5, which fits a variable name with one hyphen.
        /// </summary>
        internal List<string> GetSelectedIncludes(string variableName)
        {
            List<string> ssIncludeStrings = new List<string> { };

            string ssName = variableName.ToUpper() + "-";

            foreach (var ssChoice in Choices)
            {
                if (ssChoice.StartsWith(ssName) && ssChoice.Contains("-INCLUDE-"))
                {
                    string ssUnmungedChoice = ssChoice;

                    bool ssSaveNull = false;
                    // Item id -9999 would add an empty token when split, so it is rewritten to
                    // 9999 before splitting and turned into "NULL" afterwards, giving
                    // "REGION=NULL".
                    if (ssUnmungedChoice.Contains("ITEMID--9999"))
                    {
                        ssUnmungedChoice = ssUnmungedChoice.Replace("ITEMID--9999", "ITEMID-9999");
                        ssSaveNull = true;
                    }

                    string ssIncludeString;
                    string[] ssTokens = ssUnmungedChoice.Split(new char[] { '-' });

                    if (ssTokens.Length == 7)
                    {
                        ssIncludeString = string.Format("{0}={1}", ssTokens[2], ssTokens[4]);
                    }
                    else
                    {
                        ssIncludeString = string.Format("{0}={1}", ssTokens[3], ssTokens[5]);
                    }

                    if (ssSaveNull)
                    {
                        ssIncludeString = ssIncludeString.Replace("9999", "NULL");
                    }

                    ssIncludeStrings.Add(ssIncludeString);
                }
            }

            ssIncludeStrings.Sort();

            return ssIncludeStrings;
        }
    }
}
