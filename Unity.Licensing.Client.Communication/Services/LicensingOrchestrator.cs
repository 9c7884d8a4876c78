using Microsoft.Extensions.Logging;
using Unity.Licensing.Client.Services.Licensing;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Platform;
using Unity.Licensing.Server.Shared.Contracts;

namespace Unity.Licensing.Client.Services;

public interface ILicensingOrchestrator
{
    bool IsFloatingLicensingEnabled { get; }
    Task UpdateFloatingLicense(IPipeContext pipeContext);
    bool TryReturnBorrowLicense(string leaseToken, out string errorMessage, CancellationToken ct = default);
    Task<Result> EnsureLicense();
    bool TryUpdateResolver(out string errorMessage);
}

/// <summary>
/// Keeps this machine's floating lease with the licensing server (when the config names one) and
/// the local entitlement resolver up to date.
/// </summary>
public class LicensingOrchestrator : ILicensingOrchestrator
{
    private const string k_UserKey = "UserName";
    private const string k_MachineKey = "MachineId";

    private readonly IFloatingLicensingService m_FloatingLicensingService;
    private readonly IEntitlementResolverProvider m_EntitlementResolverProvider;
    private readonly IContextProvider m_ContextProvider;
    private readonly IRuntimeInfo m_RuntimeInfo;
    private readonly LicensingClientConfig m_Config;
    private readonly ILogger<LicensingOrchestrator> m_Logger;
    private readonly SemaphoreSlim m_LeaseLock = new(1, 1);
    private LicenseLease m_FloatingLease;

    public LicensingOrchestrator(IFloatingLicensingService floatingLicensingService, IEntitlementResolverProvider entitlementResolverProvider,
        IContextProvider contextProvider, IRuntimeInfo runtimeInfo, LicensingClientConfig config, ILogger<LicensingOrchestrator> logger)
    {
        m_FloatingLicensingService = floatingLicensingService;
        m_EntitlementResolverProvider = entitlementResolverProvider;
        m_ContextProvider = contextProvider;
        m_RuntimeInfo = runtimeInfo;
        m_Config = config;
        m_Logger = logger;
    }

    public bool IsFloatingLicensingEnabled => !string.IsNullOrWhiteSpace(m_Config.LicensingServiceBaseUrl);

    public async Task UpdateFloatingLicense(IPipeContext pipeContext)
    {
        if (!IsFloatingLicensingEnabled)
        {
            m_Logger.LogDebug("Floating licensing is off; no floating license to update");
            return;
        }

        var result = await EnsureLicense();
        if (!result.Success)
        {
            m_Logger.LogWarning("Could not update the floating license for session {SessionId}: {Error}", pipeContext.SessionId, result.Error);
        }
    }

    /// <summary>
    /// Renews the floating lease held, or acquires one when none is held or the renewal fails.
    /// </summary>
    public async Task<Result> EnsureLicense()
    {
        if (!IsFloatingLicensingEnabled)
        {
            return Result.Fail("Floating licensing is not enabled");
        }

        await m_LeaseLock.WaitAsync();
        try
        {
            if (m_FloatingLease != null)
            {
                var renewed = await m_FloatingLicensingService.RenewFloatingLease(m_FloatingLease.LeaseToken);
                m_FloatingLease = renewed.Success ? renewed.Value : null;
                if (renewed.Success)
                {
                    return Result.Ok();
                }
            }

            var values = m_ContextProvider.Keys.ToDictionary(key => key, key => m_ContextProvider.GetValue(key));
            values[k_MachineKey] = m_ContextProvider.GetMachineId(m_RuntimeInfo);
            var acquired = await m_FloatingLicensingService.AcquireFloatingLease(new ClientContext(k_UserKey, k_MachineKey, values));
            if (!acquired.Success)
            {
                return Result.Fail(acquired.Error, acquired.Code);
            }
            m_FloatingLease = acquired.Value;
            return Result.Ok();
        }
        finally
        {
            m_LeaseLock.Release();
        }
    }

    public virtual bool TryReturnBorrowLicense(string leaseToken, out string errorMessage, CancellationToken ct = default)
    {
        if (!IsFloatingLicensingEnabled)
        {
            errorMessage = "Floating licensing is not enabled";
            return false;
        }

        var result = m_FloatingLicensingService.ReturnBorrowLease(leaseToken, ct).GetAwaiter().GetResult();
        errorMessage = result.Error;
        return result.Success;
    }

    public bool TryUpdateResolver(out string errorMessage)
    {
        var result = m_EntitlementResolverProvider.UpdateResolver();
        errorMessage = result.Error;
        return result.Success;
    }
}
