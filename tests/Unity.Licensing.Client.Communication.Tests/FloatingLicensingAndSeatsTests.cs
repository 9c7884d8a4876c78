using LicensingServer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Client.Communication.Controllers;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Client.Services.Licensing;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Infrastructure;
using Unity.Licensing.Ipc.Messages;
using Unity.Licensing.Platform;
using Xunit;
using GM = Unity.Licensing.Genesis.Models;

namespace Unity.Licensing.Client.Communication.Tests;

public class FloatingLicensingAndSeatsTests
{
    /// <summary>
    /// The feature and token are placed into the JSON text as they are, so test inputs must not
    /// contain quotes or backslashes.
    /// </summary>
    private static string FeatureStatus(string feature) => $"{{\"messageType\":\"FeatureStatusRequest\",\"feature\":\"{feature}\"}}";
    private static string ReturnBorrow(string token) => $"{{\"messageType\":\"ReturnBorrowRequest\",\"leaseToken\":\"{token}\"}}";

    /// <summary>
    /// With no config, "borrow" is recognised but refused as disabled (1412), a whitespace-only
    /// feature counts as missing (1400), and an unknown name is echoed back with 1404.
    /// </summary>
    [Theory]
    [InlineData("borrow", 1412, "Floating licensing is not enabled")]
    [InlineData(" ", 1400, "Request is missing the required field 'Feature'")]
    [InlineData("fly", 1404, "'fly' feature not implemented")]
    public async Task FeatureStatus_WithFloatingOff(string feature, int code, string status)
    {
        await using var host = new ClientHost(null);
        var answer = await host.SendOne(FeatureStatus(feature));
        Assert.Equal(code, answer.Code());
        Assert.Equal(status, answer.Status());
    }

    [Fact]
    public async Task FeatureStatus_Borrow_RefusedByLicensingServer_Gives403()
    {
        // The test expects the fake server to be contacted exactly once and its refusal to come
        // back as 403 with the borrow-specific message.
        using var server = new RefusingLicensingServer();
        await using var host = new ClientHost(server.BaseUrl);
        // Upper-case "BORROW" still reaches the server, as does "Borrow" below, so the feature
        // name is matched without regard to case.
        var answer = await host.SendOne(FeatureStatus("BORROW"));
        Assert.Equal(403, answer.Code());
        Assert.Equal("Borrowing licenses is not allowed on the Licensing Server", answer.Status());
        Assert.Equal(1, server.RequestCount);
    }

    [Fact]
    public async Task FeatureStatus_Borrow_ServerNotAnswering_Gives502()
    {
        // FreePort hands back a port whose listener has already been stopped, so the connection
        // attempt fails and the client reports the server as not healthy (502).
        await using var host = new ClientHost($"http://127.0.0.1:{TestHome.FreePort()}");
        var answer = await host.SendOne(FeatureStatus("Borrow"));
        Assert.Equal(502, answer.Code());
        Assert.Equal(FloatingLicensingService.ServerNotHealthy, answer.Status());
    }

    [Fact]
    public async Task ReturnBorrow_BlankToken400_RefusedToken502WithServiceError()
    {
        using var server = new RefusingLicensingServer();
        await using var host = new ClientHost(server.BaseUrl);
        // Both requests share one pipe connection and are answered in order. The blank token is
        // rejected locally with 400, while "token-1" is forwarded and the server's 403 becomes 502
        // with the method and route in the status.
        var answers = await host.Send(ReturnBorrow(" "), ReturnBorrow("token-1"));

        Assert.Equal(400, answers[0].Code());
        Assert.Equal("Request parameter 'LeaseToken' cannot be null or white space.", answers[0].Status());
        Assert.Equal(502, answers[1].Code());
        Assert.StartsWith("The Licensing Server refused to return the borrowed lease (403): DELETE /v1/license/borrow/token-1", answers[1].Status());
    }

    /// <summary>
    /// Each row sets the HTTP status the fake server answers with and the controller code it should
    /// become. For example, 503 on a feature check becomes 502 with ServerNotHealthy, and an
    /// unexpected 400 becomes a generic 500. 404 and 409 on a return keep their numbers.
    /// </summary>
    [Theory]
    [InlineData(404, "ReturnBorrowRequest", 404, "Lease token not found.")]
    [InlineData(409, "ReturnBorrowRequest", 409, "Lease token is not for a borrow type.")]
    [InlineData(501, "FeatureStatusRequest", 501, "Borrowing licenses is not supported on the Licensing Server")]
    [InlineData(503, "FeatureStatusRequest", 502, FloatingLicensingService.ServerNotHealthy)]
    [InlineData(400, "FeatureStatusRequest", 500, "Failed to check for license borrow support")]
    public async Task ServerErrorStatus_MapsToControllerCode(int serverStatus, string messageType, int code, string status)
    {
        using var server = new ErrorStatusServer(serverStatus);
        await using var host = new ClientHost(server.BaseUrl);
        // Only "ReturnBorrowRequest" rows send a return with token "t"; every other row sends a
        // "borrow" feature check.
        var answer = await host.SendOne(messageType == "ReturnBorrowRequest" ? ReturnBorrow("t") : FeatureStatus("borrow"));
        Assert.Equal(code, answer.Code());
        Assert.Equal(status, answer.Status());
    }

