using System;
using System.Runtime.InteropServices;

namespace Ralvirix.Pslib.Util.Crypt
{
    /// <summary>
    /// SLX's Bind Native Client encryption & decryption API
    /// </summary>
    class CryptNativeMethods
    {
        /// <summary>
        /// Encrypting the file
        /// </summary>
        [DllImport("Native.dll", CharSet = CharSet.Auto)]
        internal static extern UInt32 EncryptingFile(string pszSource, string pszDestination, CRYPT_PROVIDER_TYPE cryptProviderType, CRYPT_ALG_TYPE cryptAlgType, CRYPT_MODE cryptMode, CRYPT_PADDING_MODE cryptPaddingMode, HASH_TYPE hashType, Int64 llSeed, Int64 llIv);

        /// <summary>
        /// Decrypting the file
        /// </summary>
        [DllImport("Native.dll", CharSet = CharSet.Auto)]
        internal static extern UInt32 DecryptingFile(string pszSource, string pszDestination, CRYPT_PROVIDER_TYPE cryptProviderType, CRYPT_ALG_TYPE cryptAlgType, CRYPT_MODE cryptMode, CRYPT_PADDING_MODE cryptPaddingMode, HASH_TYPE hashType, Int64 llSeed, Int64 llIv);
    }

    /// <summary>
    /// Error Code class
    /// </summary>
    internal static class WinError
    {
        /// <summary>
        /// Error code
        /// </summary>
        internal static UInt32 ERROR_SUCCESS = 0x0;
    }
}
