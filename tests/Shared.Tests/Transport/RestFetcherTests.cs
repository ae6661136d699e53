/*
 * Checks the controller HTTP client against HttpsResponder, a loopback HTTPS/1.1 server whose
 * certificate comes from its own throwaway CA. The responder accepts connections in a background
 * loop and serves one request per connection. It records each request head and body and echoes the
 * method and headers back, so tests can see what the client sent. The tests cover the versioned
 * Accept header, authorization, file upload, trusting only the given CA PEM, and mapping error
 * statuses to exception types.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Components.Controller.Factory;
using Shared.Client.Logic.Components.Controller.Types;
using Shared.Communication.Rpc.Fetcher.Factory;
using Shared.Http;
using Shared.Http.Exceptions;
using Shared.Ssl.Exceptions;
using Xunit;

namespace Shared.Tests.Transport;

/// <summary>
/// A loopback HTTPS/1.1 responder with its own CA. "/status/N" answers N with a JSON error body;
/// any other path answers 200 with a CertificateContract naming the method, Accept and
/// Authorization it got. Every request head and body is kept.
/// </summary>
internal sealed class HttpsResponder : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port; Url reads it back after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly X509Certificate2 _certificate;
    /// <summary>
    /// Concurrent, because each connection is served on its own task.
    /// </summary>
    public readonly ConcurrentQueue<string> Requests = new();
    public readonly string CaPem;

    public HttpsResponder()
    {
        (CaPem, _certificate) = CreateCertificates();
        _listener.Start();
        Task.Run(AcceptAsync);
    }

    public Uri Url => new($"https://localhost:{((IPEndPoint)_listener.LocalEndpoint).Port}/");

    /// <summary>
    /// An ECDSA P-256 CA, valid a day either side of now, issues a localhost leaf with a matching
    /// DNS SAN, valid an hour either side. The leaf is reloaded from a PKCS#12 export so that the
    /// key travels with the certificate. The CA is returned as PEM for clients to trust.
    /// </summary>
    public static (string caPem, X509Certificate2 serverCertificate) CreateCertificates()
    {
        using var caKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var caRequest = new CertificateRequest("CN=Test CA", caKey, HashAlgorithmName.SHA256);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        using var ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256);
        var names = new SubjectAlternativeNameBuilder();
        names.AddDnsName("localhost");
        request.CertificateExtensions.Add(names.Build());
        using var issued = request.Create(ca, DateTimeOffset.Now.AddHours(-1), DateTimeOffset.Now.AddHours(1), [1, 2, 3]);
        using var withKey = issued.CopyWithPrivateKey(key);
        return (ca.ExportCertificatePem(), X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null));
    }

    /// <summary>
    /// Loops until Stop makes AcceptTcpClientAsync throw. Each client is served on its own task, so
    /// a slow connection does not block the next accept.
    /// </summary>
    private async Task AcceptAsync()
    {
        while (true)
        {
            var client = await _listener.AcceptTcpClientAsync();
            _ = Task.Run(() => ServeAsync(client));
        }
    }

    private async Task ServeAsync(TcpClient client)
    {
        using var _ = client;
        // Using declarations unwind in reverse, so the TLS stream is disposed before the client.
        await using var ssl = new SslStream(client.GetStream());
        try
        {
            // If the client rejects the certificate, the handshake fails and the connection is
            // dropped without an answer.
            await ssl.AuthenticateAsServerAsync(_certificate);
        }
        catch (Exception)
        {
            return; // the client refused the certificate
        }

        var head = new StringBuilder();
        // Reads one byte at a time until the blank line that ends the head, turning each byte into
        // a character, which fits ASCII headers.
        while (!head.ToString().EndsWith("\r\n\r\n"))
        {
            head.Append((char)ssl.ReadByte());
        }
        var lines = head.ToString().Split("\r\n");
        // Finds the first line that starts with the name and a colon, ignoring case, and returns
        // the trimmed rest. A missing header gives an empty string.
        string Header(string name) => lines.FirstOrDefault(l => l.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))?[(name.Length + 1)..].Trim() ?? "";
        // The body length comes from Content-Length, or zero if that is absent or unparsable, and
        // exactly that many bytes are read.
        var body = new byte[int.TryParse(Header("Content-Length"), out var length) ? length : 0];
        await ssl.ReadExactlyAsync(body);
        Requests.Enqueue(head + Encoding.UTF8.GetString(body));

        // The request line is split on spaces: the method comes first and the path second.
        var (method, path) = (lines[0].Split(' ')[0], lines[0].Split(' ')[1]);
        // A path such as /status/404 gives that status; path[8..] skips the eight characters of
        // "/status/".
        var status = path.StartsWith("/status/") ? int.Parse(path[8..]) : 200;
        // A 200 answer puts the method, Accept and Authorization into the certificate field,
        // separated by spaces, so a missing Authorization leaves a trailing space. Other statuses
        // answer a message that names the status.
        var answer = status == 200
            ? JsonSerializer.Serialize(new { certificate = $"{method} {Header("Accept")} {Header("Authorization")}" })
            : $"{{\"message\":\"refused {status}\"}}";
        var bytes = Encoding.UTF8.GetBytes(answer);
        // Connection: close with an exact Content-Length, so the client reads the whole body and
        // expects nothing more on this connection.
        await ssl.WriteAsync(Encoding.ASCII.GetBytes(
            $"HTTP/1.1 {status} X\r\nContent-Type: application/json\r\nContent-Length: {bytes.Length}\r\nConnection: close\r\n\r\n"));
        await ssl.WriteAsync(bytes);
    }

    public void Dispose() => _listener.Stop();
}

public class RestFetcherTests
{
    /// <summary>
    /// An Accept header carrying API version 4, shared by the fetchers in these tests.
    /// </summary>
    private static readonly HttpAcceptHeader Accept = HeaderFactory.CreateAcceptHeaderWithApiVersion(4);

    [Fact]
    public async Task ControllerCallsGoOutWithAcceptHeaderFromTheSourceAddressAndUploadFiles()
    {
        using var server = new HttpsResponder();
        var controller = (ControllerFetcher)new ControllerFetcherFactory().CreateControllerFetcher(4, new ControllerUrl(server.Url), "127.0.0.1", server.CaPem, 10);

        // The responder echoes GET and the Accept header. The trailing space shows that no
        // Authorization header was sent.
        Assert.Equal("GET application/vnd.torlavio.client-v4+json ", controller.GetCaCertificate());

        using var fetcher = new MultiFetcherEndpoint(10).GetFetcher(new ControllerUrl(server.Url), null, server.CaPem, Accept);
        // Method and path travel in one "POST:/path" string. The body is the serialized
        // PublicKeyContract, and the extra header adds Authorization.
        var answer = fetcher.Fetch<CertificateContract, PublicKeyContract>("POST:/certificate-authority/csr/client/",
            new PublicKeyContract { PublicKey = "key" }, new AuthorizationHeader { Authorization = "Bearer abc" }, 0);
        Assert.Equal("POST application/vnd.torlavio.client-v4+json Bearer abc", answer.Certificate);
        // The recorded request includes the serialized key value in its body.
        Assert.Contains("\"key\"", server.Requests.Last());

        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "log lines");
        // The upload is posted to the path with its query string kept, and the file contents form
        // the body.
        await fetcher.UploadAsync("/logs/42?hostname=h", file, new AuthorizationHeader { Authorization = "Bearer abc" });
        File.Delete(file);
        Assert.StartsWith("POST /logs/42?hostname=h ", server.Requests.Last());
        Assert.Contains("log lines", server.Requests.Last());
    }

    [Fact]
    public void ServerCertificateFromAnotherCaIsRejectedAsInvalidCa()
    {
        using var server = new HttpsResponder();
        // A second, unrelated CA. Trusting only this one must refuse the responder's certificate.
        var (otherCa, _) = HttpsResponder.CreateCertificates();
        using var fetcher = new MultiFetcherEndpoint(10).GetFetcher(new ControllerUrl(server.Url), null, otherCa, Accept);

        // Connect fails with CertificateInvalidException flagged InvalidCa.
        var exception = Assert.Throws<CertificateInvalidException>(() => fetcher.Connect());
        Assert.True(exception.InvalidCa);
    }

    [Theory]
    [InlineData(401, typeof(HttpUnauthorizedException))]
    [InlineData(402, typeof(HttpLicenseException))]
    [InlineData(404, typeof(HttpNotFoundException))]
    [InlineData(406, typeof(HttpNotAcceptableException))]
    [InlineData(412, typeof(HttpPreconditionFailedException))]
    public void StatusCodesBecomeTheirExceptionsWithTheBodyKept(int status, Type expected)
    {
        using var server = new HttpsResponder();
        using var fetcher = new MultiFetcherEndpoint(10).GetFetcher(new ControllerUrl(server.Url), null, server.CaPem, Accept);

        // Each listed status maps to its own HttpException subtype, which keeps the status code
        // and the raw response body.
        var exception = Assert.Throws(expected, () => fetcher.Fetch<object, object>($"GET:/status/{status}", null!, null, 0));
        Assert.Equal(status, ((HttpException)exception).StatusCode);
        Assert.Equal($"{{\"message\":\"refused {status}\"}}", ((HttpException)exception).Body);
    }
}
