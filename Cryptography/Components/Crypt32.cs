/*
 * P/Invoke declarations for Windows crypt32 and advapi32. Together they turn an encoded
 * certificate into a certificate context, import its public key into a cryptographic provider, and
 * export that key as a blob. Each context, key and provider handle obtained this way is freed by
 * its matching free, destroy or release call.
 */
using System;
using System.Runtime.InteropServices;

namespace Cryptography.Components
{
    /// <summary>
    /// The crypt32 and advapi32 functions that GetPublicKeyFromX509Certificate calls (Windows only).
    /// </summary>
    internal static class Crypt32
    {
        /// <summary>
        /// Encoding type passed to CertCreateCertificateContext and CryptImportPublicKeyInfo; it is
        /// the OR of the PKCS #7 and X.509 ASN encoding flags.
        /// </summary>
        public const uint PKCS_7_OR_X509 = 0x00010001;

        /// <summary>
        /// Returns IntPtr.Zero on failure; SetLastError lets Marshal.GetLastWin32Error read the
        /// cause afterwards.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern IntPtr CertCreateCertificateContext(uint dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CertFreeCertificateContext(IntPtr pCertContext);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("crypt32.dll", SetLastError = true)]
        public static extern bool CryptImportPublicKeyInfo(IntPtr hCryptProv, uint dwCertEncodingType, IntPtr pInfo, ref IntPtr phKey);

        /// <summary>
        /// Called with pbData zero, it only writes the needed size to pdwDataLen; a second call
        /// with a buffer of that size receives the blob.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptExportKey(IntPtr hKey, IntPtr hExpKey, uint dwBlobType, uint dwFlags, IntPtr pbData, ref uint pdwDataLen);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);
    }
}
