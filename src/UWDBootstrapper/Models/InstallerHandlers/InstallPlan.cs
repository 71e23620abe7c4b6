using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUX.Models.InstallerHandlers
{
    public class InstallPlan
    {
        protected UWDInstallBundle m_model;

        public InstallPlan(UWDInstallBundle model)
        {
            m_model = model;
        }

        internal void PlanPackageBegin(PlanPackageBeginEventArgs e)
        {
            e.State = PlanPackage(e.PackageId, e.State);
        }

        protected virtual RequestState PlanPackage(string packageId, RequestState requestState)
        {
            return requestState;
        }
    }
}
