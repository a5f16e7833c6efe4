using System.Collections.Generic;
using System.Linq;


namespace PelbeRex.Core
{
    // The CommandLine function object identifies and stores command-line switch values as well as 
    // immediate values, that is, command-line switches that immediately follow the switch, for example 
    // --x, --xx, etc.  Other command-line text is not processed.  Once complete, the function object member 
    // functions allow the user to determine if a switch is present or missing on the command-line.
    internal class CommandLineParser
    {
        private readonly Dictionary<string, string> m_cl = new Dictionary<string, string>();
        private readonly Dictionary<string, int> m_arg_count = new Dictionary<string, int>();

        public CommandLineParser(string[] args) //constructor
        {
            foreach (string argument in args)
            {
                if (IsValidArgument(argument))
                {
                    string sArg;
                    string sVal;

                    // For "--name=value" the split happens at the first '=' only, so the value may
                    // itself contain '='.
                    if (argument.Contains('='))
                    {
                        string[] sParts = argument.Split(new[] { '=' }, 2);
                        // Substring(2) drops the leading "--".
                        sArg = sParts[0].Substring(2);
                        // Quotes are stripped before whitespace is trimmed. So in "--x= "a"" only
                        // the closing quote goes, and the value is "a with its leading quote kept.
                        sVal = sParts[1].Trim(new[] { '\"' });
                    }
                    else
                    {
                        sArg = argument.Substring(2);
                        // A bare switch such as "--x" is stored with the value "True".
                        sVal = "True";
                    }

                    if (! string.IsNullOrEmpty(sArg))
                    {
                        sArg = sArg.Trim();
                    }

                    if (! string.IsNullOrEmpty(sVal))
                    {
                        sVal = sVal.Trim();
                    }

                    // When a name repeats, the first value is kept and later ones are only
                    // counted.
                    if (! m_cl.ContainsKey(sArg))
                    {
                        m_cl.Add(sArg, sVal);
                    }
                    if (m_arg_count.ContainsKey(sArg))
                    {
                        m_arg_count[sArg]++;
                    }
                    else
                    {
                        m_arg_count.Add(sArg, 1);
                    }
                }
            }
        }

        #region Public 
        
        /// <summary>
        /// Tests if an argument is potentially valid (i.e., contains switch notation like --x)
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        public static bool IsValidArgument(string arg)
        {
            // Anything not starting with "--" is skipped entirely, including plain values.
            if (!arg.StartsWith("--", System.StringComparison.OrdinalIgnoreCase))
            {
                // If the argument isn't formatted correctly, ignore it
                return false;
            }
            else
            {
                return true;
            }
        }

        public bool IsSwitchArgument(string arg)
        {
            if (! m_cl.ContainsKey(arg))
            {
                return false;
            }

            string sVal = m_cl[arg];
            // "--x", "--x=True" and "--x=" all count as switches, because the value is either
            // "True" or empty.
            return sVal == "True" || string.IsNullOrEmpty(sVal);
        }

        public string GetArgument(string name)
        {            
            // Switches and absent names both give null, so null cannot tell them apart.
            if (IsSwitchArgument(name))
            {
                return null;
            }

            if (m_cl.ContainsKey(name))
            {
                return m_cl[name];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This counts every occurrence of the name, including repeats whose values were dropped.
        /// </summary>
        public int GetSwitchArgumentCount(string arg)
        {
            if (!m_arg_count.ContainsKey(arg))
            {
                return 0;
            }
            else
            {
                return m_arg_count[arg];
            }
        }

        public IEnumerable<string> Arguments
        {
            get
            {
                return m_cl.Keys;
            }
        }
        #endregion
    }
}
