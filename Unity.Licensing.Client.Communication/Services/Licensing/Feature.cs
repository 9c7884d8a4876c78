namespace Unity.Licensing.Client.Services.Licensing;

/// <summary>
/// Optional features a client may ask about.
/// </summary>
public enum Feature
{
    Borrow,
}
