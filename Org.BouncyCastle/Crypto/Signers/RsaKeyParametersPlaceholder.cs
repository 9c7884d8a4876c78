/*
 * Holds an X509Certificate2 inside a private RsaKeyParameters whose modulus and exponent are both
 * one, so it can be passed wherever RsaKeyParameters is accepted.
 */
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;

namespace Org.BouncyCastle.Crypto.Signers
{
    public class RsaKeyParametersPlaceholder : RsaKeyParameters
    {
        /// <summary>
        /// A public, writable field that the constructor sets from its argument.
        /// </summary>
        public X509Certificate2 X509Certificate2;

        public RsaKeyParametersPlaceholder(X509Certificate2 x509Certificate2) : base(true, BigInteger.One, BigInteger.One)
        {
            X509Certificate2 = x509Certificate2;
        }
    }
}
