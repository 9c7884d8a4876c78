/*
 * Tests DigitalCertificate.SignData both through an IExternalSignature adapter and directly. A
 * signature from a self-signed 2048-bit RSA certificate must verify for its own data and fail for
 * other data, and a certificate loaded without its private key must throw. The last test shows
 * that RsaKeyParametersPlaceholder reports itself as a private key and holds the very certificate
 * it was given.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security.Certificates;
using Xunit;

namespace Org.BouncyCastle.Tests
{
    public class DigitalCertificateTests
    {
        private static readonly Oid Sha256 = new Oid("2.16.840.1.101.3.4.2.1");

        internal static X509Certificate2 MakeCertificate()
        {
            // Each call makes a new key pair and a certificate valid from a day ago to a day
            // ahead.
            using var rsa = RSA.Create(2048);
            var request = new CertificateRequest("CN=signer", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        }

        private class CertificateSignature : IExternalSignature
        {
            private readonly X509Certificate2 certificate;
            public CertificateSignature(X509Certificate2 certificate) { this.certificate = certificate; }
            public byte[] ApplySignature(byte[] data, Oid oid) => DigitalCertificate.SignData(data, certificate, oid);
        }

        [Fact]
        public void SignData_ThroughAnExternalSignature_VerifiesWithThePublicKey()
        {
            using var certificate = MakeCertificate();
            var data = new byte[] { 1, 2, 3, 4, 5 };

            var signature = new CertificateSignature(certificate).ApplySignature(data, Sha256);

            Assert.True(certificate.GetRSAPublicKey().VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            // The same signature must not verify for different data.
            Assert.False(certificate.GetRSAPublicKey().VerifyData(new byte[] { 9 }, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void SignData_WithoutPrivateKey_Throws()
        {
            using var certificate = MakeCertificate();
            // Loading from RawData gives a copy with the public key only, so SignData has no
            // private key to use.
            using var publicOnly = X509CertificateLoader.LoadCertificate(certificate.RawData);

            var error = Assert.Throws<CryptographicException>(() => DigitalCertificate.SignData(new byte[] { 1 }, publicOnly, Sha256));
            Assert.Equal("The private key for this certificate was not found.", error.Message);
        }

        [Fact]
        public void RsaKeyParametersPlaceholder_IsAPrivateKeyCarryingTheCertificate()
        {
            using var certificate = MakeCertificate();

            Org.BouncyCastle.Crypto.AsymmetricKeyParameter key = new RsaKeyParametersPlaceholder(certificate);

            Assert.True(key.IsPrivate);
            // Assert.Same requires the very instance passed in, not a copy.
            Assert.Same(certificate, ((RsaKeyParametersPlaceholder)key).X509Certificate2);
        }
    }
}
