using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TelraLia.Pub.Utils.Win32
{
    /// <summary>
    /// Win32 CryptoAPI(advapi32.dll)的声明, 只包含插件用到的函数和常量(wincrypt.h).
    /// 失败时用 Marshal.GetLastWin32Error() 取系统错误码.
    /// </summary>
    public static class Crypt32
    {
        /// <summary>
        /// The CryptoAPI functions below are exported by advapi32.dll.
        /// </summary>
        private const string ADVAPI32 = "advapi32.dll";

        public const uint PROV_RSA_FULL = 1;
        public const uint CRYPT_MACHINE_KEYSET = 0x20;
        public const uint CRYPT_SILENT = 0x40;
        public const uint PP_ENUMCONTAINERS = 2;
        public const uint PP_SIGNATURE_PIN = 33;
        /// <summary>
        /// Enumeration flags: CRYPT_FIRST on the first CryptGetProvParam call, CRYPT_NEXT after.
        /// The enumeration ends with a failure and ERROR_NO_MORE_ITEMS.
        /// </summary>
        public const int CRYPT_FIRST = 1;
        public const int CRYPT_NEXT = 2;
        public const uint AT_SIGNATURE = 2;
        public const uint KP_CERTIFICATE = 26;
        public const uint CALG_SHA1 = 0x8004;

        /// <summary>
        /// The ANSI entry point is named explicitly, so container and provider names are marshalled
        /// in the system code page.
        /// </summary>
        [DllImport(ADVAPI32, EntryPoint = "CryptAcquireContextA", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool CryptAcquireContext(out IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        /// <summary>
        /// pdwDataLen is in/out, in bytes; the StringBuilder capacity has to cover the value passed
        /// in.
        /// </summary>
        [DllImport(ADVAPI32, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool CryptGetProvParam(IntPtr hProv, uint dwParam, StringBuilder pbData, ref uint pdwDataLen, int dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptSetProvParam(IntPtr hProv, uint dwParam, byte[] pbData, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptGetUserKey(IntPtr hProv, uint dwKeySpec, out IntPtr phUserKey);

        /// <summary>
        /// Passing a null pbData returns the needed length in pdwDataLen; call again with a buffer
        /// of that size.
        /// </summary>
        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptGetKeyParam(IntPtr hKey, uint dwParam, byte[] pbData, ref uint pdwDataLen, uint dwFlags);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, uint Algid, IntPtr hKey, uint dwFlags, out IntPtr phHash);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dwDataLen, uint dwFlags);

        /// <summary>
        /// sDescription is an IntPtr so IntPtr.Zero can be passed. pdwSigLen follows the same
        /// length-query pattern.
        /// </summary>
        [DllImport(ADVAPI32, EntryPoint = "CryptSignHashA", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool CryptSignHash(IntPtr hHash, uint dwKeySpec, IntPtr sDescription, uint dwFlags, byte[] pbSignature, ref uint pdwSigLen);

        /// <summary>
        /// Hashes from CryptCreateHash and keys from CryptGetUserKey must be destroyed before their
        /// context is released.
        /// </summary>
        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);

        /// <summary>
        /// dwFlags must be 0.
        /// </summary>
        [DllImport(ADVAPI32, SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
    }
}
