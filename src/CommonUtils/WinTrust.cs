using System;
using System.Runtime.InteropServices;

namespace Torritix_CommonUtils.Security
{
    public enum WinVerifyTrustResult : uint
    {
        Success = 0
    }

    public static class WinTrust
    {
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const uint WTD_UI_NONE = 2;
        private const uint WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class WinTrustFileInfo
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
            public string FilePath;
            public IntPtr File;
            public IntPtr KnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private class WinTrustData
        {
            public uint StructSize = (uint)Marshal.SizeOf(typeof(WinTrustData));
            public IntPtr PolicyCallbackData;
            public IntPtr SIPClientData;
            public uint UIChoice = WTD_UI_NONE;
            public uint RevocationChecks;
            public uint UnionChoice = WTD_CHOICE_FILE;
            public IntPtr FileInfo;
            public uint StateAction;
            public IntPtr StateData;
            public IntPtr URLReference;
            public uint ProvFlags;
            public uint UIContext;
        }

        [DllImport("wintrust.dll", ExactSpelling = true)]
        private static extern WinVerifyTrustResult WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid actionId, WinTrustData data);

        public static WinVerifyTrustResult VerifyEmbeddedSignature(string path)
        {
            IntPtr fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WinTrustFileInfo)));
            try
            {
                Marshal.StructureToPtr(new WinTrustFileInfo { FilePath = path }, fileInfo, false);
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, new WinTrustData { FileInfo = fileInfo });
            }
            finally
            {
                Marshal.DestroyStructure(fileInfo, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(fileInfo);
            }
        }
    }
}
