/*
 * Wraps the licensing server's HTTP API. TryInitialize builds one HttpClient from the configured
 * base URL, at most once per instance, and SendAsync calls it lazily. Every public call goes
 * through SendAsync, which returns either a status with a trimmed body or an error text. The
 * public methods map an error text to 502 and known statuses to the fixed message constants. For
 * statuses with no mapping, they keep the server's own code.
 */
using System.Net;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Server.Shared;
using Unity.Licensing.Server.Shared.Contracts;

namespace Unity.Licensing.Client.Services.Licensing;

public interface IFloatingLicensingService
{
    bool TryInitialize(out string errorMessage);
    Task<Result<BorrowInformation>> CheckBorrowSupportAndMaxDuration(CancellationToken ct = default);
    Task<Result<LicenseLease>> AcquireFloatingLease(ClientContext clientContext, CancellationToken ct = default);
    Task<Result<LicenseLease>> RenewFloatingLease(string leaseToken, CancellationToken ct = default);
    Task<Result> ReturnBorrowLease(string leaseToken, CancellationToken ct = default);
}

/// <summary>
/// Talks HTTP to the licensing server named in the client's config, on the server's routes, and
/// turns its answers into results with the error texts the controllers know.
/// </summary>
public class FloatingLicensingService : IFloatingLicensingService
{
    /// <summary>
    /// Results carry these exact strings, so any caller that matches on them depends on their
    /// wording.
    /// </summary>
    public const string BorrowNotAllowed = "License borrow is not allowed.";
    public const string BorrowNotSupported = "License borrow is not supported.";
    public const string ServerNotHealthy = "The Licensing Server is not healthy, please try again later. If the problem persists, contact an Administrator.";
    public const string BorrowCheckTimedOut = "Timed-out while trying to check for license borrow support";
    public const string LeaseTokenNotFound = "Lease token not found.";
    public const string LeaseTokenNotBorrow = "Lease token is not for a borrow type.";

    /// <summary>
    /// This timeout applies to every request through HttpClient.Timeout. When it expires, the
    /// result carries the TimedOut text instead of an exception.
    /// </summary>
    private static readonly TimeSpan s_Timeout = TimeSpan.FromSeconds(10);
    private readonly LicensingClientConfig m_Config;
    private readonly ILogger<FloatingLicensingService> m_Logger;
    private HttpClient m_Client;

    public FloatingLicensingService(LicensingClientConfig config, ILogger<FloatingLicensingService> logger)
    {
        m_Config = config;
        m_Logger = logger;
    }

    public bool TryInitialize(out string errorMessage)
    {
        errorMessage = null;
        // Once built, the client is kept, so a later change to the configured URL is not read
        // again.
        if (m_Client != null)
        {
            return true;
        }
        // Null, empty or relative URLs fail here. For example, "licensing.local" with no scheme is
        // not absolute.
        if (!Uri.TryCreate(m_Config.LicensingServiceBaseUrl, UriKind.Absolute, out var baseUri))
        {
            errorMessage = $"No valid licensing server is configured: '{m_Config.LicensingServiceBaseUrl}'.";
            return false;
        }
        m_Client = new HttpClient { BaseAddress = baseUri, Timeout = s_Timeout };
        return true;
    }

    public async Task<Result<BorrowInformation>> CheckBorrowSupportAndMaxDuration(CancellationToken ct = default)
    {
        var (status, body, error) = await SendAsync(HttpMethod.Get, Routes.License.Borrow, null, ct);
        if (error != null)
        {
            // Only the timeout text is swapped for the borrow-specific one. Other send errors keep
            // their own text, and all of them use 502.
            return Result<BorrowInformation>.Fail(error == TimedOut ? BorrowCheckTimedOut : error, 502);
        }
        // A 403 gives BorrowNotAllowed, while 404, 405 and 501 give BorrowNotSupported. Any other
        // code of 500 or above gives ServerNotHealthy. Because the NotImplemented arm comes first,
        // 501 never reaches the 500 branch.
        return status switch
        {
            HttpStatusCode.OK => Result<BorrowInformation>.Ok(JsonConvert.DeserializeObject<BorrowInformation>(body)),
            HttpStatusCode.Forbidden => Result<BorrowInformation>.Fail(BorrowNotAllowed, 403),
            HttpStatusCode.NotFound or HttpStatusCode.MethodNotAllowed or HttpStatusCode.NotImplemented =>
                Result<BorrowInformation>.Fail(BorrowNotSupported, (int)status),
            >= HttpStatusCode.InternalServerError => Result<BorrowInformation>.Fail(ServerNotHealthy, (int)status),
            _ => Result<BorrowInformation>.Fail($"Unexpected answer {(int)status} from the Licensing Server: {body}", (int)status),
        };
    }

