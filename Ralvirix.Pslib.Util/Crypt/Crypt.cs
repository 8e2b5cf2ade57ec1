using System;
using System.Security.Cryptography;

namespace Ralvirix.Pslib.Util.Crypt
{
    /// <summary>
    /// Class to manage encryption and decryption functionality
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// A single static lock covers both methods, so only one encryption or decryption runs in
        /// the process at a time, whatever files are involved.
        /// </summary>
        private static object lockObject = new object();

        /// <summary>
        /// Method to encrypt the file
        /// </summary>
        /// <param name="source">Source of the file to be encrypted</param>
        /// <param name="destination">Destination of the file to be encrypted</param>
        /// <param name="cryptProviderType">Encrypted Provider</param>
        /// <param name="cryptAlgType">Encryption Algorithm</param>
        /// <param name="cryptMode">Encryption Mode</param>
        /// <param name="cryptPaddingMode">Encryption Padding Mode</param>
        /// <param name="hashType">Hashing method</param>
        /// <param name="seed">Seed</param>
        /// <param name="iv">Iv</param>
        public static void EncryptingFile(string source, string destination, CRYPT_PROVIDER_TYPE cryptProviderType, CRYPT_ALG_TYPE cryptAlgType, CRYPT_MODE cryptMode, CRYPT_PADDING_MODE cryptPaddingMode, HASH_TYPE hashType, Int64 seed, Int64 iv)
        {
            // A nonzero native result is only logged with its code and never thrown, so the caller
            // gets no indication that the call failed.
            UInt32 nReturn;
            lock (lockObject)
            {
                // seed and iv are passed straight through. DecryptingFile must be given the same
                // provider, algorithm, mode, padding, hash, seed and iv that were used here.
                nReturn = CryptNativeMethods.EncryptingFile(source, destination, cryptProviderType, cryptAlgType, cryptMode, cryptPaddingMode, hashType, seed, iv);
                if (nReturn != WinError.ERROR_SUCCESS)
                {
                    Logger.Error("EncryptingFile failed. [" + nReturn + "]");
                }
            }
        }

        /// <summary>
        /// Method to decipher encrypted file
        /// </summary>
        /// <param name="source">Source of encrypted data</param>
        /// <param name="destination">Destination of the encrypted data</param>
        /// <param name="cryptProviderType">Encrypted Provider</param>
        /// <param name="cryptAlgType">Encryption Algorithm</param>
        /// <param name="cryptMode">Encryption Mode</param>
        /// <param name="cryptPaddingMode">Encryption Padding Mode</param>
        /// <param name="hashType">Hashing method</param>
        /// <param name="seed">Seed</param>
        /// <param name="iv">Iv</param>
        public static void DecryptingFile(string source, string destination, CRYPT_PROVIDER_TYPE cryptProviderType, CRYPT_ALG_TYPE cryptAlgType, CRYPT_MODE cryptMode, CRYPT_PADDING_MODE cryptPaddingMode, HASH_TYPE hashType, Int64 seed, Int64 iv)
        {
            UInt32 nReturn;
            lock (lockObject)
            {
                // Same contract as EncryptingFile: a failure is logged with the native code and
                // then swallowed.
                nReturn = CryptNativeMethods.DecryptingFile(source, destination, cryptProviderType, cryptAlgType, cryptMode, cryptPaddingMode, hashType, seed, iv);
                if (nReturn != WinError.ERROR_SUCCESS)
                {
                    Logger.Error("DecryptingFile failed. [" + nReturn + "]");
                }
            }
        }
    }
}
