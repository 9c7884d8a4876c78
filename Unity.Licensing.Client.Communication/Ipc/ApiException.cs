namespace Unity.Licensing.Ipc;

/// <summary>
/// Thrown by a controller; the dispatcher answers with its code and message.
/// </summary>
public class ApiException : Exception
{
    public int Code { get; }

    public ApiException(int code, string message) : base(message)
    {
        Code = code;
    }
}
