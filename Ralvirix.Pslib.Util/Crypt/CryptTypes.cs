namespace Ralvirix.Pslib.Util.Crypt
{
    /// <summary>
    /// Cryptographic service provider type (CryptoAPI PROV_* values)
    /// </summary>
    public enum CRYPT_PROVIDER_TYPE : uint
    {
        /// <summary>
        /// The numbers are the CryptoAPI constants themselves. They must not be renumbered, and a
        /// new member must take the value CryptoAPI defines for it.
        /// </summary>
        PROV_RSA_FULL = 1,
        /// <summary>
        /// The CALG_AES_* algorithms need this provider type. PROV_RSA_FULL does not offer them.
        /// </summary>
        PROV_RSA_AES = 24
    }

    /// <summary>
    /// Encryption algorithm (CryptoAPI CALG_* values)
    /// </summary>
    public enum CRYPT_ALG_TYPE : uint
    {
        CALG_3DES = 0x6603,
        CALG_AES_128 = 0x660e,
        CALG_AES_192 = 0x660f,
        CALG_AES_256 = 0x6610
    }

    /// <summary>
    /// Cipher mode (CryptoAPI CRYPT_MODE_* values)
    /// </summary>
    public enum CRYPT_MODE : uint
    {
        CRYPT_MODE_CBC = 1,
        CRYPT_MODE_ECB = 2,
        CRYPT_MODE_OFB = 3,
        CRYPT_MODE_CFB = 4,
        CRYPT_MODE_CTS = 5
    }

    /// <summary>
    /// Padding mode (CryptoAPI *_PADDING values)
    /// </summary>
    public enum CRYPT_PADDING_MODE : uint
    {
        PKCS5_PADDING = 1,
        RANDOM_PADDING = 2,
        ZERO_PADDING = 3
    }

    /// <summary>
    /// Hash algorithm that derives the key from the seed (CryptoAPI CALG_* values)
    /// </summary>
    public enum HASH_TYPE : uint
    {
        /// <summary>
        /// The hash chosen here sets how the key bytes are derived from the seed.
        /// </summary>
        CALG_MD5 = 0x8003,
        CALG_SHA1 = 0x8004,
        CALG_SHA_256 = 0x800c
    }
}