    /// <summary>
    /// Sends a POST with the client context serialized as the JSON body.
    /// </summary>
    public Task<Result<LicenseLease>> AcquireFloatingLease(ClientContext clientContext, CancellationToken ct = default) =>
        LeaseAsync(HttpMethod.Post, Routes.License.Floating, clientContext, ct);

    /// <summary>
    /// Sends a PUT on the lease route with the token filled in and no body.
    /// </summary>
    public Task<Result<LicenseLease>> RenewFloatingLease(string leaseToken, CancellationToken ct = default) =>
        LeaseAsync(HttpMethod.Put, Routes.ResolveRoute(Routes.License.FloatingLease, Routes.License.Params.LeaseToken, leaseToken), null, ct);

    public async Task<Result> ReturnBorrowLease(string leaseToken, CancellationToken ct = default)
    {
        // The token is percent-escaped before it goes into the path, so characters such as '/'
        // cannot split the route.
        var route = Routes.ResolveRoute(Routes.License.BorrowLease, Routes.License.Params.LeaseToken, Uri.EscapeDataString(leaseToken));
        var (status, body, error) = await SendAsync(HttpMethod.Delete, route, null, ct);
        // Both 200 and 204 count as a successful return. A transport error keeps its own text with
        // 502.
        return error != null ? Result.Fail(error, 502) : status switch
        {
            HttpStatusCode.OK or HttpStatusCode.NoContent => Result.Ok(),
            HttpStatusCode.NotFound => Result.Fail(LeaseTokenNotFound, 404),
            HttpStatusCode.Conflict => Result.Fail(LeaseTokenNotBorrow, 409),
            _ => Result.Fail($"The Licensing Server refused to return the borrowed lease ({(int)status}): {body}", (int)status),
        };
    }

    private async Task<Result<LicenseLease>> LeaseAsync(HttpMethod method, string route, object content, CancellationToken ct)
    {
        var (status, body, error) = await SendAsync(method, route, content, ct);
        if (error != null)
        {
            return Result<LicenseLease>.Fail(error, 502);
        }
        // Both 200 and 201 count as a granted lease, and only then is the body parsed as JSON.
        return status is HttpStatusCode.OK or HttpStatusCode.Created
            ? Result<LicenseLease>.Ok(JsonConvert.DeserializeObject<LicenseLease>(body))
            : Result<LicenseLease>.Fail($"The Licensing Server refused the floating lease ({(int)status}): {body}", (int)status);
    }

    /// <summary>
    /// This marker text is compared in CheckBorrowSupportAndMaxDuration to tell a timeout apart
    /// from other send errors.
    /// </summary>
    private const string TimedOut = "The Licensing Server did not answer in time.";

    /// <summary>
    /// Sends one request. A server that can't be reached or answers nothing gives an error text
    /// instead of a status.
    /// </summary>
    private async Task<(HttpStatusCode Status, string Body, string Error)> SendAsync(HttpMethod method, string route, object content, CancellationToken ct)
    {
        // Initialization is lazy here. A bad base URL gives status 0 and the config error text
        // rather than an exception.
        if (m_Client == null && !TryInitialize(out var initError))
        {
            return (0, null, initError);
        }
        try
        {
            // The leading slash is trimmed so the route resolves under the base address path
            // instead of replacing it. For example, with a base path of /api/, the route /license
            // becomes /api/license.
            using var request = new HttpRequestMessage(method, route.TrimStart('/'));
            if (content != null)
            {
                request.Content = new StringContent(JsonConvert.SerializeObject(content), System.Text.Encoding.UTF8, "application/json");
            }
            using var response = await m_Client.SendAsync(request, ct);
            // The body is read for every status, so failure texts can quote the server's answer.
            var body = (await response.Content.ReadAsStringAsync(ct)).Trim();
            m_Logger.LogInformation("{Method} {Route}: {Status} {Body}", method, route, (int)response.StatusCode, body);
            return (response.StatusCode, body, null);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            return (0, null, TimedOut);
        }
        catch (HttpRequestException ex)
        {
            // Connection failures such as a refused connection are reported with the same text as
            // an unhealthy server.
            m_Logger.LogWarning("{Method} {Route} failed: {Message}", method, route, ex.Message);
            return (0, null, ServerNotHealthy);
        }
    }
}
