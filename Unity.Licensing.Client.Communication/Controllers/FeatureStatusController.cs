/*
 * Answers IPC queries about whether a named licensing feature is available. Borrow is the only
 * feature it evaluates, and anything else gets a prepared failure response. Construction tries to
 * initialize the floating licensing service, and a failure is only logged, so the controller is
 * still created. For Borrow, it first checks the orchestrator's floating-licensing flag and only
 * then asks the service about borrow support, blocking on that async call. Known error texts from
 * the service are turned into HTTP-style codes.
 */
using Microsoft.Extensions.Logging;

namespace Unity.Licensing.Client.Communication.Controllers;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Client.Services.Licensing;
using Unity.Licensing.Ipc.Messages;

internal class FeatureStatusController : Controller<FeatureStatusRequest>
{
    private readonly ILogger<FeatureStatusController> m_Logger;
    private readonly IFloatingLicensingService m_FloatingLicensingService;
    private readonly ILicensingOrchestrator m_LicensingOrchestrator;

    public FeatureStatusController(
        ILogger<FeatureStatusController> logger,
        IFloatingLicensingService licensingService,
        ILicensingOrchestrator licensingOrchestrator
        )
    {
        m_LicensingOrchestrator = licensingOrchestrator;
        m_Logger = logger;
        m_FloatingLicensingService = licensingService;
        // A failed initialization does not throw; the error is logged and construction carries on.
        if (!m_FloatingLicensingService.TryInitialize(out var errorMessage))
        {
            m_Logger.LogError("Could not initialize the floating licensing service: {ErrorMessage}", errorMessage);
        }
    }

    public override Response HandleRequest(FeatureStatusRequest request, CancellationToken ct = default)
    {
        // The fallback response is built before parsing. A null or blank Feature gives 1400. Any
        // other value that does not parse, or has no handler, gives 1404 with the value quoted,
        // for example "Foo" gives "'Foo' feature not implemented".
        var fail = string.IsNullOrWhiteSpace(request.Feature)
            ? new FeatureStatusResponse
            {
                ResponseCode = 1400,
                ResponseStatus = "Request is missing the required field 'Feature'",
            }
            : new FeatureStatusResponse
            {
                ResponseCode = 1404,
                ResponseStatus = "'" + request.Feature + "' feature not implemented",
            };

        // Parsing ignores case, so "borrow" and "BORROW" both select Feature.Borrow.
        if (!Enum.TryParse<Feature>(request.Feature, true, out var feature))
        {
            return fail;
        }

        // The async check is waited on synchronously with GetAwaiter().GetResult(), which rethrows
        // its exception directly rather than wrapped in an AggregateException.
        return feature switch
        {
            Feature.Borrow => GetBorrowFeatureStatus(ct).GetAwaiter().GetResult(),
            _ => fail,
        };
    }

    private async Task<FeatureStatusResponse> GetBorrowFeatureStatus(CancellationToken ct = default)
    {
        // Returns 1412 without contacting the licensing server when floating licensing is off.
        if (!m_LicensingOrchestrator.IsFloatingLicensingEnabled)
        {
            return new FeatureStatusResponse
            {
                ResponseCode = 1412,
                ResponseStatus = "Floating licensing is not enabled"
            };
        }

        var checkFeatureStatus = await m_FloatingLicensingService.CheckBorrowSupportAndMaxDuration(ct);
        if (!checkFeatureStatus.Success)
        {
            // Error texts are matched exactly: not allowed gives 403, not supported gives 501,
            // unhealthy server gives 502, and timeout gives 408. Any other text, including a
            // reworded one, falls through to 500.
            return checkFeatureStatus.Error switch
            {
                "License borrow is not allowed." => new FeatureStatusResponse
                {
                    ResponseCode = 403,
                    ResponseStatus = "Borrowing licenses is not allowed on the Licensing Server"
                },
                "License borrow is not supported." => new FeatureStatusResponse
                {
                    ResponseCode = 501,
                    ResponseStatus = "Borrowing licenses is not supported on the Licensing Server"
                },
                "The Licensing Server is not healthy, please try again later. If the problem persists, contact an Administrator." => new FeatureStatusResponse
                {
                    ResponseCode = 502,
                    ResponseStatus = "The Licensing Server is not healthy, please try again later. If the problem persists, contact an Administrator."
                },
                "Timed-out while trying to check for license borrow support" => new FeatureStatusResponse
                {
                    ResponseCode = 408,
                    ResponseStatus = "Failed to check for license borrow support"
                },
                _ => new FeatureStatusResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = "Failed to check for license borrow support"
                }
            };
        }

        // Only Success is read from the check result, and no value from it is copied into this
        // response.
        return new FeatureStatusResponse
        {
            ResponseCode = 200,
            ResponseStatus = "Borrowing licenses is allowed on the Licensing Server"
        };
    }
}
