/*
 * Serializable container for an expiry date, RSA key parameters and a certificate-number string.
 * The constructor pre-sizes every parameter array with zero bytes.
 */
using System;
using System.Security.Cryptography;

namespace Cryptography.Entities
{
    [Serializable]
    public class PrivateKeyConfigurationEntity
    {
        DateTime _dateOfExpire;
        RSAParameters _rsaParam;
        string _noCertificate;

        public PrivateKeyConfigurationEntity()
        {
            _dateOfExpire = DateTime.MinValue;
            _rsaParam = new RSAParameters();

            // 128 bytes suits a 1024-bit modulus; P, Q, DP, DQ and InverseQ take half that, 64
            // bytes each.
            _rsaParam.Modulus = new byte[128];
            _rsaParam.Exponent = new byte[3];
            _rsaParam.D = new byte[128];
            _rsaParam.P = new byte[64];
            _rsaParam.Q = new byte[64];
            _rsaParam.DP = new byte[64];
            _rsaParam.DQ = new byte[64];
            _rsaParam.InverseQ = new byte[64];

            _noCertificate = String.Empty;
        }

        public DateTime DateOfExpire
        {
            get { return _dateOfExpire; }
            set { _dateOfExpire = value; }
        }

        public RSAParameters RsaParam
        {
            // RSAParameters is a struct, so this returns a copy, though its arrays are the same
            // instances.
            get { return _rsaParam; }
            set { _rsaParam = value; }
        }

        public string NoCertificate
        {
            get { return _noCertificate; }
            set { _noCertificate = value; }
        }
    }
}
