/*
 * Adjusts the bootstrapper plan for two package ids. For "Pre_Install" it adds the MUP path to
 * that package's install command. For the registry manager package it publishes one registry key's
 * path, value names and values as engine string variables. It relies on MupSettings being parsed
 * beforehand, and an exception during that export marks the bundle as failed.
 */
using BootstrapperUX.Models;
using BootstrapperUX.Models.InstallerHandlers;
using System;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using TorsaZo.Models;

namespace MelsaLia.Models
{
    public class TorritixInstallPlan : InstallPlan
    {

        /// <summary>
        /// These are names of engine string variables, not registry values themselves.
        /// </summary>
        public const string TORRITIX_REG_KEY = "TorritixRegKey";
        public const string TORRITIX_NAME = "TorritixName";
        public const string TORRITIX_NAME_VALUE = "TorritixNameValue";
        public const string TORRITIX_DISPLAYNAME = "TorritixDisplayName";
        public const string TORRITIX_DISPLAYNAME_VALUE = "TorritixDisplayNameValue";

        public TorritixInstallPlan(TorritixUWDInstallBundle model)
            : base(model)
        {
        }

        protected override RequestState PlanPackage(string packageId, RequestState requestState)
        {
            // The base plan result is returned unchanged on every branch. This class only adds
            // side effects.
            RequestState state = base.PlanPackage(packageId, requestState);

            if (packageId == "Pre_Install")
            {
                Engine.Variables<string> vars = m_model.Engine.StringVariables;
                string varName = packageId + "_InstallCommand";
                // Example: a command "x.exe /s" with MupPath "C:\m.xml" becomes x.exe /s -a
                // "C:\m.xml".
                vars[varName] = vars[varName] + " -a \"" + m_model.BundlePaths.MupPath + "\"";
                return state;
            }
            else if (packageId == TorritixUWDInstallBundle.TORRITIX_REGISTRY_MANAGER_PACKAGE)
            {
                PlanTorritixRegistryManager();
                return state;
            }
            else
            { 
                return state;
            }
        }

        private void PlanTorritixRegistryManager()
        {
            try
            {
		        // Each pass overwrites the same five variables, so after the loop they hold the
		        // values of the last key processed.
		        foreach (MupRegistryKey key in ((TorritixUWDInstallBundle)m_model).MupSettings.MupRegistryKeys)
		        {
			        if (!key.Name.Contains("HKEY_LOCAL_MACHINE"))
			        {
						Log.Error("Registry key 'Name' (\"" + key.Name + "\" doesn't contain HKEY_LOCAL_MACHINE");
				        break;
			        }
			        if (!key.DisplayName.Contains("HKEY_LOCAL_MACHINE"))
			        {
						Log.Error("Registry key 'DisplayName' (\"" + key.DisplayName + "\" doesn't contain HKEY_LOCAL_MACHINE");
				        break;
			        }

					// Mirrors the path splitting in the apply handler:
					// "HKEY_LOCAL_MACHINE\SOFTWARE\A\Ver" gives RegKey "SOFTWARE\A" and Name
					// "Ver".
					key.Name = key.Name.TrimEnd('\\');
					key.DisplayName = key.DisplayName.TrimEnd('\\');

					string RegKey = Path.GetDirectoryName(key.Name.Replace("HKEY_LOCAL_MACHINE\\", ""));
					string Name = Path.GetFileName(key.Name);
					string DisplayName = Path.GetFileName(key.DisplayName);

					m_model.Engine.StringVariables[TORRITIX_REG_KEY] = RegKey;
					m_model.Engine.StringVariables[TORRITIX_NAME] = Name;
					m_model.Engine.StringVariables[TORRITIX_NAME_VALUE] = m_model.Version.ToString();
					m_model.Engine.StringVariables[TORRITIX_DISPLAYNAME] = DisplayName;
					m_model.Engine.StringVariables[TORRITIX_DISPLAYNAME_VALUE] = m_model.Bundle.DisplayName;
                }
            }

            catch (Exception ex)
            {
                Log.Error(ex);
                // The return value is still the planned state. Failure is reported only through
                // the model's result fields.
                m_model.Result = InstallBundleResult.FAILED;
                m_model.ResultMessage = m_model.GetLocalizedString("Error_1603");
                m_model.ReturnCode = ReturnCode.FAILED;

            }
        }
    }
}
