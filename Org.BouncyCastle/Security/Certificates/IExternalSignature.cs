/*
 * Declares a one-method contract that maps data bytes and an Oid to bytes.
 */
using System.Security.Cryptography;

namespace Org.BouncyCastle.Security.Certificates
{
    public interface IExternalSignature
    {
        byte[] ApplySignature(byte[] data, Oid oid);
    }
}
