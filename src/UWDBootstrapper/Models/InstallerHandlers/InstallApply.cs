using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUX.Models.InstallerHandlers
{
    public class InstallApply
    {
        protected UWDInstallBundle m_model;

        public InstallApply(UWDInstallBundle model)
        {
            m_model = model;
        }

        internal void ApplyCompleteBegin(ApplyCompleteEventArgs e)
        {
            ApplyComplete(e);
        }

        protected virtual void ApplyComplete(ApplyCompleteEventArgs applyArgs)
        {
            if (applyArgs.Status != 0)
            {
                m_model.Result = InstallBundleResult.FAILED;
                m_model.ReturnCode = ReturnCode.FAILED;
            }
        }
    }
}
