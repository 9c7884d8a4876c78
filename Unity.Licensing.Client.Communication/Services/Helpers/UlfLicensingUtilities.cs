using System.Xml.Linq;
using Microsoft.Extensions.Logging;
using Unity.Licensing.EntitlementResolver;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform;

namespace Unity.Licensing.Client.Services.Helpers;

public static class UlfLicensingUtilities
{
    private const int k_SaveAttempts = 3;
    private const int k_RetryDelayMilliseconds = 100;

    /// <summary>
    /// Reads a ULF file and checks its signature with the store's public certificate.
    /// </summary>
    public static async Task<Result<UlfLicense>> ReadUlfLicense(string path, ILicensePublicKeyCertificateStore certificateStore)
    {
        try
        {
            var root = XElement.Parse(await File.ReadAllTextAsync(path));
            LicenseSignature.Verify(root, certificateStore.UnityPublicCertificate);
            return Result<UlfLicense>.Ok(new UlfLicense
            {
                SerialRaw = (string)root.Attribute("serial"),
                MachineId = (string)root.Attribute("machineId"),
                IssuedAt = (DateTime?)root.Attribute("issued") ?? default,
                ExpirationDate = (DateTime?)root.Attribute("expires"),
            });
        }
        catch (Exception ex)
        {
            return Result<UlfLicense>.Fail($"Could not read the ULF license file '{path}': {ex.Message}", 400);
        }
    }

    /// <summary>
    /// A ULF license must have a serial, be issued while the signing certificate was valid, be
    /// issued for this machine and be valid in the current context.
    /// </summary>
    public static Result ValidateLicenseData(UlfLicense license, ILicensePublicKeyCertificateStore certificateStore,
        IContextProvider contextProvider, IContextValidator contextValidator, IRuntimeInfo runtimeInfo)
    {
        var certificate = certificateStore.UnityPublicCertificate;
        if (string.IsNullOrEmpty(license.SerialRaw))
        {
            return Result.Fail("The ULF license has no serial.", 400);
        }
        if (certificate == null || license.IssuedAt < certificate.NotBefore.ToUniversalTime() || license.IssuedAt > certificate.NotAfter.ToUniversalTime())
        {
            return Result.Fail("The ULF license was not issued while its signing certificate was valid.", 400);
        }
        if (license.MachineId != contextProvider.GetMachineId(runtimeInfo))
        {
            return Result.Fail("The ULF license was issued for another machine.", 400);
        }
        return contextValidator.IsValidInContext(license.ToEntitlementGroup())
            ? Result.Ok()
            : Result.Fail("The ULF license is not valid in the current context.", 400);
    }

    /// <summary>
    /// Runs the save, retrying an IOException (a file in use) a few times with a growing delay.
    /// </summary>
    public static async Task UlfSaveFileWithRetryPolicy(Func<CancellationToken, Task<int>> save, ILogger logger, CancellationToken ct)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                await save(ct);
                return;
            }
            catch (IOException ex) when (attempt < k_SaveAttempts)
            {
                logger.LogWarning("Saving the ULF license failed (attempt {Attempt}): {Message}", attempt, ex.Message);
                await Task.Delay(k_RetryDelayMilliseconds * attempt, ct);
            }
        }
    }
}
