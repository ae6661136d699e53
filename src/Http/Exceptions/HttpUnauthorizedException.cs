namespace Shared.Http.Exceptions;

public class HttpUnauthorizedException : HttpException
{
}
