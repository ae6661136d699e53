namespace Shared.Http.Exceptions;

public class HttpException : Exception
{
    public int StatusCode { get; }
    public string Body { get; }
}
