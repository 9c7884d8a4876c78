/*
 * Loads an entitlement license XML file, has its signature checked against the given certificate,
 * and only then maps the root's type attribute and each EntitlementGroup element into objects.
 * Nothing is read from the XML before LicenseSignature.Verify has run on the loaded root.
 */
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Linq;

namespace Unity.Licensing.EntitlementResolver.License;

/// <summary>
/// An entitlement-based license file: &lt;License type="..."&gt; with &lt;EntitlementGroup id=".." expires=".."&gt;
/// elements holding &lt;Context key=".." value=".."/&gt;, and a signature.
/// </summary>
public class UnityLicense
{
    public string LicenseType { get; private init; }
    public bool IsAssigned => LicenseType == "Assigned";
    public List<EntitlementGroup> EntitlementGroups { get; private init; }

    public static UnityLicense GetLicense(string path, X509Certificate2 publicCertificate)
    {
        XElement root;
        try
        {
            root = XElement.Load(path);
        }
        catch (XmlException ex)
        {
            // Malformed XML is rethrown as InvalidDataException with the parser's message. A
            // missing file or another I/O error is not caught here and propagates unchanged.
            throw new InvalidDataException(ex.Message, ex);
        }

        LicenseSignature.Verify(root, publicCertificate);
        // Missing id, type or expires attributes become null through the explicit casts.
        // ToDictionary throws if two Context elements share a key, or if a Context element has no
        // key attribute.
        return new UnityLicense
        {
            LicenseType = (string)root.Attribute("type"),
            EntitlementGroups = root.Elements("EntitlementGroup").Select(group => new EntitlementGroup
            {
                Identifier = (string)group.Attribute("id"),
                ExpirationDate = (DateTime?)group.Attribute("expires"),
                Context = group.Elements("Context").ToDictionary(c => (string)c.Attribute("key"), c => (string)c.Attribute("value")),
            }).ToList(),
        };
    }
}
