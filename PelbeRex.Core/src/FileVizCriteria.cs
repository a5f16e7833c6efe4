/*
 * Tracks which variables are selected for one file visualization. It keeps the selections in the
 * storage of CriteriaBase under a key built from variable name, item id and item source.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace PelbeRex.Core
{
    internal class FileVizCriteria : CriteriaBase
    {
        // ------------------------------------------------------------
        // Constructor
        // ------------------------------------------------------------
        public FileVizCriteria(int fileVizId) : base(fileVizId)
        { }

        public bool IsVariableSelected(string variableName, int itemId, string itemSource)
        {
            return Contains(GetVariableKey(variableName, itemId, itemSource));
        }

        public void SelectVariable(string variableName, int itemId, string itemSource, bool isSelected)
        {
            SetKeySelected(GetVariableKey(variableName, itemId, itemSource), isSelected);
        }

        internal List<string> GetSelectedVariables()
        {
            List<string> items = new List<string>();

            foreach (string choice in Choices)
            {
                // A choice holding -ITEMID- keeps only its first two dash-separated fields, so
                // AGE-ITEMID-7-ITEMSRC-X becomes AGE-ITEMID. Other choices pass through unchanged.
                if (choice.Contains("-ITEMID-"))
                {
                    string[] s = choice.Split('-');
                    items.Add(string.Format("{0}-{1}", s[0], s[1]));
                }
                else
                {
                    items.Add(choice);

                }
            }
            items.Sort();

            return items;
        }

        private static string GetVariableKey(string variableName, int itemId, string itemSource)
        {
            // Name and source are upper-cased so that selections match regardless of case; age, 7
            // and local give AGE-ITEMID-7-ITEMSRC-LOCAL.
            string upperCasedVariableName = variableName.ToUpper();
            string upperCasedItemSource = itemSource.ToUpper();

            return string.Format(CultureInfo.InvariantCulture, "{0}-ITEMID-{1}-ITEMSRC-{2}",
                upperCasedVariableName, itemId, upperCasedItemSource);
        }
    }
}
