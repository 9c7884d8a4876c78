/*
 * Checks that Certificates.Collection builds the client certificate, with its private key, from
 * the two PEM files named in Settings.Default. Each test gets its own temporary directory. Reset
 * clears the static _collection field through reflection and rewrites both settings, so no test
 * sees a collection built from another test's files. The theory writes a freshly generated
 * self-signed RSA certificate and its key in PKCS#1 or PKCS#8 PEM form and expects one certificate
 * that has a private key. With both settings empty, the collection is expected to be empty.
 */
using System;
using System.IO;
using System.Reflection;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Resto.Front.Api.LorreTra.Properties;
using Xunit;

namespace Resto.Front.Api.LorreTra.Tests
{
    /// <summary>
    /// Sharing the "LorreTra" collection with PaymentProcessorTests stops xUnit from running the
    /// two classes in parallel, since both write the same static Settings.Default.
    /// </summary>
    [Collection("LorreTra")]
    public class CertificatesTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, and the GUID gives each instance a
        /// directory of its own.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lorretra-" + Guid.NewGuid().ToString("N"));

        public CertificatesTests()
        {
            Directory.CreateDirectory(_dir);
            // Clearing state here keeps a certificate cached or configured by an earlier test from
            // leaking into this one.
            Reset("");
        }

        public void Dispose()
        {
            Reset("");
            // Reset runs first so the settings stop naming files in this directory before the
            // recursive delete removes them.
            Directory.Delete(_dir, true);
        }

        private static void Reset(string certificate, string key = "")
        {
            // Setting the private static field to null through reflection drops whatever
            // collection an earlier access stored.
            typeof(Certificates).GetField("_collection", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Settings.Default["client_certificate"] = certificate;
            Settings.Default["client_certificate_key"] = key;
        }

        private static void WritePem(string path, object value)
        {
            // Disposing the writer flushes the PEM text to disk before the test reads the file or
            // hands its path to Certificates.
            using (var writer = new StreamWriter(path))
                new PemWriter(writer).WriteObject(value);
        }

        [Theory]
        [InlineData(false, "RSA PRIVATE KEY")]
        [InlineData(true, "PRIVATE KEY")]
        public void Collection_BuildsCertificateWithPrivateKey(bool pkcs8, string pemKind)
        {
            var generator = new RsaKeyPairGenerator();
            // The keys are 1024-bit, so the modulus takes 128 bytes and each prime about 64 bytes.
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            // Mono drops the private key of a certificate whose private exponent is shorter than the modulus,
            // or whose DP, DQ or QInv is shorter than a prime.
            AsymmetricCipherKeyPair keys;
            RsaPrivateCrtKeyParameters key;
            // A key is regenerated until the exponent has more than 1016 bits and DP, DQ and QInv
            // more than 504. For example, a 1016-bit exponent encodes in 127 bytes, one less than
            // the 128-byte modulus, so that key is rejected.
            do key = (RsaPrivateCrtKeyParameters)(keys = generator.GenerateKeyPair()).Private;
            while (key.Exponent.BitLength <= 1016 || key.DP.BitLength <= 504 || key.DQ.BitLength <= 504 || key.QInv.BitLength <= 504);
            var certGenerator = new X509V3CertificateGenerator();
            var name = new X509Name("CN=lorretra-client");
            // Issuer and subject share one name, and the key pair signs its own certificate, so it
            // is self-signed with serial number 1.
            certGenerator.SetSerialNumber(BigInteger.One);
            certGenerator.SetIssuerDN(name);
            certGenerator.SetSubjectDN(name);
            // A validity window of one day either side of now keeps clock differences from making
            // the certificate not yet valid or already expired.
            certGenerator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certGenerator.SetPublicKey(keys.Public);
            var cert = certGenerator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private));
            var crt = Path.Combine(_dir, "client.crt");
            var pem = Path.Combine(_dir, "client.pem");
            WritePem(crt, cert);
            // Wrapping the key in Pkcs8Generator makes PemWriter emit a PKCS#8 block. The bare key
            // parameters produce the PKCS#1 form.
            WritePem(pem, pkcs8 ? (object)new Pkcs8Generator(keys.Private) : keys.Private);
            // Confirms the key file really has the PEM kind this case is meant to cover, so the
            // two theory rows test different parsers.
            Assert.Contains("BEGIN " + pemKind + "-----", File.ReadAllText(pem));
            // The settings point at the files only after both are written, and _collection is
            // cleared again, so the next access reads them.
            Reset(crt, pem);

            var collection = Certificates.Collection;

            Assert.Single(collection);
            Assert.Equal("CN=lorretra-client", collection[0].Subject);
            Assert.True(collection[0].HasPrivateKey);
        }

        [Fact]
        public void Collection_IsEmptyWithoutCertificate()
        {
            // The constructor's Reset("") left both settings empty, so the collection is expected
            // to contain nothing.
            Assert.Empty(Certificates.Collection);
        }
    }
}
