/*
 * Signs a text, the first argument or a default, with a fresh self-signed RSA certificate through
 * the two signer interfaces. Each signature is checked with the certificate's public key. The
 * program then prints the placeholder key object's fields, and the CryptographicException message
 * SignData gives for a certificate without a private key.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security.Certificates;

// A caller of the BouncyCastle helpers (002 and 008): makes a key pair and certificate, signs through
// both external-signer interfaces and checks each signature with the certificate's public key.
var data = Encoding.UTF8.GetBytes(args.Length > 0 ? args[0] : "some text");
var sha256 = new Oid("2.16.840.1.101.3.4.2.1");
using var rsa = RSA.Create(2048);
using var certificate = new CertificateRequest("CN=example", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));

IExternalSigner signer = new CertificateSigner(certificate);
IExternalSignature signature = new CertificateSigner(certificate);
// Both interfaces reach the same DigitalCertificate.SignData call, so the two signatures are
// checked the same way: PKCS#1 v1.5 over SHA-256.
foreach (var signed in new[] { signer.ApplySignature(data, sha256), signature.ApplySignature(data, sha256) })
{
    var valid = certificate.GetRSAPublicKey().VerifyData(data, signed, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    // Prints only the first 24 Base64 characters; a 2048-bit signature is 344.
    Console.WriteLine($"signature {Convert.ToBase64String(signed)[..24]}... verifies: {valid}");
}

var placeholder = new RsaKeyParametersPlaceholder(certificate);
Console.WriteLine($"placeholder private={placeholder.IsPrivate} certificate={placeholder.X509Certificate2.Subject}");

try
{
    // Loading from RawData rebuilds the certificate from its DER bytes alone, so the copy has no
    // private key. Only CryptographicException is caught.
    DigitalCertificate.SignData(data, X509CertificateLoader.LoadCertificate(certificate.RawData), sha256);
}
catch (CryptographicException e)
{
    Console.WriteLine($"without private key: {e.Message}");
}

/// <summary>
/// One method satisfies both interfaces because they declare the same ApplySignature signature.
/// </summary>
class CertificateSigner : IExternalSigner, IExternalSignature
{
    private readonly X509Certificate2 certificate;
    public CertificateSigner(X509Certificate2 certificate) { this.certificate = certificate; }
    public byte[] ApplySignature(byte[] data, Oid oid) => DigitalCertificate.SignData(data, certificate, oid);
}
