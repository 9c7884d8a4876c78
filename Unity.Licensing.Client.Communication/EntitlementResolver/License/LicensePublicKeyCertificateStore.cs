using System.Security.Cryptography.X509Certificates;

namespace Unity.Licensing.EntitlementResolver.License;

public interface ILicensePublicKeyCertificateStore
{
    X509Certificate2 UnityPublicCertificate { get; }
}

/// <summary>
/// The certificate that signs licenses is not part of this code and none may be made or
/// configured, so this store holds none and every license signature check fails.
/// </summary>
public class LicensePublicKeyCertificateStore : ILicensePublicKeyCertificateStore
{
    public X509Certificate2 UnityPublicCertificate => null;
}
