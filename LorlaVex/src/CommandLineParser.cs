using System;
using System.Collections.Generic;
using System.Text;
using Obtanix;

namespace LorlaVex
{
    /// <summary>
    /// Parses a whole command line, the program's own path first, and calls the handler added for
    /// each switch found. A token starting with '-' is a switch; the tokens after it, up to the next
    /// switch, are its values. A simple switch gets the first value (null if none), a list switch
    /// all of them. Double quotes group a value holding spaces, and \" stands for a quote.
    /// </summary>
    public class CommandLineParser
    {
        private readonly string commandLine;
        private readonly List<KeyValuePair<string, Delegate>> switches = new List<KeyValuePair<string, Delegate>>();

        public CommandLineParser(string commandLine)
        {
            this.commandLine = commandLine;
        }

        public bool CaseInsensitive { get; set; }

        public void AddSwitch(string name, SimpleSwitchHandler handler)
        {
            switches.Add(new KeyValuePair<string, Delegate>(name, handler));
        }

        public void AddSwitch(string name, ListSwitchHandler handler)
        {
            switches.Add(new KeyValuePair<string, Delegate>(name, handler));
        }

        /// <summary>
        /// Calls the handlers in the order their switches appear; unknown switches are passed over.
        /// </summary>
        public void Parse()
        {
            List<string> tokens = Split(commandLine);
            StringComparison comparison = CaseInsensitive ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

            // tokens[0] is the program's own path.
            int i = 1;
            while (i < tokens.Count)
            {
                string token = tokens[i++];
                if (!token.StartsWith("-"))
                    continue;

                List<string> values = new List<string>();
                while (i < tokens.Count && !tokens[i].StartsWith("-"))
                    values.Add(tokens[i++]);

                string name = token.Substring(1);
                foreach (KeyValuePair<string, Delegate> entry in switches)
                {
                    if (!string.Equals(entry.Key, name, comparison))
                        continue;

                    if (entry.Value is SimpleSwitchHandler)
                        ((SimpleSwitchHandler)entry.Value)(entry.Key, values.Count > 0 ? values[0] : null);
                    else
                        ((ListSwitchHandler)entry.Value)(entry.Key, values.ToArray());
                }
            }
        }

        private static List<string> Split(string line)
        {
            List<string> tokens = new List<string>();
            StringBuilder token = new StringBuilder();
            bool inToken = false;
            bool quoted = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '\\' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    token.Append('"');
                    inToken = true;
                    i++;
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    inToken = true;
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (inToken)
                        tokens.Add(token.ToString());
                    token.Length = 0;
                    inToken = false;
                }
                else
                {
                    token.Append(c);
                    inToken = true;
                }
            }

            if (inToken)
                tokens.Add(token.ToString());
            return tokens;
        }
    }
}
