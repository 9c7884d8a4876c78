/*
 * Exercises the pipe handshake, message dispatch, manual activation and license import, plus the
 * pieces behind them: the save retry policy, the permission service, the entitlement resolver and
 * the context validator. Pipe tests run a ClientHost with floating licensing off and inspect
 * response codes and JSON fields, while the direct tests construct the services themselves. All
 * files go under the per-run HOME folder set by TestHome, so the activation request file and the
 * license folders resolve there. Several tests write forged or broken license files and expect
 * them to be rejected or ignored, with nothing ending up at the installed license paths.
 */
using Microsoft.Extensions.Logging.Abstractions;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.EntitlementContext;
using Unity.Licensing.EntitlementResolver;
using Unity.Licensing.EntitlementResolver.License;
using Unity.Licensing.Platform;
using Unity.Licensing.Platform.Permissions;
using Xunit;

namespace Unity.Licensing.Client.Communication.Tests;

public class HandshakeActivationAndImportTests
{
    private static string Handshake(string version) =>
        $"{{\"messageType\":\"HandshakeRequest\",\"protocolVersion\":\"{version}\",\"userAgent\":\"try\"}}";

    /// <summary>
    /// The path is serialized as a JSON string so that backslashes or quotes in temp paths still
    /// form valid JSON.
    /// </summary>
    private static string Import(string path) =>
        $"{{\"messageType\":\"LicenseImportRequest\",\"licensePath\":{System.Text.Json.JsonSerializer.Serialize(path)}}}";

    [Fact]
    public async Task Handshake_GivesSessionPerConnection_ContextAndStableMachineId()
    {
        await using var host = new ClientHost(null);
        // Two handshakes on separate connections must get different session ids but the same
        // machine id, which must also equal ContextProvider's value for this runtime.
        var first = await host.SendOne(Handshake("1.1"));
        var second = await host.SendOne(Handshake("1.1"));

        Assert.Equal(200, first.Code());
        Assert.Equal("Handshake successful", first.Status());
        Assert.Equal("HandshakeResponse", first.Str("messageType"));
        Assert.Equal("1.1", first.Str("protocolVersion"));
        Assert.NotEqual(first.Str("sessionId"), second.Str("sessionId"));
        Assert.Equal(Environment.MachineName, first.GetProperty("context").GetProperty("ComputerName").GetString());
        Assert.False(string.IsNullOrEmpty(first.Str("assemblyProductVersion")));
        Assert.Equal(first.Str("machineId"), second.Str("machineId"));
        Assert.Equal(new ContextProvider().GetMachineId(PlatformHelper.RuntimeInfo), first.Str("machineId"));
    }

    [Theory]
    [InlineData("x", "Protocol version could not be parsed: 'x'.")]
    [InlineData("9.9", "Unsupported protocol version '9.9'.")]
    public async Task Handshake_BadVersion_Gives505(string version, string message)
    {
        await using var host = new ClientHost(null);
        var answer = await host.SendOne(Handshake(version));
        Assert.Equal(505, answer.Code());
        Assert.Equal(message, answer.Status());
    }

    [Fact]
    public async Task Handshake_1_0_WithFloatingOff_Succeeds()
    {
        await using var host = new ClientHost(null);
        Assert.Equal(200, (await host.SendOne(Handshake("1.0"))).Code());
    }

    [Theory]
    [InlineData("{\"messageType\":\"NoSuchRequest\"}", "Unknown message type 'NoSuchRequest'.")]
    [InlineData("{\"protocolVersion\":\"1.1\"}", "Unknown message type ''.")]
    [InlineData("not json", null)]
    public async Task Dispatcher_RejectsUnknownOrMalformedRequests(string request, string message)
    {
        await using var host = new ClientHost(null);
        // The handshake sent after the bad line on the same connection must still get 200, so a
        // rejected line does not end the connection.
        var answers = await host.Send(request, Handshake("1.1"));
        Assert.Equal(400, answers[0].Code());
        if (message != null)
        {
            Assert.Equal(message, answers[0].Status());
        }
        Assert.Equal(200, answers[1].Code());
    }

