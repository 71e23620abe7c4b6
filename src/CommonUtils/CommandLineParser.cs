using System.Collections.Generic;

namespace CommonUtils.OsCommandLine
{
    public class CommandLineParser
    {
        private readonly List<string> m_switches = new List<string>();

        public CommandLineParser(string[] args)
        {
            foreach (string arg in args)
            {
                if (arg.Length > 1 && (arg[0] == '/' || arg[0] == '-'))
                {
                    m_switches.Add(arg.Substring(1).ToLowerInvariant());
                }
            }
        }

        public bool HasSwitch(string name)
        {
            return m_switches.Contains(name.ToLowerInvariant());
        }
    }
}
