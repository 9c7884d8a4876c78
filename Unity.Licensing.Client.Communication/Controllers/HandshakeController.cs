/*
 * Handles the opening handshake on an IPC pipe connection. It parses the client's protocol version
 * and records it, along with the user agent and correlation id, in the shared mutable pipe context
 * for this connection. It then rejects unsupported versions with 505. Clients on protocol "1.0"
 * also trigger a blocking floating-license update through the orchestrator. The reply returns the
 * session id, the context key/value pairs, the product version, the machine id and the current
 * activity's root id.
 */
using Microsoft.Extensions.Logging;
using Unity.Licensing.Client.Services;
using Unity.Licensing.Client.Services.Helpers;
using Unity.Licensing.EntitlementContext;
using Unity.Licensing.Ipc;
using Unity.Licensing.Ipc.Messages;
using Unity.Licensing.Platform;

namespace Unity.Licensing.Client.Communication.Controllers
{
    internal class HandshakeController : Controller<HandshakeRequest>
    {
        private readonly ILogger<HandshakeController> m_Logger;
        private readonly IMutablePipeContext m_PipeContext;
        private readonly ILicensingOrchestrator m_Orchestrator;
        private readonly IContextProvider m_ContextProvider;

        public HandshakeController(ILogger<HandshakeController> logger, IMutablePipeContext pipeContext, ILicensingOrchestrator orchestrator, IContextProvider contextProvider)
        {
            m_PipeContext = pipeContext;
            m_Orchestrator = orchestrator;
            m_ContextProvider = contextProvider;
            m_Logger = logger;
        }

        public override Response HandleRequest(HandshakeRequest request, CancellationToken ct)
        {
            // An unparseable version is rejected with 505 before the pipe context is changed.
            if (!ClientVersion.TryParse(request.ProtocolVersion, out var protocolVersion))
            {
                throw new ApiException(505, $"Protocol version could not be parsed: '{request.ProtocolVersion}'.");
            }

            // The context is updated before the support check, so a connection rejected as
            // unsupported still has its parsed version and user agent recorded.
            m_PipeContext.Update(protocolVersion, request.UserAgent, request.ExternalCorrelationId);

            // Support is checked against the raw request string, not the parsed version.
            if (!ClientConst.IsProtocolVersionSupported(request.ProtocolVersion))
            {
                throw new ApiException(505, $"Unsupported protocol version '{request.ProtocolVersion}'.");
            }

            m_Logger.LogInformation("Received handshake from: {UserAgent} (LocalIPC/{ProtocolVersion})",
                request.UserAgent, request.ProtocolVersion);

            // PACL being off only produces a warning; the handshake still succeeds.
            if (!m_PipeContext.EnablePacl)
            {
                m_Logger.LogWarning("PACL not enabled for this connection");
            }

            // This compares raw text, so only the exact string "1.0" triggers the synchronous
            // floating-license update.
            if (request.ProtocolVersion == "1.0")
            {
                m_Orchestrator.UpdateFloatingLicense(m_PipeContext)
                    .GetAwaiter().GetResult();
            }

            // The ProtocolVersion returned is the parsed one stored in the context, and
            // CorrelationId is null when no Activity is current.
            return new HandshakeResponse
            {
                ResponseCode = 200,
                ResponseStatus = "Handshake successful",
                ProtocolVersion = m_PipeContext.ProtocolVersion?.ToString(),
                SessionId = m_PipeContext.SessionId,
                Context = m_ContextProvider?.Keys.ToDictionary(key => key,
                    key => m_ContextProvider.GetValue(key)),
                AssemblyProductVersion = ClientConst.ProductVersion,
                MachineId = m_ContextProvider.GetMachineId(PlatformHelper.RuntimeInfo),
                CorrelationId = System.Diagnostics.Activity.Current?.RootId,
            };
        }
    }
}
