using System;
using System.Security.Cryptography;

namespace iBetterChargeWin.Updates
{
    /// <summary>
    /// The RSA public key (in .NET's XML key format) that updates are signed against.
    /// </summary>
    public abstract class PublicKeyProviderBase
    {
        public abstract string PublicKeyString { get; }

        /// <summary>
        /// True only when signature is the RSA (SHA-256, PKCS #1) signature of data under this key.
        /// A key or signature that cannot be read verifies nothing.
        /// </summary>
        public bool Verify(byte[] data, byte[] signature)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.FromXmlString(this.PublicKeyString);
                    return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
