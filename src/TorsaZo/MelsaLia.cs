using BootstrapperUX.Models;
using CommonUtils.OsCommandLine;
using TorsaZo.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;


namespace TorsaZo
{
    public class MelsaLia : BootstrapperUX.UWDBootstrapper
    {
        protected override void InitializeModel(CommandLineParser cmdParser)
        {
            Model = new TorritixUWDInstallBundle(this, cmdParser);
        }
    }
}
