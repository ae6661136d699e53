/*
 * RestFetcher implements this; there, extraTimeout adds seconds to the per-request timeout in
 * Fetch.
 */
namespace Shared.Communication.Rpc.Fetcher.Factory;

public interface IRestFetcher : IDisposable
{
    void Connect();
    void ResetConnection();
    TOut Fetch<TOut, TIn>(string location, TIn data, AuthorizationHeader? header, int extraTimeout) where TOut : new();
    Task UploadAsync(string location, string filePath, AuthorizationHeader header);
}
