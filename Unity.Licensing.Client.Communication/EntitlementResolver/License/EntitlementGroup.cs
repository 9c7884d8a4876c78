namespace Unity.Licensing.EntitlementResolver.License;

/// <summary>
/// One entitlement group of a license: its id, expiry and the context values it is bound to.
/// </summary>
public class EntitlementGroup
{
    public string Identifier { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public Dictionary<string, string> Context { get; set; } = new();

    public bool IdentifierEquals(string identifier) => string.Equals(Identifier, identifier, StringComparison.Ordinal);
}
