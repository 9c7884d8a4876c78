/*
 * Imports a license file whose path arrives over IPC, and installs it for the local entitlement
 * resolver. After checking that the path exists, it dispatches on extension: ".ulf" files are read
 * and validated with the certificate store and context checks, and ".xml" files are parsed as
 * entitlement licenses that must be assigned and valid in context. Both routes copy the file to a
 * fixed location while holding the resolver's file-watcher lock. They then update the resolver
 * explicitly and confirm the imported license is visible there. Input and validation problems give
 * 400, write and resolver problems give 500, and success gives 200.
 */
using System.IO;
using Microsoft.Extensions.Logging;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.EntitlementResolver;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Ipc.Messages;
using Unity.Licensing.Platform;
using Unity.Licensing.Platform.FileSystem;
using Unity.Licensing.Platform.Permissions;

namespace Unity.Licensing.Client.Communication.Controllers;

public class LicenseImportController : Controller<LicenseImportRequest>
{
    private readonly ILogger<LicenseImportController> m_Logger;
    private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;
    private readonly IFileSystem m_FileSystem;
    private readonly ILicensePublicKeyCertificateStore m_CertificateStore;
    private readonly IContextProvider m_ContextProvider;
    private readonly IContextValidator m_ContextValidator;
    private readonly IRuntimeInfo m_RuntimeInfo;
    private readonly IPermissionService m_PermissionService;

    public LicenseImportController(
        ILogger<LicenseImportController> logger,
        ILicensePublicKeyCertificateStore certificateStore,
        IContextProvider contextProvider,
        IContextValidator contextValidator,
        IRuntimeInfo runtimeInfo,
        IEntitlementResolverProvider entitlementResolverProvider,
        IFileSystem fileSystem,
        IPermissionService permissionService
    )
    {
        m_CertificateStore = certificateStore;
        m_ContextProvider = contextProvider;
        m_ContextValidator = contextValidator;
        m_RuntimeInfo = runtimeInfo;
        m_EntitlementResolverProvider = entitlementResolverProvider;
        m_FileSystem = fileSystem;
        m_Logger = logger;
        m_PermissionService = permissionService;
    }

    public override Response HandleRequest(LicenseImportRequest request, CancellationToken ct = default)
    {
        // A null request, an empty path or a missing file all give 400. The null checks
        // short-circuit, so FileExists is never called with a null path.
        if (string.IsNullOrEmpty(request?.LicensePath) || !m_FileSystem.FileExists(request.LicensePath))
        {
            var message =
                "Request parameter 'LicensePath' cannot be null or empty and should exist on disk.";
            m_Logger.LogWarning(message);
            return new LicenseImportResponse
            {
                ResponseCode = 400,
                ResponseStatus = message
            };
        }

        m_Logger.LogInformation("Trying to import license file: {request.LicensePath}...",
            request.LicensePath);

        // Path.GetExtension keeps the leading dot and the original case, so "license.ULF" falls to
        // the unsupported branch.
        var extension = Path.GetExtension(request.LicensePath);
        switch (extension)
        {
            case ".ulf":
                return ImportUlfLicense(request.LicensePath, ct);
            case ".xml":
                return ImportEntitlementBasedLicense(request.LicensePath);
            default:
                var unsupportedErrorMessage = $"Cannot import unsupported license file type ({extension}): {request.LicensePath}";
                return new LicenseImportResponse
                {
                    ResponseCode = 400,
                    ResponseStatus = unsupportedErrorMessage
                };
        }
    }

