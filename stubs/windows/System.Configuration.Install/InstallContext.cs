// Stand-in for the .NET setup engine's System.Configuration.Install.InstallContext on Windows (Mono's does not
// read /Name=Value arguments): the parameters an installer reads from Context.Parameters.
using System.Collections.Specialized;

namespace System.Configuration.Install
{
    public class InstallContext
    {
        private StringDictionary parameters = new StringDictionary();

        // Each "/Name=Value" argument becomes a parameter (names are case-insensitive).
        public InstallContext(string logFilePath, string[] commandLine)
        {
            foreach (string arg in commandLine)
            {
                int eq = arg.IndexOf('=');
                if (eq > 1)
                    parameters[arg.Substring(1, eq - 1)] = arg.Substring(eq + 1);
            }
        }

        public StringDictionary Parameters
        {
            get { return parameters; }
        }
    }
}
