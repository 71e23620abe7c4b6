using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using BootstrapperUX.Models.InstallerHandlers;
using CommonUtils.OsCommandLine;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUX.Models
{
    public class Bundle
    {
        public string DisplayName { get; set; }
    }

    public class BundleSettings
    {
        public string PreInstallHookDLL { get; set; }
    }

    public class BundlePaths
    {
        public string StartupPath { get; set; }
        public string MupPath { get; set; }
    }

    public class UWDInstallBundle
    {
        private static readonly ResourceManager m_strings = new ResourceManager("Strings", typeof(UWDInstallBundle).Assembly);
        private readonly UWDBootstrapper m_bootstrapper;
        private readonly CommandLineParser m_cmdParser;
        protected Dictionary<string, object> m_installEventHandlers = new Dictionary<string, object>();

        public UWDInstallBundle(UWDBootstrapper bootstrapper, CommandLineParser cmdParser)
        {
            m_bootstrapper = bootstrapper;
            m_cmdParser = cmdParser;
            m_installEventHandlers["InstallPlan"] = new InstallPlan(this);
            m_installEventHandlers["InstallApply"] = new InstallApply(this);
            Bundle = new Bundle();
            BundleSettings = new BundleSettings();
            BundlePaths = new BundlePaths();
        }

        public Engine Engine { get { return m_bootstrapper.Engine; } }
        public LaunchAction InstallAction { get; set; }
        public Version Version { get; set; }
        public Bundle Bundle { get; private set; }
        public BundleSettings BundleSettings { get; private set; }
        public BundlePaths BundlePaths { get; private set; }
        public bool IsInstalled { get; set; }
        public bool FCode { get; set; }
        public ReturnCode ReturnCode { get; set; }
        public InstallBundleResult Result { get; set; }
        public string ResultMessage { get; set; }

        internal T GetInstallEventHandler<T>(string name)
        {
            return (T)m_installEventHandlers[name];
        }

        public string GetLocalizedString(string id)
        {
            return m_strings.GetString(id);
        }

        public virtual void LoadConfiguration()
        {
            InstallAction = m_bootstrapper.Command.Action;
            Version = Engine.VersionVariables["WixBundleVersion"];
            Bundle.DisplayName = Engine.StringVariables["WixBundleName"];
            BundleSettings.PreInstallHookDLL = Engine.StringVariables.Contains("PreInstallHookDLL") ? Engine.StringVariables["PreInstallHookDLL"] : null;
            // Burn lays the BA's payloads beside the BA assembly.
            BundlePaths.StartupPath = Path.GetDirectoryName(typeof(UWDInstallBundle).Assembly.Location);
            BundlePaths.MupPath = Path.Combine(BundlePaths.StartupPath, "mup.xml");
            FCode = m_cmdParser.HasSwitch("f");
        }

        public virtual bool EvaluateLaunchConditions()
        {
            return true;
        }
    }
}
