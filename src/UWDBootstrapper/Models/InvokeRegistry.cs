/*
 * Static helpers that write a string value to, or delete a key from, the 64-bit view of
 * HKEY_LOCAL_MACHINE. They take paths without the hive prefix. Any exception is logged and
 * returned as false, and the opened keys are closed in every case.
 */
using Microsoft.Win32;
using System;
using System.IO;



namespace BootstrapperUX.Models
{
    public class InvokeRegistry
    {
		public static bool RegistryWriteValue(string key, string name, string value)
		{
			bool Result=false;
			RegistryKey regkey = null;
			RegistryKey subKey = null;

			try
			{
				regkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				// Creates the key path if it is absent. The string value is stored as REG_SZ.
				subKey = regkey.CreateSubKey(key, true);

				subKey.SetValue(name, value);
				Result=true;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Result = false;
			}
			finally
			{
				if (subKey != null)
					subKey.Close();

				if (regkey != null)
					regkey.Close();
			}

			return Result;
		}
		public static bool RegistryDeleteKey(string key)
		{
			bool Result=false;
			RegistryKey regkey = null;
			RegistryKey subKey = null;

			try
			{
				regkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				// Example: "SOFTWARE\A\B" opens "SOFTWARE\A" and deletes "B". A missing parent
				// gives a null subKey, and that exception is caught. DeleteSubKey also throws when
				// B has subkeys or does not exist.
				subKey = regkey.OpenSubKey(Path.GetDirectoryName(key), true);

				subKey.DeleteSubKey(Path.GetFileName(key));
				Result=true;
			}
			catch (Exception ex)
			{
				Log.Error(ex);
				Result = false;
			}
			finally
			{
				if (subKey != null)
					subKey.Close();

				if (regkey != null)
					regkey.Close();
			}

			return Result;
		}

    }
}
