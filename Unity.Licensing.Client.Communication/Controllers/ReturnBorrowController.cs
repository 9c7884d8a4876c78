/*
 * Returns a borrowed license lease given its lease token. Once the return succeeds, it either
 * acquires a floating license through the orchestrator, when the request asks for a fallback, or
 * refreshes the licensing resolver. Failure messages from the return are mapped to HTTP-style
 * codes, and later steps report errors while noting that the lease was already returned. The
 * session id from the pipe context is only used in log messages.
 */
using Microsoft.Extensions.Logging;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Ipc.Messages;

namespace Unity.Licensing.Client.Communication.Controllers;

internal class ReturnBorrowController : Controller<ReturnBorrowRequest>
{
    private readonly ILicensingOrchestrator m_Orchestrator;
    private readonly IPipeContext m_PipeContext;
    private readonly ILogger<ReturnBorrowController> m_Logger;

    public ReturnBorrowController(
        ILogger<ReturnBorrowController> logger,
        IPipeContext pipeContext,
        ILicensingOrchestrator orchestrator
        )
    {
        m_Orchestrator = orchestrator;
        m_PipeContext = pipeContext;
        m_Logger = logger;
    }

    public override Response HandleRequest(ReturnBorrowRequest request, CancellationToken ct = default)
    {
        // A blank token is rejected with 400 before the orchestrator is called.
        if (string.IsNullOrWhiteSpace(request.LeaseToken))
        {
            var message = "Request parameter 'LeaseToken' cannot be null or white space.";
            m_Logger.LogWarning(message);

            return new ReturnBorrowResponse
            {
                ResponseCode = 400,
                ResponseStatus = message
            };
        }

        // The error text is matched exactly: "Lease token not found." gives 404, a non-borrow
        // token gives 409, and anything else gives 502. These are logged at Information, not as
        // errors.
        if (!m_Orchestrator.TryReturnBorrowLicense(request.LeaseToken, out var returnErrorMessage, ct))
        {
            m_Logger.LogInformation(
                "Did not return borrow license with token '{LeaseToken}' for session '{SessionId}'. Details: {ReturnErrorMessage}"
                , request.LeaseToken, m_PipeContext.SessionId, returnErrorMessage);

            return new ReturnBorrowResponse
            {
                ResponseStatus = returnErrorMessage,
                ResponseCode =
                    returnErrorMessage switch
                    {
                        "Lease token not found." => 404,
                        "Lease token is not for a borrow type." => 409,
                        _ => 502
                    }
            };
        }

        // With fallback requested, EnsureLicense is used instead of the resolver update. Success
        // gives 201. A failure gives 500, although the borrow has already been returned at this
        // point.
        if (request.IsFloatingFallbackRequired)
        {
            var ensureLicenseResult =
                m_Orchestrator.EnsureLicense().ConfigureAwait(false).GetAwaiter().GetResult();
            if (!ensureLicenseResult.Success)
            {
                m_Logger.LogError(
                    "Floating fallback failed after returning a borrow license. Details: {ensureLicenseResult.Error}"
                    , ensureLicenseResult.Error);
                return new ReturnBorrowResponse
                {
                    ResponseCode = 500,
                    ResponseStatus = "Unable to fall back to a floating license. Error: " + ensureLicenseResult.Error
                };
            }
            return new ReturnBorrowResponse
            {
                ResponseCode = 201,
                ResponseStatus = "Borrow lease returned and floating lease acquired"
            };
        }

        // Without fallback, the resolver is refreshed. A failure gives 500 with a status saying
        // the lease was still returned.
        if (!m_Orchestrator.TryUpdateResolver(out var resolverErrorMessage))
        {
            m_Logger.LogError(
                "Could not update licensing resolver. Details: {ResolverErrorMessage}"
                , resolverErrorMessage);

            return new ReturnBorrowResponse
            {
                ResponseCode = 500,
                ResponseStatus = "Borrow lease returned. Unable to update license. Error: " + resolverErrorMessage
            };
        }

        // 200 means the lease was returned and the resolver refreshed.
        return new ReturnBorrowResponse
        {
            ResponseCode = 200,
            ResponseStatus = "Borrow lease returned"
        };
    }
}
