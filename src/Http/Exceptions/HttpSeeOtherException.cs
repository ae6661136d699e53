namespace Shared.Http.Exceptions;

public class HttpSeeOtherException : HttpException
{
}
