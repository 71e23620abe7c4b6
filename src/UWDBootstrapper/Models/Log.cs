using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BootstrapperUX.Models
{
    public static class Log
    {
        internal static Engine Engine;

        public static void Message(string message)
        {
            Engine.Log(LogLevel.Standard, message);
        }

        public static void Error(string message)
        {
            Engine.Log(LogLevel.Error, message);
        }

        public static void Error(Exception ex)
        {
            Error(ex.ToString());
        }
    }
}
