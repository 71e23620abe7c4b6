/*
 * Writes, or on uninstall deletes, the registry entries listed in the MUP settings once the
 * bootstrapper's apply phase ends. It runs only when the apply status is zero. It reads the shared
 * MupRegistryKeys list that TorritixUWDInstallBundle.LoadConfiguration fills, and it passes plain
 * key paths to InvokeRegistry. Any exception marks the whole bundle as failed, and the base
 * handler then runs in every case.
 */
using BootstrapperUX.Models;
using BootstrapperUX.Models.InstallerHandlers;
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

using System.IO;
using TorsaZo.Models;

namespace MelsaLia.Models.InstallerEventHandlers
{
    public class TorritixInstallApply : InstallApply
    {

        public TorritixInstallApply(TorritixUWDInstallBundle model)
            : base(model)
        {
        }

        protected override void ApplyComplete(ApplyCompleteEventArgs applyArgs)
        {
            // A non-zero status skips all registry work and goes straight to the base handler.
            if (applyArgs.Status == 0)
            {
                try
		        {

                    TorritixUWDInstallBundle TorritixModel = m_model as TorritixUWDInstallBundle;

			        // A null MupSettings, Name or DisplayName throws inside the try and is handled
			        // as a failure below.
			        foreach (MupRegistryKey key in TorritixModel.MupSettings.MupRegistryKeys)
			        {
				        // A break, not a continue, so the first key that fails this check stops
				        // processing of it and of every key after it.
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

						// The trimmed strings are stored back into the shared key objects. The
						// plan step trims the same objects, and trimming twice gives the same
						// result.
						key.Name = key.Name.TrimEnd('\\');
						key.DisplayName = key.DisplayName.TrimEnd('\\');

						// Example: "HKEY_LOCAL_MACHINE\SOFTWARE\A\Ver" gives RegKey "SOFTWARE\A"
						// and Name "Ver". Without the earlier trim, a trailing backslash would
						// make Name empty.
						string RegKey = Path.GetDirectoryName(key.Name.Replace("HKEY_LOCAL_MACHINE\\", ""));
						string Name = Path.GetFileName(key.Name);

						string DisplayRegKey = Path.GetDirectoryName(key.DisplayName.Replace("HKEY_LOCAL_MACHINE\\", ""));
						string DisplayName = Path.GetFileName(key.DisplayName);

						if (TorritixModel.InstallAction == LaunchAction.Uninstall)
						{
							// Removes the key that holds the value, and its subkey "A" in the
							// example. DisplayRegKey is not touched here.
							if (!InvokeRegistry.RegistryDeleteKey(RegKey))
							{
								Log.Error("Failed to delete registry key: \"" + RegKey + "\"");
							}
						}
						else
						{
							// A false result is only logged and does not change the bundle result.
							if (!InvokeRegistry.RegistryWriteValue(RegKey, Name, TorritixModel.Version.ToString()))
							{
								Log.Error("Failed to add registry value \"" + Name + "=" + TorritixModel.Version.ToString() + "\" in key \"" + RegKey + "\"");
							}
							if (!InvokeRegistry.RegistryWriteValue(DisplayRegKey, DisplayName, TorritixModel.Bundle.DisplayName))
							{
								Log.Error("Failed to add registry value \"" + DisplayName + "=" + TorritixModel.Bundle.DisplayName + "\" in key \"" + DisplayRegKey + "\"");
							}
						}
		}
		        }
		        catch (Exception ex)
		        {
			        // Sets the failure result, the localized Error_1603 message and return code
			        // FAILED, then falls through to the base handler.
			        Log.Error(ex);
                    m_model.Result = InstallBundleResult.FAILED;
					m_model.ResultMessage = m_model.GetLocalizedString("Error_1603");
			        m_model.ReturnCode = ReturnCode.FAILED;

		        }
            }

            base.ApplyComplete(applyArgs);
        }
    }
}
