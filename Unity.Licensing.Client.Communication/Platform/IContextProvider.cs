using Unity.Licensing.EntitlementResolver.License;

namespace Unity.Licensing.Platform;

/// <summary>
/// Key/value pairs that describe this machine and user, and the machine's stable id.
/// </summary>
public interface IContextProvider
{
    IEnumerable<string> Keys { get; }
    string GetValue(string key);
    string GetMachineId(IRuntimeInfo runtimeInfo);
}

public interface IContextValidator
{
    bool IsValidInContext(EntitlementGroup group);
}