    /// <summary>The real orchestrator, starting behind the server's refusal of the return itself.</summary>
    private sealed class ReturnAcceptedOrchestrator : LicensingOrchestrator
    {
        /// <summary>
        /// Builds the real orchestrator from the host's registered services, so everything except
        /// the overridden return goes through the real floating service, resolver and config.
        /// </summary>
        public ReturnAcceptedOrchestrator(IServiceProvider sp) : base(sp.GetRequiredService<IFloatingLicensingService>(),
            sp.GetRequiredService<IEntitlementResolverProvider>(), sp.GetRequiredService<IContextProvider>(),
            PlatformHelper.RuntimeInfo, sp.GetRequiredService<LicensingClientConfig>(), NullLogger<LicensingOrchestrator>.Instance)
        {
        }

        /// <summary>
        /// Reports every return as accepted, so the controller moves on to its floating fallback
        /// and resolver update.
        /// </summary>
        public override bool TryReturnBorrowLicense(string leaseToken, out string errorMessage, CancellationToken ct = default)
        {
            errorMessage = null;
            return true;
        }
    }

    /// <summary>
    /// With fallback required, the controller then asks for a floating lease, which the fake server
    /// refuses (500). Without fallback the return ends in 200.
    /// </summary>
    [Theory]
    [InlineData(true, 500, "Unable to fall back to a floating license. Error: The Licensing Server refused the floating lease (403): POST /v1/license/floating")]
    [InlineData(false, 200, "Borrow lease returned")]
    public async Task ReturnBorrow_BehindRefusal_FallbackIsRefused_ResolverUpdates(bool fallback, int code, string status)
    {
        using var server = new RefusingLicensingServer();
        await using var host = new ClientHost(server.BaseUrl);
        var controller = new ReturnBorrowController(NullLogger<ReturnBorrowController>.Instance, new PipeContext(),
            new ReturnAcceptedOrchestrator(host.Services));

        // HandleRequest is called synchronously and its response object is read directly, with no
        // JSON or pipe step in between.
        var response = controller.HandleRequest(new ReturnBorrowRequest { LeaseToken = "t", IsFloatingFallbackRequired = fallback });
        Assert.Equal(code, response.ResponseCode);
        Assert.StartsWith(status, response.ResponseStatus);
    }

    [Fact]
    public async Task GetSeats_RefusedBySeatsService_GivesRefusalWithNoSeats()
    {
        using var server = new RefusingLicensingServer();
        await using var host = new ClientHost(server.BaseUrl);
        // WriteConfig points the seats service at the same fake server, so the refused route
        // includes the org id from the request.
        var answer = await host.SendOne("{\"messageType\":\"GetSeatsRequest\",\"orgId\":\"org-1\"}");
        Assert.Equal(403, answer.Code());
        Assert.StartsWith("The seats service refused the request: GET /v1/organizations/org-1/seats", answer.Status());
        // A refused seats request still carries a seats array, empty rather than absent.
        Assert.Equal(0, answer.GetProperty("seats").GetArrayLength());
    }

    /// <summary>
    /// Returns two seats without contacting any server: the first takes the request's organization
    /// id, the second has none.
    /// </summary>
    private sealed class SeatsAnswered : IGenesisLicensingService
    {
        public Task<Result<GM.GetSeatsResponse>> GetSeats(GM.GetSeatsRequest request, CancellationToken ct = default) =>
            Task.FromResult(Result<GM.GetSeatsResponse>.Ok(new GM.GetSeatsResponse
            {
                Seats = { new GM.Seat { SeatId = "seat-here", OrganizationId = request.orgId }, new GM.Seat { SeatId = "seat-other" } }
            }));
    }

    /// <summary>
    /// Reports "seat-here" as its only entitlement group. Its remaining members throw, which would
    /// fail the test if the controller called them.
    /// </summary>
    private sealed class ResolverHolding : IEntitlementResolverProvider, IEntitlementResolver
    {
        public IEntitlementResolver Resolver => this;
        public IEnumerable<string> GetAllEntitlementGroupIds() => new[] { "seat-here" };
        public IDisposable LockFileWatcher() => throw new NotSupportedException();
        public Result UpdateResolver() => throw new NotSupportedException();
        public IEnumerable<EntitlementGroup> GetAllEntitlementGroupsDetails() => throw new NotSupportedException();
    }

    [Fact]
    public void GetSeats_BehindRefusal_MarksSeatsHeldByResolver()
    {
        // The expected flags are {true, false}: "seat-here" is among the resolver's group ids and
        // "seat-other" is not.
        var response = (GetSeatsResponse)new GetSeatsController(new SeatsAnswered(), new ResolverHolding())
            .HandleRequest(new GetSeatsRequest { orgId = "org-1" });

        Assert.Equal(200, response.ResponseCode);
        Assert.Equal(new[] { true, false }, response.Seats.Select(s => s.IsActivatedOnThisMachine));
        Assert.Equal("org-1", response.Seats[0].OrganizationId);
    }

    [Fact]
    public async Task Handshake_1_0_ReachesLicensingServer_AndStillSucceeds()
    {
        using var server = new RefusingLicensingServer();
        await using var host = new ClientHost(server.BaseUrl);
        // A 1.0 handshake contacts the server once, gets refused, and still answers 200.
        // EnsureLicense then reports failure, so the handshake does not wait on getting a license.
        var answer = await host.SendOne("{\"messageType\":\"HandshakeRequest\",\"protocolVersion\":\"1.0\",\"userAgent\":\"try\"}");
        Assert.Equal(200, answer.Code());
        Assert.Equal(1, server.RequestCount);
        Assert.False(host.Services.GetRequiredService<ILicensingOrchestrator>().EnsureLicense().Result.Success);
    }
}
