using Unity.Licensing.EntitlementResolver.License;

namespace Unity.Licensing.EntitlementResolver;

/// <summary>
/// A ULF license file: &lt;License serial=".." machineId=".." issued=".." expires=".."&gt; and a signature.
/// </summary>
public class UlfLicense
{
    public string SerialRaw { get; init; }
    public string MachineId { get; init; }
    public DateTime IssuedAt { get; init; }
    public DateTime? ExpirationDate { get; init; }

    public EntitlementGroup ToEntitlementGroup() => new() { Identifier = SerialRaw, ExpirationDate = ExpirationDate };
}
