namespace Shared.Communication.Rpc.Fetcher.Factory;

public class RestFetcher : IRestFetcher
{
    public void Connect()
    {
        throw new NotImplementedException();
    }

    public void ResetConnection()
    {
        throw new NotImplementedException();
    }

    public TOut Fetch<TOut, TIn>(string location, TIn data, AuthorizationHeader? header, int extraTimeout) where TOut : new()
    {
        throw new NotImplementedException();
    }

    public Task UploadAsync(string location, string filePath, AuthorizationHeader header)
    {
        throw new NotImplementedException();
    }

    public void Dispose()
    {
        throw new NotImplementedException();
    }
}
