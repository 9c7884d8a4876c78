/*
 * Each dispatched controller exposes the type of its request and a synchronous handler.
 */
using Unity.Licensing.Ipc.Messages;

namespace Unity.Licensing.Ipc;

public interface IController
{
    Type RequestType { get; }
    Response HandleRequest(object request, CancellationToken ct);
}