    /// <summary>
    /// Reads the ULF file, validates it, saves it over the standard ULF path, rebuilds the
    /// resolver, and finally checks that the file's serial is among the resolver's entitlement
    /// groups.
    /// </summary>
    private Response ImportUlfLicense(string licensePath, CancellationToken ct = default)
    {
        // Reading is async and is waited on synchronously; a failed read returns 400 with the
        // reader's error.
        var possibleLicense = UlfLicensingUtilities
            .ReadUlfLicense(licensePath, m_CertificateStore)
            .ConfigureAwait(false).GetAwaiter().GetResult();

        if(!possibleLicense.Success)
        {
            m_Logger.LogError(possibleLicense.Error);
            return new LicenseImportResponse
            {
                ResponseCode = 400,
                ResponseStatus = possibleLicense.Error
            };
        }

        // Validation uses the certificate store, context provider, context validator and runtime
        // info; any failure is logged and returned as 400.
        var validLicense = UlfLicensingUtilities.ValidateLicenseData(
            possibleLicense.Value, m_CertificateStore, m_ContextProvider,
            m_ContextValidator, m_RuntimeInfo);

        if(!validLicense.Success)
        {
            m_Logger.LogError(validLicense.Error);
            return new LicenseImportResponse
            {
                ResponseCode = 400,
                ResponseStatus = validLicense.Error
            };
        }

        // Disposing the lock at the end of the block releases it on every return path inside,
        // including the error responses.
        using (m_EntitlementResolverProvider.LockFileWatcher())  //The following process is for preventing FileSystemWatcher from triggering UpdateResolver()
        {
            try
            {
                // The target file and folder are created with rights for everyone,
                // non-recursively, before the copy. A permission failure is thrown so the catch
                // below reports it as 500.
                var permissionResult = m_PermissionService.EnsureFileAndFolderExistWithPermission(
                    UnityPaths.UlfLicensePath,
                    PermissionCommand.Make(m_RuntimeInfo).AllRightsEveryoneNonRecursive());

                if (!permissionResult.Success)
                {
                    throw new Exception(permissionResult.Error);
                }

                // The copy overwrites any existing ULF and runs inside the retry helper.
                // Task.FromResult(0) only satisfies the helper's task-returning delegate.
                UlfLicensingUtilities.UlfSaveFileWithRetryPolicy(ct =>
                {
                    m_FileSystem.CopyFile(licensePath, UnityPaths.UlfLicensePath, true);
                    return Task.FromResult(0);
                }, m_Logger, ct).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                var error = $"An error occurred during the import of ULF file. Error: {ex.Message}";
                m_Logger.LogError(error);
                return new LicenseImportResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = error
                };
            }

            // The resolver is rebuilt while the lock is still held. A failure returns 500 without
            // being logged here.
            var updateResolverResult = m_EntitlementResolverProvider.UpdateResolver();
            if (!updateResolverResult.Success)
            {
                return new LicenseImportResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = $"Could not update resolver after a ULF license import. Details: {updateResolverResult.Error}"
                };
            }
        }

        // After the lock is released, the import counts as successful only if some entitlement
        // group matches the ULF's raw serial; otherwise it returns 500.
        var importedEntitlementGroups = m_EntitlementResolverProvider.GetAllEntitlementGroupsDetails();
        var actualSerial = possibleLicense.Value.SerialRaw;
        if (!importedEntitlementGroups.Any(e => e.IdentifierEquals(actualSerial)))
        {
            return new LicenseImportResponse
            {
                ResponseCode = 500,
                ResponseStatus = "Imported ULF file but license was not found in resolver!"
            };
        }
        return new LicenseImportResponse
        {
            ResponseCode = 200,
            ResponseStatus = "Successfully imported ULF license file"
        };
    }

    /// <summary>
    /// Imports an entitlement-based license. It parses and verifies it against the Unity public
    /// certificate, requires it to be assigned and valid in context, copies it to the fixed
    /// entitlement path, rebuilds the resolver and checks that every group is visible.
    /// </summary>
    private Response ImportEntitlementBasedLicense(string licensePath)
    {
        UnityLicense license;
        try
        {
            license = UnityLicense.GetLicense(licensePath, m_CertificateStore.UnityPublicCertificate);
        }
        catch (Exception ex)
        {
            // InvalidDataException is reported as an invalid file, and any other exception as a
            // parse failure; both return 400 and log the exception.
            var licenseErrorMessage = string.Empty;
            if (ex is InvalidDataException)
            {
                licenseErrorMessage = $"The license file is invalid: {licensePath}";
            }
            else
            {
                licenseErrorMessage = $"Failed to parse the license file: {licensePath}";
            }
            m_Logger.LogError(ex, licenseErrorMessage);
            return new LicenseImportResponse
            {
                ResponseCode = 400,
                ResponseStatus = licenseErrorMessage
            };
        }

        // Unassigned licenses are refused, and the message names the type the file actually holds.
        if (!license.IsAssigned)
        {
            var errorMessage = $"The license file is not an NUL license file: {licensePath}, but a {license.LicenseType} license file.";
            m_Logger.LogWarning(errorMessage);
            return new LicenseImportResponse
            {
                ResponseCode = 400,
                ResponseStatus = errorMessage
            };
        }

        // A single group failing the context validator rejects the whole file. A license with no
        // groups passes this check.
        if (!license.EntitlementGroups.All(group => m_ContextValidator.IsValidInContext(group)))
        {
            var errorMessage = $"The license file is not valid in the current context: {licensePath}";
            m_Logger.LogWarning(errorMessage);
            return new LicenseImportResponse
            {
                ResponseCode = 400,
                ResponseStatus = errorMessage
            };
        }

        using (m_EntitlementResolverProvider.LockFileWatcher())  //The following process is for preventing FileSystemWatcher from triggering UpdateResolver()
        {
            try
            {
                // The destination directory is created first, then the copy overwrites any
                // existing file; an exception in either step returns 500.
                m_FileSystem.EnsureDirectoryPathToFile(LicensingClientPaths.UnityEntitlementLicenseFilePath);

                m_FileSystem.CopyFile(licensePath, LicensingClientPaths.UnityEntitlementLicenseFilePath, true);
            }
            catch (Exception ex)
            {
                var ioErrorMessage = $"An error occurred during the import of NUL file: {licensePath}";
                m_Logger.LogError(ex, ioErrorMessage);
                return new LicenseImportResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = ioErrorMessage
                };
            }

            var updateResolverResult = m_EntitlementResolverProvider.UpdateResolver();
            if (!updateResolverResult.Success)
            {
                var updateResolverErrorMessage = $"Could not update resolver after a NUL license import. Details: {updateResolverResult.Error}";
                m_Logger.LogError(updateResolverErrorMessage);
                return new LicenseImportResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = updateResolverErrorMessage
                };
            }
        }

        // The resolver's identifiers are collected into a set, and every group in the imported
        // license must appear in it, otherwise the response is 500.
        var resolverIdentifiers = m_EntitlementResolverProvider.GetAllEntitlementGroupsDetails().Select(g => g.Identifier).ToHashSet();
        if (!license.EntitlementGroups.All(g => resolverIdentifiers.Contains(g.Identifier)))
        {
            return new LicenseImportResponse
            {
                ResponseCode = 500,
                ResponseStatus = "Imported NUL file but license was not found in resolver!"
            };
        }

        return new LicenseImportResponse
        {
            ResponseCode = 200,
            ResponseStatus = $"Successfully imported NUL license file: {licensePath}"
        };
    }
}
