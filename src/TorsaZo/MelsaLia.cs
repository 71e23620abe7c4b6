/*
 * Bootstrapper entry class that installs TorritixUWDInstallBundle as its model, built from the
 * parsed command line.
 */
using BootstrapperUX;
using CommonUtils.OsCommandLine;
using TorsaZo.Models;


namespace TorsaZo
{
    public class MelsaLia : UWDBootstrapper
    {
        protected override void InitializeModel(CommandLineParser cmdParser)
        {
            Model = new TorritixUWDInstallBundle(this, cmdParser);
        }
    }
}
