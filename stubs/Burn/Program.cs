// A stand-in for the WiX Burn engine, which is native and runs on Windows only. It loads a bundle's
// managed bootstrapper application as Burn's managed host does and serves the engine calls that this
// BA makes: variables, log, detect, plan, apply and quit. It runs no package.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Burn
{
    public class Program : MarshalByRefObject, IBootstrapperEngine
    {
        private const int E_MOREDATA = unchecked((int)0x800700EA);
        private const int E_NOTFOUND = unchecked((int)0x80070490);

        private readonly Dictionary<string, string> m_variables = new Dictionary<string, string>();
        private readonly BlockingCollection<Action> m_queue = new BlockingCollection<Action>();
        private readonly Dictionary<string, RequestState> m_plan = new Dictionary<string, RequestState>();
        private readonly string m_registration;
        private readonly string[] m_packages;
        private IBootstrapperApplication m_ba;
        private int m_exitCode;

        public Program(string folder)
        {
            XElement[] data = XDocument.Load(Path.Combine(folder, "BootstrapperApplicationData.xml")).Descendants().ToArray();
            m_packages = data.Where(e => e.Name.LocalName == "WixPackageProperties").Select(e => (string)e.Attribute("Package")).ToArray();
            m_variables["WixBundleName"] = (string)data.First(e => e.Name.LocalName == "WixBundleProperties").Attribute("DisplayName");
            m_variables["WixBundleLog"] = Path.Combine(folder, "Bundle.log");
            m_registration = Path.Combine(folder, "registered");
        }

        // Burn.exe <bundle folder> [/uninstall] [NAME=value ...] [other switches]
        public static int Main(string[] args)
        {
            string folder = Path.GetFullPath(args[0]);
            Program engine = new Program(folder);
            LaunchAction launchAction = LaunchAction.Install;
            List<string> switches = new List<string>();
            foreach (string arg in args.Skip(1))
            {
                int equals = arg.IndexOf('=');
                if (arg.Equals("/uninstall", StringComparison.OrdinalIgnoreCase))
                {
                    launchAction = LaunchAction.Uninstall;
                }
                else if (equals > 0 && arg[0] != '/' && arg[0] != '-')
                {
                    engine.m_variables[arg.Substring(0, equals)] = arg.Substring(equals + 1);
                }
                else
                {
                    switches.Add(arg);
                }
            }
            // Native Burn fills Command; GetCommandLineArgs parses wzCommandLine with shell32.
            object command = new Command();
            SetField(command, "action", launchAction);
            SetField(command, "wzCommandLine", switches.Count > 0 ? string.Join(" ", switches) : null);

            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = Path.Combine(folder, "BootstrapperCore.config") };
            AppDomain domain = AppDomain.CreateDomain("BootstrapperApplication", null, setup);
            Type factoryType = typeof(BootstrapperApplicationFactory);
            IBootstrapperApplicationFactory factory = (IBootstrapperApplicationFactory)domain.CreateInstanceAndUnwrap(factoryType.Assembly.FullName, factoryType.FullName);
            Command cmd = (Command)command;
            engine.m_ba = factory.Create(engine, ref cmd);
            engine.m_ba.OnStartup();
            foreach (Action action in engine.m_queue.GetConsumingEnumerable())
            {
                action();
            }
            engine.m_ba.OnShutdown();
            AppDomain.Unload(domain);
            Console.WriteLine("Exit code: " + engine.m_exitCode);
            return engine.m_exitCode;
        }

        private static void SetField(object command, string name, object value)
        {
            typeof(Command).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, value);
        }

        public int GetVariableString(string name, IntPtr value, ref int cch)
        {
            string text;
            if (!m_variables.TryGetValue(name, out text))
            {
                return E_NOTFOUND;
            }
            if (cch <= text.Length)
            {
                cch = text.Length + 1;
                return E_MOREDATA;
            }
            Marshal.Copy((text + "\0").ToCharArray(), 0, value, text.Length + 1);
            cch = text.Length;
            return 0;
        }

        public int GetVariableVersion(string name, out long value)
        {
            string text;
            value = m_variables.TryGetValue(name, out text) ? Engine.VersionToLong(new Version(text)) : 0;
            return text == null ? E_NOTFOUND : 0;
        }

        public void SetVariableString(string name, IntPtr value)
        {
            m_variables[name] = Marshal.PtrToStringUni(value);
            Log(LogLevel.Standard, string.Format("Setting string variable '{0}' to value '{1}'", name, m_variables[name]));
        }

        public void Log(LogLevel level, string message)
        {
            string line = string.Format("[{0}] {1}", level, message);
            lock (m_queue)
            {
                File.AppendAllText(m_variables["WixBundleLog"], line + Environment.NewLine);
                Console.WriteLine(line);
            }
        }

        // Burn answers Detect, Plan and Apply on its own thread, after they return.
        public void Detect(IntPtr hwndParent)
        {
            m_queue.Add(() =>
            {
                m_ba.OnDetectBegin(File.Exists(m_registration), m_packages.Length);
                m_ba.OnDetectComplete(0);
            });
        }

        public void Plan(LaunchAction action)
        {
            m_queue.Add(() =>
            {
                m_ba.OnPlanBegin(m_packages.Length);
                foreach (string package in m_packages)
                {
                    RequestState state = action == LaunchAction.Uninstall ? RequestState.Absent : RequestState.Present;
                    m_ba.OnPlanPackageBegin(package, ref state);
                    Log(LogLevel.Standard, string.Format("Planned package: {0}, requested: {1}", package, state));
                    m_plan[package] = state;
                }
                m_ba.OnPlanComplete(0);
            });
        }

        public void Apply(IntPtr hwndParent)
        {
            m_queue.Add(() =>
            {
                m_ba.OnApplyBegin();
                foreach (KeyValuePair<string, RequestState> package in m_plan)
                {
                    Log(LogLevel.Standard, string.Format("Applying package: {0}, state: {1}", package.Key, package.Value));
                }
                if (m_plan.Values.All(state => state == RequestState.Absent))
                {
                    File.Delete(m_registration);
                }
                else
                {
                    File.WriteAllText(m_registration, m_variables["WixBundleName"]);
                }
                m_ba.OnApplyComplete(0, ApplyRestart.None);
            });
        }

        public void Quit(int exitCode)
        {
            m_exitCode = exitCode;
            m_queue.CompleteAdding();
        }

        public void GetPackageCount(out int packages) => throw new NotImplementedException();
        public int GetVariableNumeric(string name, out long value) => throw new NotImplementedException();
        public int FormatString(string input, StringBuilder output, ref int cch) => throw new NotImplementedException();
        public int EscapeString(string input, StringBuilder output, ref int cch) => throw new NotImplementedException();
        public void EvaluateCondition(string condition, out bool result) => throw new NotImplementedException();
        public void SendEmbeddedError(int errorCode, string message, int uiHint, out int result) => throw new NotImplementedException();
        public void SendEmbeddedProgress(int progress, int overallProgress, out int result) => throw new NotImplementedException();
        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, byte[] hash, int hashSize) => throw new NotImplementedException();
        public void SetLocalSource(string packageOrContainerId, string payloadId, string path) => throw new NotImplementedException();
        public void SetDownloadSource(string packageOrContainerId, string payloadId, string url, string user, string password) => throw new NotImplementedException();
        public void SetVariableNumeric(string name, long value) => throw new NotImplementedException();
        public void SetVariableVersion(string name, long value) => throw new NotImplementedException();
        public void CloseSplashScreen() => throw new NotImplementedException();
        public int Elevate(IntPtr hwndParent) => throw new NotImplementedException();
        public void LaunchApprovedExe(IntPtr hwndParent, string approvedExeId, string arguments, int waitForInputIdleTimeout) => throw new NotImplementedException();
    }
}
