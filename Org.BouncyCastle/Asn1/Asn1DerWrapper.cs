/*
 * Snapshots another ASN.1 object's DER bytes at construction, then writes them unchanged and
 * compares or hashes by them.
 */
using Org.BouncyCastle.Utilities;

namespace Org.BouncyCastle.Asn1
{
    public class Asn1DerWrapper
         : Asn1Object
    {
        public byte[] Encoded;

        public Asn1DerWrapper(Asn1Encodable inner)
        {
            // Encoding happens once here, so later changes to inner never reach the output.
            this.Encoded = inner.GetDerEncoded();
        }

        internal override void
            Encode(
                DerOutputStream derOut)
        {
            // No tag or length is added, because the stored bytes are already a complete encoding.
            derOut.Write(Encoded, 0, Encoded.Length);
        }

        protected override bool Asn1Equals(Asn1Object asn1Object)
        {
            Asn1DerWrapper other = asn1Object as Asn1DerWrapper;
            return other != null && Arrays.AreEqual(Encoded, other.Encoded);
        }

        protected override int Asn1GetHashCode()
        {
            return Arrays.GetHashCode(Encoded);
        }
    }
}
