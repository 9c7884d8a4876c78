/*
 * Wraps System.Version parsing. TryParse returns false and a null version for text that Version
 * rejects, such as "1" with no minor part. "1.0.2" is accepted.
 */
namespace Unity.Licensing.Client.Services.Helpers;

/// <summary>
/// A client's protocol version, "major.minor".
/// </summary>
public sealed class ClientVersion
{
    private readonly Version m_Version;

    private ClientVersion(Version version)
    {
        m_Version = version;
    }

    public static bool TryParse(string text, out ClientVersion version)
    {
        version = Version.TryParse(text, out var parsed) ? new ClientVersion(parsed) : null;
        return version != null;
    }

    public override string ToString() => m_Version.ToString();
}