    [Fact]
    public async Task ManualActivation_WritesRequestFileForThisMachine()
    {
        await using var host = new ClientHost(null);
        var answer = await host.SendOne("{\"messageType\":\"ManualLicenseActivationRequest\"}");

        // The answer is 201 with the path of the written file, which must be the known activation
        // request path under the test HOME.
        Assert.Equal(201, answer.Code());
        var path = answer.Str("filePath");
        Assert.Equal(LicensingClientPaths.ActivationRequestFilePath, path);
        // The request file is XML whose MachineId and ComputerName context value must match this
        // machine.
        var request = System.Xml.Linq.XElement.Load(path);
        Assert.Equal(new ContextProvider().GetMachineId(PlatformHelper.RuntimeInfo), request.Element("MachineId")!.Value);
        Assert.Contains(request.Element("Context")!.Elements("Value"),
            v => (string)v.Attribute("key") == "ComputerName" && v.Value == Environment.MachineName);
    }

    [Fact]
    public async Task ManualActivation_FolderCannotBeWritten_Gives400WithServiceError()
    {
        await using var host = new ClientHost(null);
        // HOME is saved so the finally block can restore the per-run folder that later tests
        // depend on.
        var home = Environment.GetEnvironmentVariable("HOME");
        var blockedHome = Path.Combine(TestHome.Home, "blocked");
        Directory.CreateDirectory(Path.Combine(blockedHome, ".local", "share"));
        // A plain file takes the LicensingClient name under the new HOME's .local/share, so no
        // folder of that name can be created there.
        File.WriteAllText(Path.Combine(blockedHome, ".local", "share", "LicensingClient"), "a file, not a folder");
        try
        {
            // HOME changes only after the host is running, so the test expects the path to follow
            // HOME as it is when the request arrives.
            Environment.SetEnvironmentVariable("HOME", blockedHome);
            var answer = await host.SendOne("{\"messageType\":\"ManualLicenseActivationRequest\"}");
            Assert.Equal(400, answer.Code());
            Assert.StartsWith("Could not write the activation request file", answer.Status());
            // On failure filePath is present but empty.
            Assert.Equal("", answer.Str("filePath"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
        }
    }

    [Theory]
    [InlineData(null, "", "Request parameter 'LicensePath' cannot be null or empty and should exist on disk.")]
    [InlineData("missing.ulf", null, "Request parameter 'LicensePath' cannot be null or empty and should exist on disk.")]
    [InlineData("license.txt", "<License/>", "Cannot import unsupported license file type (.txt)")]
    [InlineData("license.ULF", "<License/>", "Cannot import unsupported license file type (.ULF)")]
    [InlineData("forged.ulf", "<License serial=\"S1\" machineId=\"m\"><Signature>AAAA</Signature></License>", "No public certificate is available to check the license signature.")]
    [InlineData("unsigned.ulf", "<License serial=\"S1\"/>", "The license has no signature.")]
    [InlineData("forged.xml", "<License type=\"Assigned\"><Signature>AAAA</Signature></License>", "Failed to parse the license file")]
    [InlineData("broken.xml", "<License", "The license file is invalid")]
    public async Task LicenseImport_EndsIn400_SignatureCheckInForce(string name, string content, string message)
    {
        // Each row gets its own GUID folder, so a file written by one row cannot be found by
        // another.
        var path = name == null ? "" : Path.Combine(TestHome.Home, Guid.NewGuid().ToString("N"), name);
        // A null content leaves "missing.ulf" absent on disk, while the null-name row sends an
        // empty path.
        if (content != null && name != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, content);
        }
        await using var host = new ClientHost(null);
        var answer = await host.SendOne(Import(path));
        Assert.Equal(400, answer.Code());
        Assert.Contains(message, answer.Status());
        // After a rejected import there must be no non-empty ULF file and no entitlement license
        // file.
        Assert.False(File.Exists(UnityPaths.UlfLicensePath) && new FileInfo(UnityPaths.UlfLicensePath).Length > 0);
        Assert.False(File.Exists(LicensingClientPaths.UnityEntitlementLicenseFilePath));
    }

    [Fact]
    public async Task UlfSave_RetriesIOExceptionThenGivesUp()
    {
        var calls = 0;
        // The first action throws IOException on calls 1 and 2 and succeeds on call 3, so the
        // policy must stop after exactly three calls.
        await UlfLicensingUtilities.UlfSaveFileWithRetryPolicy(_ => ++calls < 3 ? throw new IOException("in use") : Task.FromResult(0),
            NullLogger.Instance, default);
        Assert.Equal(3, calls);

        calls = 0;
        // Here every call throws, and after the third the IOException reaches the caller, so the
        // policy makes three attempts in all.
        await Assert.ThrowsAsync<IOException>(() => UlfLicensingUtilities.UlfSaveFileWithRetryPolicy(
            _ => { calls++; throw new IOException("in use"); }, NullLogger.Instance, default));
        Assert.Equal(3, calls);
    }

    [Fact]
    public void PermissionService_CreatesFileAndFolderWithAllRights()
    {
        var path = Path.Combine(TestHome.Home, Guid.NewGuid().ToString("N"), "license.ulf");
        var result = new PermissionService().EnsureFileAndFolderExistWithPermission(path,
            PermissionCommand.Make(PlatformHelper.RuntimeInfo).AllRightsEveryoneNonRecursive());

        Assert.True(result.Success, result.Error);
        Assert.True(File.Exists(path));
        // 0b110_110_110 is read and write for owner, group and others (0666) on the file; the
        // folder gets 0777, adding execute.
        Assert.Equal((UnixFileMode)0b110_110_110, File.GetUnixFileMode(path));
        Assert.Equal((UnixFileMode)0b111_111_111, File.GetUnixFileMode(Path.GetDirectoryName(path)!));

        // This path runs through an existing file, so the folder cannot be created and the result
        // reports failure instead of throwing.
        var blocked = Path.Combine(path, "under-a-file", "license.ulf");
        Assert.False(new PermissionService().EnsureFileAndFolderExistWithPermission(blocked,
            PermissionCommand.Make(PlatformHelper.RuntimeInfo)).Success);
    }

    [Fact]
    public void Resolver_TakesNoGroupFromLicenseFilesThatFailTheCheck()
    {
        // Forged files go into both the licenses folder and the ULF folder; the finally block
        // deletes them because every later test shares this HOME.
        Directory.CreateDirectory(LicensingClientPaths.LicensesFolder);
        Directory.CreateDirectory(Path.GetDirectoryName(UnityPaths.UlfLicensePath)!);
        File.WriteAllText(Path.Combine(LicensingClientPaths.LicensesFolder, "forged.xml"),
            "<License type=\"Assigned\"><EntitlementGroup id=\"G1\"/><Signature>AAAA</Signature></License>");
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(UnityPaths.UlfLicensePath)!, "forged.ulf"),
            "<License serial=\"S1\"><Signature>AAAA</Signature></License>");
        try
        {
            var contextProvider = new ContextProvider();
            using var provider = new EntitlementResolverProvider(new LicensePublicKeyCertificateStore(), contextProvider,
                new ContextValidator(contextProvider), PlatformHelper.RuntimeInfo, NullLogger<EntitlementResolverProvider>.Instance);

            // UpdateResolver still succeeds as a whole; files that fail the check only contribute
            // no groups.
            Assert.True(provider.UpdateResolver().Success);
            Assert.Empty(provider.Resolver.GetAllEntitlementGroupIds());
            Assert.Empty(provider.GetAllEntitlementGroupsDetails());
        }
        finally
        {
            File.Delete(Path.Combine(LicensingClientPaths.LicensesFolder, "forged.xml"));
            File.Delete(Path.Combine(Path.GetDirectoryName(UnityPaths.UlfLicensePath)!, "forged.ulf"));
        }
    }

    [Theory]
    [InlineData(null, "ComputerName", true)]
    [InlineData(-1, "ComputerName", false)]
    [InlineData(1, "ComputerName", true)]
    [InlineData(null, "OtherMachine", false)]
    public void ContextValidator_RequiresUnexpiredGroupBoundToThisMachine(int? expiresInDays, string boundTo, bool valid)
    {
        var group = new EntitlementGroup
        {
            Identifier = "G1",
            ExpirationDate = expiresInDays == null ? null : DateTime.UtcNow.AddDays(expiresInDays.Value),
            Context = { ["ComputerName"] = boundTo == "ComputerName" ? Environment.MachineName : boundTo },
        };
        Assert.Equal(valid, new ContextValidator(new ContextProvider()).IsValidInContext(group));
    }
}
