namespace Shared.Http.Exceptions;

public class HttpInternalServerError : HttpException
{
}
