using System.Security.Cryptography;

namespace Org.BouncyCastle.Cms
{
    /// <summary>Interface providing a pre-calculated hash in a signature</summary>
    public interface IExternalSigner
    {
        /// <summary>Apply the encryption with the private key pre-calculated hash.</summary>
        /// <param name="message">The message to be signed.</param>
        /// <param name="hashAlgorithm">The hash algorithm OID that the message was hashed with.</param>
        /// <returns>The ASN.1 encoded object representing the signature block.</returns>
        byte[] ApplySignature(byte[] message, Oid hashAlgorithm);
    }
}
