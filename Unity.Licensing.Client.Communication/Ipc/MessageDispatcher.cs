/*
 * Routes one JSON text line to a controller and serializes the reply. Controllers are resolved
 * from the service provider passed in by the caller, so scoped services follow that caller's
 * connection. The whole line, not only part of it, is deserialized into the controller's
 * RequestType. Every failure becomes a Response carrying a code.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using Unity.Licensing.Ipc.Messages;

namespace Unity.Licensing.Ipc;

/// <summary>
/// Hands one JSON request line to the controller registered for its "messageType" and returns the
/// response as one JSON line.
/// </summary>
public class MessageDispatcher
{
    /// <summary>
    /// The Web defaults give camelCase names and case-insensitive reading. The relaxed encoder
    /// leaves non-ASCII and HTML-sensitive characters unescaped in the output.
    /// </summary>
    private static readonly JsonSerializerOptions s_JsonOptions = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };
    private readonly Dictionary<string, Type> m_ControllerTypes;

    public MessageDispatcher(IEnumerable<Type> controllerTypes)
    {
        // Each type is keyed by the name of its base class's first generic argument. Two
        // controllers with the same request type name make ToDictionary throw. A type whose base
        // class is not generic fails on the [0] index.
        m_ControllerTypes = controllerTypes.ToDictionary(
            t => t.BaseType!.GetGenericArguments()[0].Name, StringComparer.OrdinalIgnoreCase);
    }

    public string Dispatch(string line, IServiceProvider services, CancellationToken ct)
    {
        Response response;
        try
        {
            string messageType = null;
            // Each of these gives a 400: JSON that is not an object, a missing or non-string
            // messageType, or a name with no entry. The lookup ignores case, so "handshakerequest"
            // still finds HandshakeRequest. Text that is not JSON at all throws JsonException,
            // which is also caught as a 400.
            if ((JsonNode.Parse(line) as JsonObject)?["messageType"] is not JsonValue value
                || !value.TryGetValue(out messageType) || !m_ControllerTypes.TryGetValue(messageType, out var controllerType))
            {
                throw new ApiException(400, $"Unknown message type '{messageType}'.");
            }

            var controller = (IController)services.GetRequiredService(controllerType);
            response = controller.HandleRequest(JsonSerializer.Deserialize(line, controller.RequestType, s_JsonOptions), ct);
        }
        catch (ApiException ex)
        {
            response = new Response { ResponseCode = ex.Code, ResponseStatus = ex.Message };
        }
        catch (JsonException ex)
        {
            response = new Response { ResponseCode = 400, ResponseStatus = ex.Message };
        }
        catch (Exception ex)
        {
            response = new Response { ResponseCode = 500, ResponseStatus = ex.Message };
        }

        // Serializing by the runtime type keeps subclass fields such as SessionId, which the
        // declared Response type would drop.
        return JsonSerializer.Serialize(response, response.GetType(), s_JsonOptions);
    }
}
