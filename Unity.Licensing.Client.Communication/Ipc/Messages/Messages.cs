/*
 * Request and response shapes exchanged over the pipe. Each message reports its own class name as
 * MessageType, and the dispatcher matches that name against request class names. Renaming a
 * request class therefore changes its name on the wire. Every response class here derives from
 * Response, so each carries a numeric code and a status text alongside its own fields.
 */
namespace Unity.Licensing.Ipc.Messages;

/// <summary>
/// A message on the pipe; its JSON names its type in "messageType".
/// </summary>
public abstract class Message
{
    /// <summary>
    /// This property is get-only, so it is written out on serialization but ignored when a request
    /// is read. The concrete request type comes from the chosen controller.
    /// </summary>
    public string MessageType => GetType().Name;
}

public class Response : Message
{
    public int ResponseCode { get; set; }
    public string ResponseStatus { get; set; }
}

public class HandshakeRequest : Message
{
    public string ProtocolVersion { get; set; }
    public string UserAgent { get; set; }
    public string ExternalCorrelationId { get; set; }
}

public class HandshakeResponse : Response
{
    public string ProtocolVersion { get; set; }
    public string SessionId { get; set; }
    public Dictionary<string, string> Context { get; set; }
    public string AssemblyProductVersion { get; set; }
    public string MachineId { get; set; }
    public string CorrelationId { get; set; }
}

public class FeatureStatusRequest : Message
{
    public string Feature { get; set; }
}

public class FeatureStatusResponse : Response { }

public class GetSeatsRequest : Message
{
    public string orgId { get; set; }
}

public class GetSeatsResponse : Response
{
    /// <summary>
    /// Unlike the Genesis model, this list is not initialized, so it stays null unless it is set.
    /// </summary>
    public List<Seat> Seats { get; set; }
}

public class Seat
{
    public string OrganizationId { get; set; }
    public string OrganizationName { get; set; }
    public string SubscriptionName { get; set; }
    public string SeatId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
    public int ActivationsLeft { get; set; }
    /// <summary>
    /// This is the one field that the Genesis Seat model does not have.
    /// </summary>
    public bool IsActivatedOnThisMachine { get; set; }
}

public class LicenseImportRequest : Message
{
    public string LicensePath { get; set; }
}

public class LicenseImportResponse : Response { }

public class ManualLicenseActivationRequest : Message { }

public class ManualLicenseActivationResponse : Response
{
    public string FilePath { get; set; }
}

public class ReturnBorrowRequest : Message
{
    public string LeaseToken { get; set; }
    public bool IsFloatingFallbackRequired { get; set; }
}

public class ReturnBorrowResponse : Response { }
