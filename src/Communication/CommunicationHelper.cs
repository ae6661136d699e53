namespace Shared.Communication;

public static class CommunicationHelper
{
    public static CancellationTokenSource GetTimeoutTokenSource(int? timeoutMilliseconds = null)
    {
        throw new NotImplementedException();
    }
}
