/*
 * Holds the assembly's informational version and the protocol versions a client may ask for. The
 * check is an exact, case-sensitive string match, so "1.0" passes and "1" does not.
 */
using System.Reflection;

namespace Unity.Licensing.Client.Services.Helpers;

public static class ClientConst
{
    private static readonly string[] s_SupportedProtocolVersions = { "1.0", "1.1" };

    public static string ProductVersion { get; } = typeof(ClientConst).Assembly
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;

    public static bool IsProtocolVersionSupported(string protocolVersion) =>
        s_SupportedProtocolVersions.Contains(protocolVersion);
}
