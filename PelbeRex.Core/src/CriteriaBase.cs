/*
 * Holds a set of selected string keys for one record ID and tracks whether that set has been
 * changed. The keys live in a dictionary whose values are always true, so only its keys matter.
 * Serialize turns the set into one pipe-joined string, or DBNull when it is empty, and Deserialize
 * rebuilds the set from that form. The variable-name methods uppercase their argument first, so
 * they only match keys that were stored in uppercase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelbeRex.Core
{
    class CriteriaBase
    {
        private readonly int m_Id;
        /// <summary>
        /// Clear sets this, and so does any SetKeySelected call that really adds or removes a key.
        /// Nothing here resets it, and Deserialize leaves it as it was.
        /// </summary>
        private bool m_HasChanges = false;
        private readonly Dictionary<string, bool> m_Keys = new Dictionary<string, bool>();

        public int Id { get { return m_Id; } }

        public bool HasChanges { get { return m_HasChanges; } private set { m_HasChanges = value; } }

        public CriteriaBase(int recordId)
        {
            m_Id = recordId;
        }

        public IEnumerable<string> Choices { get { return m_Keys.Keys; } }

        public int Count { get { return m_Keys.Count; } }

        public bool Contains(string key)
        {
            return m_Keys.ContainsKey(key);
        }

        public void Remove(string key)
        {
            this.SetKeySelected(key, false);
        }

        public void Clear()
        {
            m_Keys.Clear();
            // The set is marked changed even if it was already empty.
            this.HasChanges = true;
        }

        public bool IsVariableSelected(string variableName)
        {
            string variableNameUppercase = variableName.ToUpper();

            return this.Contains(variableNameUppercase);
        }

        public void SelectVariable(string variableName, bool isSelected)
        {
            string variableNameUppercase = variableName.ToUpper();
            this.SetKeySelected(variableNameUppercase, isSelected);
        }

        public object Serialize()
        {
            if (m_Keys.Count == 0)
            {
                return DBNull.Value;
            }

            StringBuilder output = new StringBuilder();

            foreach (string s in m_Keys.Keys)
            {
                output.Append(s);
                output.Append("|");
            }

            // For example, keys A and B build "A|B|", and trimming the trailing pipe gives "A|B".
            return output.ToString().TrimEnd(new char[] { '|' });
        }

        public void Deserialize(object data)
        {
            m_Keys.Clear();

            if (data == DBNull.Value)
            {
                return;
            }

            // Splitting "A|B|A" gives A, B, A, and the check below skips the second A.
            string[] values = System.Convert.ToString(data, CultureInfo.InvariantCulture).Split(new char[] { '|' });

            foreach (string value in values)
            {
                if (! m_Keys.ContainsKey(value))
                {
                    m_Keys.Add(value, true);
                }
            }
        }

        /// <summary>
        /// Uses the key exactly as given, with no uppercasing. Selecting a key that is already
        /// present, or removing one that is absent, does nothing and leaves HasChanges untouched.
        /// </summary>
        public void SetKeySelected(string value, bool isSelected) 
        {
            if (isSelected)
            {
                if (!m_Keys.ContainsKey(value))
                {
                    m_Keys.Add(value, true);
                    this.HasChanges = true;
                }
            }
            else
            {
                if (m_Keys.ContainsKey(value))
                {
                    m_Keys.Remove(value);
                    this.HasChanges = true;
                }
            }
        }
    }
}
