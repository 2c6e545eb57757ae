/*
 * Checks a downloaded installer's Authenticode signature by calling WinVerifyTrust with the
 * generic verify policy and no UI. The file path is marshaled into an unmanaged WINTRUST_FILE_INFO
 * block that the WINTRUST_DATA points to, and that block is freed whatever the outcome.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SDKDownloader
{
    /// <summary>
    /// 安装程序签名校验
    /// </summary>
    public static class InstallerSignature
    {
        // WINTRUST_ACTION_GENERIC_VERIFY_V2: the Authenticode policy.
        private static readonly Guid GenericVerifyV2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Mirrors WINTRUST_FILE_INFO; cbStruct is its own marshaled size, which the API uses to
        /// tell the layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class TrustFileInfo
        {
            public int cbStruct = Marshal.SizeOf(typeof(TrustFileInfo));
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Mirrors WINTRUST_DATA; being a class, it is passed to the API as a pointer to this
        /// layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class TrustData
        {
            public int cbStruct = Marshal.SizeOf(typeof(TrustData));
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice = 2; // WTD_UI_NONE
            public int fdwRevocationChecks;
            public int dwUnionChoice = 1; // WTD_CHOICE_FILE
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public string pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// LPStruct passes the Guid as a pointer to a GUID, as the native signature expects.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid action, TrustData data);

        /// <summary>
        /// Throws unless the file carries a valid Authenticode signature from a trusted publisher,
        /// so a download that was altered on its way is never run.
        /// </summary>
        public static void Verify(string path)
        {
            TrustFileInfo file = new TrustFileInfo { pcwszFilePath = path };
            // TrustData holds only a pointer to the file info, so the info is marshaled into
            // unmanaged memory by hand.
            IntPtr pFile = Marshal.AllocHGlobal(file.cbStruct);
            try
            {
                Marshal.StructureToPtr(file, pFile, false);
                int result = WinVerifyTrust(IntPtr.Zero, GenericVerifyV2, new TrustData { pFile = pFile });
                if (result != 0)
                {
                    // Any nonzero result throws; X8 prints the HRESULT as 8 hex digits, a negative
                    // value in its 32-bit two's-complement form.
                    throw new InvalidDataException(string.Format("{0} 签名无效 (0x{1:X8})", Path.GetFileName(path), result));
                }
            }
            finally
            {
                // DestroyStructure frees the path string that StructureToPtr copied out before the
                // block itself is freed.
                Marshal.DestroyStructure(pFile, typeof(TrustFileInfo));
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
