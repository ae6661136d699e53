namespace Shared.Http.Exceptions;

public class HttpNotAcceptableException : HttpException
{
}
