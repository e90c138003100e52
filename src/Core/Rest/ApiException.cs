namespace Core.Rest;

// A business error from the web service, built from its ErrorResponse.
public class ApiException : Exception
{
    public string Code { get; }
    public string Parameter { get; }

    public ApiException(string message, string code, string parameter) : base(message)
    {
        Code = code;
        Parameter = parameter;
    }
}
