using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace MelsaLia.Tests
{
    // Each test runs the BA as the README starts it: the Burn stand-in loads it from a bundle folder.
    public class BootstrapperTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string m_key = @"SOFTWARE\MelsaLiaTest" + Guid.NewGuid().ToString("N");

        public BootstrapperTests()
        {
            Directory.CreateDirectory(m_folder);
            foreach (string file in new[] { "MelsaLia.dll", "BootstrapperCore.dll", "BootstrapperCore.config", "BootstrapperApplicationData.xml" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(m_folder, file));
            }
            WriteMup(@"HKEY_LOCAL_MACHINE\" + m_key);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(m_key, false);
            Directory.Delete(m_folder, true);
        }

        private string MupPath { get { return Path.Combine(m_folder, "mup.xml"); } }

        private string LogText { get { return File.ReadAllText(Path.Combine(m_folder, "Bundle.log")); } }

        private void WriteMup(string key)
        {
            File.WriteAllText(MupPath, "<MUPDefinition xmlns=\"http://schemas.torritix.com/openmanage/cm/2/0/mupdefinition.xsd\"><inventorymetadata><fullpackageidentifier><registrykeys><registrykey>"
                + "<name>" + key + @"\Version</name><displayName>" + key + @"\DisplayName</displayName></registrykey></registrykeys></fullpackageidentifier></inventorymetadata></MUPDefinition>");
        }

        private int Run(params string[] args)
        {
            return Burn.Program.Main(new[] { m_folder, "WixBundleVersion=1.2.3.4", "Pre_Install_InstallCommand=setup.exe /s" }.Concat(args).ToArray());
        }

        [Fact]
        public void InstallPlansThePackagesAndWritesTheMupKey()
        {
            Assert.Equal(0, Run());
            string log = LogText;
            Assert.Contains("'Pre_Install_InstallCommand' to value 'setup.exe /s -a \"" + MupPath + "\"'", log);
            Assert.Contains("'TorritixRegKey' to value '" + Path.GetDirectoryName(m_key + @"\Version") + "'", log);
            Assert.Contains("'TorritixName' to value 'Version'", log);
            Assert.Contains("'TorritixNameValue' to value '1.2.3.4'", log);
            Assert.Contains("'TorritixDisplayName' to value 'DisplayName'", log);
            Assert.Contains("'TorritixDisplayNameValue' to value 'Torritix Update Package'", log);
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(m_key))
            {
                Assert.Equal("1.2.3.4", key.GetValue("Version"));
                Assert.Equal("Torritix Update Package", key.GetValue("DisplayName"));
            }
        }

        [Fact]
        public void UninstallDeletesTheMupKey()
        {
            Assert.Equal(0, Run());
            Assert.Equal(0, Run("/uninstall"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(m_key));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<MUPDefinition>")]
        public void MissingOrBrokenMupEndsTheRunBeforeDetect(string mup)
        {
            File.Delete(MupPath);
            if (mup != null)
            {
                File.WriteAllText(MupPath, mup);
            }
            Assert.Equal(1603, Run());
            Assert.Contains("Fatal error during installation.", LogText);
            Assert.DoesNotContain("Planned package", LogText);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void HookThatDoesNotValidateRefusesTheLaunch(bool hookExists)
        {
            if (hookExists)
            {
                File.WriteAllText(Path.Combine(m_folder, "hook.dll"), "MZ");
            }
            Assert.Equal(1603, Run("PreInstallHookDLL=hook.dll"));
            Assert.Equal(hookExists, LogText.Contains("Verifying PreInstallHook signature"));
            Assert.DoesNotContain("Planned package", LogText);
        }

        [Fact]
        public void KeyOutsideLocalMachineIsSkipped()
        {
            WriteMup(@"HKEY_CURRENT_USER\" + m_key);
            Assert.Equal(0, Run());
            Assert.Contains("doesn't contain HKEY_LOCAL_MACHINE", LogText);
            Assert.DoesNotContain("TorritixRegKey", LogText);
            Assert.Null(Registry.LocalMachine.OpenSubKey(@"HKEY_CURRENT_USER\" + m_key));
        }
    }
}
