namespace Shared.Http.Exceptions;

public class HttpNotAllowedException : HttpException
{
}
