using Unity.Licensing.Ipc;
using Unity.Licensing.Ipc.Messages;

namespace Unity.Licensing.Client.Communication.Controllers;

/// <summary>
/// Base of the request handlers: one controller per request message type.
/// </summary>
public abstract class Controller<TRequest> : IController where TRequest : Message
{
    public Type RequestType => typeof(TRequest);

    public abstract Response HandleRequest(TRequest request, CancellationToken ct = default);

    Response IController.HandleRequest(object request, CancellationToken ct) => HandleRequest((TRequest)request, ct);
}
