using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Platform;

namespace Unity.Licensing.EntitlementContext;

/// <summary>
/// This machine's context values. The machine id is a hash of the OS machine id on Linux, else of an
/// id kept in the client's folder, so it stays the same from run to run.
/// </summary>
public class ContextProvider : IContextProvider
{
    private const string k_LinuxMachineIdPath = "/etc/machine-id";

    private readonly Dictionary<string, string> m_Values = new()
    {
        ["ComputerName"] = Environment.MachineName,
        ["UserName"] = Environment.UserName,
        ["OperatingSystem"] = RuntimeInformation.OSDescription,
        ["Architecture"] = RuntimeInformation.OSArchitecture.ToString(),
    };

    public IEnumerable<string> Keys => m_Values.Keys;

    public string GetValue(string key) => key != null && m_Values.TryGetValue(key, out var value) ? value : null;

    public string GetMachineId(IRuntimeInfo runtimeInfo)
    {
        string rawId;
        if (runtimeInfo.IsLinux && File.Exists(k_LinuxMachineIdPath))
        {
            rawId = File.ReadAllText(k_LinuxMachineIdPath).Trim();
        }
        else
        {
            var path = LicensingClientPaths.MachineIdFilePath;
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, Guid.NewGuid().ToString("N"));
            }
            rawId = File.ReadAllText(path).Trim();
        }

        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(rawId)));
    }
}

/// <summary>
/// A group is valid here while it has not expired and each context value it requires matches this
/// machine's value.
/// </summary>
public class ContextValidator : IContextValidator
{
    private readonly IContextProvider m_ContextProvider;

    public ContextValidator(IContextProvider contextProvider)
    {
        m_ContextProvider = contextProvider;
    }

    public bool IsValidInContext(EntitlementGroup group) =>
        (group.ExpirationDate == null || group.ExpirationDate > DateTime.UtcNow)
        && group.Context.All(pair => m_ContextProvider.GetValue(pair.Key) == pair.Value);
}
