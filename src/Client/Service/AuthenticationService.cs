using System.Net;
using System.Text;
using System.Web;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Client.Service;

/// <summary>
/// The local listener an external sign-in returns to through the browser, on
/// http://localhost:29001/ at its own path. It answers the browser with a page saying the sign-in
/// is done, and only then hands on what came back; a failure there ends the sign-in through the
/// callback given at start. With automatic sign-in the page closes itself.
/// </summary>
public abstract class AuthenticationService : IDisposable
{
    public const string ListenerUrl = "http://localhost:29001/";

    private readonly bool _autoAuth;
    private readonly string _path;
    private HttpListener? _listener;

    protected AuthenticationService(bool autoAuth, string path)
    {
        _autoAuth = autoAuth;
        _path = path;
    }

    /// <summary>
    /// Throws HttpListenerException when the port is taken.
    /// </summary>
    public void Start(Func<Task> failedAsync)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(ListenerUrl);
        listener.Start();
        _listener = listener;
        _ = ListenAsync(listener, failedAsync);
    }

    private async Task ListenAsync(HttpListener listener, Func<Task> failedAsync)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync().ConfigureAwait(false);
            }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException)
            {
                return;
            }

            string? received = null;
            if (context.Request.Url?.AbsolutePath.TrimEnd('/') == _path)
            {
                using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
                var form = HttpUtility.ParseQueryString(context.Request.HttpMethod == "POST"
                    ? await reader.ReadToEndAsync().ConfigureAwait(false)
                    : context.Request.Url.Query);
                received = Receive(form);
            }

            await AnswerAsync(context.Response, received != null).ConfigureAwait(false);
            if (received == null)
            {
                continue;
            }

            try
            {
                await HandOnAsync(received).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Warn($"The external sign-in could not be completed: {e.Message}");
                await failedAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// What the sign-in brought back in the query or form, or null when it brought nothing.
    /// </summary>
    protected abstract string? Receive(System.Collections.Specialized.NameValueCollection form);

    protected abstract Task HandOnAsync(string received);

    private async Task AnswerAsync(HttpListenerResponse response, bool done)
    {
        var title = WebUtility.HtmlEncode(DisplayMessages.SamlHttpResponseTitle);
        var body = done
            ? $"<p>{WebUtility.HtmlEncode(DisplayMessages.SamlHttpResponseSuccessfullyAuthenticated)}</p>" +
              $"<p>{WebUtility.HtmlEncode(DisplayMessages.SamlHttpResponseCloseWindow)}</p>" +
              $"<button onclick=\"window.close()\">{WebUtility.HtmlEncode(DisplayMessages.SamlHttpResponseClose)}</button>" +
              (_autoAuth ? "<script>window.close()</script>" : "")
            : $"<p>{WebUtility.HtmlEncode(DisplayMessages.PleaseContactYourAdministrator)}</p>";
        var page = Encoding.UTF8.GetBytes($"<!DOCTYPE html><html><head><title>{title}</title></head><body>{body}</body></html>");
        response.StatusCode = done ? 200 : 400;
        response.ContentType = "text/html; charset=utf-8";
        try
        {
            await response.OutputStream.WriteAsync(page).ConfigureAwait(false);
            response.Close();
        }
        catch (Exception e) when (e is HttpListenerException or IOException)
        {
            Log.Debug($"The browser left before the answer: {e.Message}");
        }
    }

    public void Dispose()
    {
        var listener = _listener;
        _listener = null;
        listener?.Close();
    }
}
