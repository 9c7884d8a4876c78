namespace Unity.Licensing.Infrastructure;

/// <summary>
/// Outcome of an operation: success, or an error text with a status code.
/// </summary>
public class Result
{
    public bool Success { get; protected init; }
    public string Error { get; protected init; }
    public int Code { get; protected init; }

    public static Result Ok() => new() { Success = true, Code = 200 };
    public static Result Fail(string error, int code = 500) => new() { Error = error, Code = code };
}

public class Result<T> : Result
{
    public T Value { get; private init; }

    public static Result<T> Ok(T value, int code = 200) => new() { Success = true, Value = value, Code = code };
    public static new Result<T> Fail(string error, int code = 500) => new() { Error = error, Code = code };
}
