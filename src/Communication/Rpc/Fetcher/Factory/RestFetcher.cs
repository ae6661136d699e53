using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Ssl.Exceptions;
using Shared.Utility.Constants;
using Shared.Utility.Json;

namespace Shared.Communication.Rpc.Fetcher.Factory;

/// <summary>
/// JSON over HTTPS to one controller. Only server certificates issued by the given CA are
/// trusted, and connections leave from the override source address when one is set. A location
/// names its method as a prefix, "POST:/path" or "GET:/path"; without one it is a GET. Statuses
/// other than 2xx become the matching Shared.Http.Exceptions exception, transport failures and
/// timeouts an IOException.
/// </summary>
public class RestFetcher : IRestFetcher
{
    private readonly Uri _baseUrl;
    private readonly string? _overrideSrcIp;
    private readonly X509Certificate2Collection _caCertificates = new();
    private readonly HttpAcceptHeader _acceptHeader;
    private readonly int _timeoutSeconds;
    private HttpClient _client;
    private volatile bool _caRejected;

    /// <summary>
    /// With no CA (the fetch of the CA itself, whose answer the caller pins by its fingerprint)
    /// any server certificate is taken.
    /// </summary>
    public RestFetcher(Uri baseUrl, string? overrideSrcIp, string? caCertificate, HttpAcceptHeader acceptHeader, int timeoutSeconds)
    {
        _baseUrl = baseUrl;
        _overrideSrcIp = string.IsNullOrEmpty(overrideSrcIp) ? null : overrideSrcIp;
        if (!string.IsNullOrEmpty(caCertificate))
        {
            _caCertificates.ImportFromPem(caCertificate);
        }
        _acceptHeader = acceptHeader;
        _timeoutSeconds = timeoutSeconds;
        _client = CreateClient();
    }

    /// <summary>
    /// Opens the connection, which checks the server certificate. Any HTTP answer will do.
    /// </summary>
    public void Connect()
    {
        using var request = CreateRequest(HttpMethod.Head, "/", null);
        Send(request, 0).Dispose();
    }

    /// <summary>
    /// Drops the pooled connections, so the next request connects anew.
    /// </summary>
    public void ResetConnection()
    {
        var old = _client;
        _client = CreateClient();
        old.Dispose();
    }

    /// <summary>
    /// Null data sends no body; an empty response body gives a new TOut.
    /// </summary>
    public TOut Fetch<TOut, TIn>(string location, TIn data, AuthorizationHeader? header, int extraTimeout) where TOut : new()
    {
        var separator = location.IndexOf(":/", StringComparison.Ordinal);
        var method = separator > 0 ? new HttpMethod(location[..separator]) : HttpMethod.Get;
        using var request = CreateRequest(method, location[(separator + 1)..], header);
        if (data != null)
        {
            request.Content = new StringContent(Serializer.ToJson(data), Encoding.UTF8, "application/json");
        }

        var body = SendAndRead(request, extraTimeout);
        return string.IsNullOrWhiteSpace(body) ? new TOut() : JsonSerializer.Deserialize<TOut>(body, Serializer.DefaultJson)!;
    }

    /// <summary>
    /// POSTs the file as multipart form data, in the part "file".
    /// </summary>
    public Task UploadAsync(string location, string filePath, AuthorizationHeader header)
    {
        return Task.Run(() =>
        {
            using var request = CreateRequest(HttpMethod.Post, location, header);
            using var file = File.OpenRead(filePath);
            request.Content = new MultipartFormDataContent { { new StreamContent(file), "file", Path.GetFileName(filePath) } };
            SendAndRead(request, 0);
        });
    }

    public void Dispose()
    {
        _client.Dispose();
    }

    private HttpRequestMessage CreateRequest(HttpMethod method, string path, AuthorizationHeader? header)
    {
        var request = new HttpRequestMessage(method, new Uri(_baseUrl, path));
        request.Headers.TryAddWithoutValidation("Accept", _acceptHeader.Accept);
        if (header != null)
        {
            request.Headers.TryAddWithoutValidation("Authorization", header.Authorization);
        }
        return request;
    }

    private string SendAndRead(HttpRequestMessage request, int extraTimeout)
    {
        using var response = Send(request, extraTimeout);
        using var reader = new StreamReader(response.Content.ReadAsStream());
        var body = reader.ReadToEnd();
        if (response.IsSuccessStatusCode)
        {
            return body;
        }

        var message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
        throw (int)response.StatusCode switch
        {
            303 => new HttpSeeOtherException(body, message),
            HttpStatusCodes.HttpUnauthorized => new HttpUnauthorizedException(body, message),
            402 => new HttpLicenseException(body, message),
            404 => new HttpNotFoundException(body, message),
            405 => new HttpNotAllowedException(body, message),
            406 => new HttpNotAcceptableException(body, message),
            412 => new HttpPreconditionFailedException(body, message),
            HttpStatusCodes.HttpInternalServerError => new HttpInternalServerError(body, message),
            var code => new HttpException(code, body, message)
        };
    }

    private HttpResponseMessage Send(HttpRequestMessage request, int extraTimeout)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(_timeoutSeconds + extraTimeout));
        try
        {
            return _client.Send(request, timeout.Token);
        }
        catch (HttpRequestException e) when (e.InnerException is AuthenticationException)
        {
            throw new CertificateInvalidException(retryLogin: false, invalidCa: _caRejected);
        }
        catch (HttpRequestException e)
        {
            throw new IOException(e.Message, e);
        }
        catch (OperationCanceledException e)
        {
            throw new IOException($"Request to '{request.RequestUri}' timed out.", e);
        }
    }

    private HttpClient CreateClient()
    {
        var handler = new SocketsHttpHandler
        {
            // A 303 means the sign-in needs a browser; the caller sees it instead of following it.
            AllowAutoRedirect = false,
            SslOptions = { RemoteCertificateValidationCallback = ValidateServerCertificate }
        };
        if (_overrideSrcIp != null)
        {
            handler.ConnectCallback = ConnectFromSourceAsync;
        }
        return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
    }

    private bool ValidateServerCertificate(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors errors)
    {
        if (_caCertificates.Count == 0)
        {
            return true;
        }
        using var caChain = new X509Chain();
        caChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        caChain.ChainPolicy.CustomTrustStore.AddRange(_caCertificates);
        caChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        _caRejected = certificate == null || !caChain.Build(new X509Certificate2(certificate));
        // The system's trust store plays no part; the host name must still match.
        return !_caRejected && (errors & ~SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.None;
    }

    private async ValueTask<Stream> ConnectFromSourceAsync(SocketsHttpConnectionContext context, CancellationToken token)
    {
        var source = IPAddress.Parse(_overrideSrcIp!);
        var socket = new Socket(source.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
        try
        {
            socket.Bind(new IPEndPoint(source, 0));
            await socket.ConnectAsync(context.DnsEndPoint, token).ConfigureAwait(false);
            return new NetworkStream(socket, ownsSocket: true);
        }
        catch
        {
            socket.Dispose();
            throw;
        }
    }
}
