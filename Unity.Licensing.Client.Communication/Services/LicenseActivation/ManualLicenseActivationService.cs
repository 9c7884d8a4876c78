/*
 * Builds an activation request document in memory from the machine id and every context key with
 * its value. It then saves the document to the fixed activation request path, creating the folder
 * first. Success returns that path with code 201. Any failure becomes a 400 result, from gathering
 * values through to writing.
 */
using System.Xml.Linq;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Ipc.Messages;
using Unity.Licensing.Platform;

namespace Unity.Licensing.Client.Services.LicenseActivation;

public interface IManualLicenseActivationService
{
    Result<string> ProcessEntitlementActivationRequest(ManualLicenseActivationRequest request);
}

/// <summary>
/// Writes an activation request file for this machine (its id and context values, plain XML) to
/// the client's folder, to be taken to an activation site by hand.
/// </summary>
public class ManualLicenseActivationService : IManualLicenseActivationService
{
    private readonly IContextProvider m_ContextProvider;
    private readonly IRuntimeInfo m_RuntimeInfo;

    public ManualLicenseActivationService(IContextProvider contextProvider, IRuntimeInfo runtimeInfo)
    {
        m_ContextProvider = contextProvider;
        m_RuntimeInfo = runtimeInfo;
    }

    public Result<string> ProcessEntitlementActivationRequest(ManualLicenseActivationRequest request)
    {
        var path = LicensingClientPaths.ActivationRequestFilePath;
        try
        {
            // The result has the shape ActivationRequest with a created attribute, then MachineId,
            // then Context holding one Value element per key, with the key as an attribute. A null
            // value gives an empty Value element.
            var document = new XElement("ActivationRequest",
                new XAttribute("created", DateTime.UtcNow),
                new XElement("MachineId", m_ContextProvider.GetMachineId(m_RuntimeInfo)),
                new XElement("Context", m_ContextProvider.Keys.Select(key =>
                    new XElement("Value", new XAttribute("key", key), m_ContextProvider.GetValue(key)))));
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            // An earlier request file at the same path is overwritten.
            document.Save(path);
            return Result<string>.Ok(path, 201);
        }
        catch (Exception ex)
        {
            return Result<string>.Fail($"Could not write the activation request file '{path}': {ex.Message}", 400);
        }
    }
}
