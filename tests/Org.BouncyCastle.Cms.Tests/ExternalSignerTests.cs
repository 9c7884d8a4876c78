/*
 * Checks IExternalSigner through an adapter that passes the message and hash OID to
 * DigitalCertificate.SignData, along with a self-signed certificate holding its private key. The
 * resulting signature must verify under PKCS#1 v1.5 with the RSA key the certificate was made
 * from.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security.Certificates;
using Xunit;

namespace Org.BouncyCastle.Cms.Tests
{
    public class ExternalSignerTests
    {
        private class CertificateSigner : IExternalSigner
        {
            private readonly X509Certificate2 certificate;
            public CertificateSigner(X509Certificate2 certificate) { this.certificate = certificate; }
            public byte[] ApplySignature(byte[] message, Oid hashAlgorithm) => DigitalCertificate.SignData(message, certificate, hashAlgorithm);
        }

        [Fact]
        public void ExternalSigner_SignsWithTheCertificateKey()
        {
            using var rsa = RSA.Create(2048);
            // Valid from a day ago to a day ahead, so the current time always falls inside the
            // certificate's validity.
            using var certificate = new CertificateRequest("CN=signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
                .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            var message = new byte[] { 7, 8, 9 };

            IExternalSigner signer = new CertificateSigner(certificate);
            // 2.16.840.1.101.3.4.2.1 is the SHA-256 OID, matching the hash used to verify.
            var signature = signer.ApplySignature(message, new Oid("2.16.840.1.101.3.4.2.1"));

            Assert.True(rsa.VerifyData(message, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }
    }
}
