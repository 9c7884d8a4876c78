using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace Unity.Licensing.EntitlementResolver.License;

/// <summary>
/// A license file is XML whose root holds a &lt;Signature&gt;: base64 RSA/SHA-256 over the root
/// without that element. It is checked with the public certificate.
/// </summary>
public static class LicenseSignature
{
    public static void Verify(XElement root, X509Certificate2 certificate)
    {
        var signature = root.Element("Signature") ?? throw new InvalidDataException("The license has no signature.");
        if (certificate == null)
        {
            throw new CryptographicException("No public certificate is available to check the license signature.");
        }

        var signed = new XElement(root);
        signed.Element("Signature")!.Remove();
        using var rsa = certificate.GetRSAPublicKey() ?? throw new CryptographicException("The certificate holds no RSA key.");
        if (!rsa.VerifyData(Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting)),
                Convert.FromBase64String(signature.Value.Trim()), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
        {
            throw new CryptographicException("The license signature is not valid.");
        }
    }
}
