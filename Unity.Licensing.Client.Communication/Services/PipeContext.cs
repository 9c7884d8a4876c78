using Unity.Licensing.Client.Services.Helpers;

namespace Unity.Licensing.Client.Services;

public interface IPipeContext
{
    string SessionId { get; }
    ClientVersion ProtocolVersion { get; }
    string UserAgent { get; }
    string ExternalCorrelationId { get; }
    bool EnablePacl { get; }
}

public interface IMutablePipeContext : IPipeContext
{
    void Update(ClientVersion protocolVersion, string userAgent, string externalCorrelationId);
}

/// <summary>
/// State of one pipe connection; a new one, with a new session id, is made for every connection.
/// </summary>
public class PipeContext : IMutablePipeContext
{
    public string SessionId { get; } = Guid.NewGuid().ToString();
    public ClientVersion ProtocolVersion { get; private set; }
    public string UserAgent { get; private set; }
    public string ExternalCorrelationId { get; private set; }
    public bool EnablePacl { get; }

    public void Update(ClientVersion protocolVersion, string userAgent, string externalCorrelationId)
    {
        ProtocolVersion = protocolVersion;
        UserAgent = userAgent;
        ExternalCorrelationId = externalCorrelationId;
    }
}
