/*
 * Bundle model that adds a pre-install machine check through a native hook DLL and loads MUP
 * registry settings. It wires in the custom plan and apply handlers. EvaluateLaunchConditions runs
 * the hook check before the base checks, unless FCode is set. The check verifies the DLL's
 * embedded signature, loads it, calls its exported ValidateMachine function with the iProData.ini
 * path and a log path, and then frees it. LoadConfiguration parses the MUP file into MupSettings,
 * which both handlers read later.
 */
using CommonUtils.OsCommandLine;
using MelsaLia.Models;
using MelsaLia.Models.InstallerEventHandlers;
using System;
using System.Runtime.InteropServices;
using System.IO;

using BootstrapperUX;
using BootstrapperUX.Models;
using Torritix_CommonUtils;
using Torritix_CommonUtils.Security;

namespace TorsaZo.Models
{
    public class TorritixUWDInstallBundle : UWDInstallBundle
    {
        public const string TORRITIX_REGISTRY_MANAGER_PACKAGE = "TorritixRegistryManager";
        public const string IPRODATA = "iProData.ini";
        public MupSettings MupSettings { get; set; }

        public TorritixUWDInstallBundle(UWDBootstrapper bootstrapper, CommandLineParser cmdParser)
            : base(bootstrapper, cmdParser)
        {
            // These entries replace the base handlers for these keys, so planning and apply use
            // the subclasses.
            m_installEventHandlers["InstallPlan"] = new TorritixInstallPlan(this);
            m_installEventHandlers["InstallApply"] = new TorritixInstallApply(this);
        }

        /// <summary>
        /// Returns true when the hook is not configured or the bundle is already installed. On
        /// failure it sets ReturnCode, ResultMessage and Result = EXIT_APP and returns false.
        /// </summary>
        private bool PreInstallHookValidation()
        {
            try
            {
                Log.Message("PreInstallHookValidation()");
                string phookdll = BundleSettings.PreInstallHookDLL;
                string iProData = IPRODATA;
                // Both file names are taken relative to the bundle's startup folder.
                if (phookdll != null && phookdll.Length > 0 && !IsInstalled)
                {
                    phookdll = phookdll.Trim();
                    iProData = iProData.Trim();

                    phookdll = Path.Combine(BundlePaths.StartupPath, phookdll);
                    iProData = Path.Combine(BundlePaths.StartupPath, iProData);

                    Log.Message("phookdll = " + phookdll);
                    Log.Message("iProData = " + iProData);
                    if (!File.Exists(phookdll))
                    {
                        throw new Exception("DLL \"" + phookdll + "\" doesn't exist");
                    }

                    Log.Message("Verifying PreInstallHook signature");
                    // The DLL is loaded only after its embedded signature check returns Success.
                    WinVerifyTrustResult wintrust = WinTrust.VerifyEmbeddedSignature(phookdll);
                    if (wintrust != WinVerifyTrustResult.Success)
                    {
                        throw new Exception(string.Format("Couldn't verify the signature of \"{0}\", WinVerifyTrustResult = {1}", phookdll, wintrust));
                    }

                    Log.Message("Loading DLL \"" + phookdll + "\"");
                    IntPtr hModule = Win32Api.LoadLibrary(phookdll);
                    if (hModule == IntPtr.Zero)
                    {
                        throw new Exception("Failed to load DLL");
                    }
                    Log.Message("DLL was loaded");

                    // Any exception from the native call or the export lookup goes to the catch
                    // below.
                    bool isMachineValidated = ValidateMachine(hModule, iProData);

                    Win32Api.FreeLibrary(hModule);

                    if (!isMachineValidated)
                    {
                        // A machine that fails validation gets a different code and message
                        // (Error_1625) than a general error (Error_1603).
                        ReturnCode = ReturnCode.FILE_SIG_VERIFICATION_ERROR;
                        ResultMessage = GetLocalizedString("Error_1625");
                        Log.Error(string.Format("Forcing ReturnCode to {0} due to OEM DLL block.", ReturnCode));
                        Result = InstallBundleResult.EXIT_APP;
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                // Covers a missing DLL, a bad signature, a load failure and a missing export.
                ReturnCode = ReturnCode.FAILED;
                ResultMessage = GetLocalizedString("Error_1603");
                Log.Error(ex);
                Result = InstallBundleResult.EXIT_APP;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Managed signature of the DLL export: two wide-string paths and a by-reference flag, with
        /// a uint status where 0 means success. By default the bool is marshaled as a 4-byte Win32
        /// BOOL.
        /// </summary>
        private delegate uint PreInstallHook([In][MarshalAs(UnmanagedType.LPWStr)] string iProDataPath, [In][MarshalAs(UnmanagedType.LPWStr)] string logFilePath, ref bool isMachineValidated);

        private bool ValidateMachine(IntPtr pHookLib, string iProData)
        {
            Log.Message(string.Format("ValidateMachine({0}, {1})", pHookLib, iProData));
            bool isMachineValidated = false;

            // A missing export throws instead of returning false, so the caller reports
            // Error_1603, not Error_1625.
            IntPtr pValidateMachine = Win32Api.GetProcAddress(pHookLib, "ValidateMachine");
            if (pValidateMachine != IntPtr.Zero)
            {
                Log.Message("Validating machine...");

                uint brv;
                bool isValidated = false;

                var logPath = Engine.StringVariables["WixBundleLog"];
                var pos = logPath.LastIndexOf(".");
                // Example: a WixBundleLog of "C:\l\setup.log" gives
                // "C:\l\setup_PreInstallHook.log". With no dot, the suffix is simply appended.
                if (pos != -1) logPath = logPath.Substring(0, pos) + "_PreInstallHook.log"; else logPath += "_PreInstallHook.log";
                brv =
                ((PreInstallHook)
                Marshal.GetDelegateForFunctionPointer(pValidateMachine,
                    typeof(PreInstallHook))).Invoke(iProData, logPath, ref isValidated);
                Log.Message(string.Format("brv = {0}", brv));
                Log.Message(string.Format("isMachineValidated = {0}", isValidated));

                // Both a zero status and a true flag are needed. Either one alone leaves the
                // result false.
                if (brv == 0 && isValidated == true)
                {
                    isMachineValidated = true;
                }
            }
            else
            {
                throw new Exception(string.Format("Failed to find ValidateMachine function, pValidateMachine = {0}", pValidateMachine));
            }

            return isMachineValidated;
        }

        public override bool EvaluateLaunchConditions()
        {
            // When FCode is true the hook check is skipped entirely.
            if (!FCode)
            {
                if (!PreInstallHookValidation())
                {
                    return false;
                }
            }
            return base.EvaluateLaunchConditions();
        }

        public override void LoadConfiguration()
        {
            base.LoadConfiguration();
            try
            {
                MupSettings = new MupSettings(this);
                // ParseMup has already set ResultMessage on failure, so only the result and return
                // code are set here.
                if (!MupSettings.ParseMup(BundlePaths.MupPath))
                {
                    Result = InstallBundleResult.EXIT_APP;
                    ReturnCode = ReturnCode.FAILED;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ResultMessage = GetLocalizedString("Error_1603");
                Result = InstallBundleResult.EXIT_APP;
                ReturnCode = ReturnCode.FAILED;
            }
        }


    }
}
