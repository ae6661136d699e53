/*
 * Screens absolute URLs before use. IsSafeUrlBase applies length, control-character,
 * URI-structure, path-segment and query checks in turn, and the public IsSafeUrl overloads turn
 * any exception from those checks into a logged rejection.
 */
using System.Text.RegularExpressions;
using Shared.Debug;

namespace Shared.Utility.Url;

/// <summary>
/// Validates and detect unsafe evsatix urls.
/// </summary>
public static class EvsatixUrlValidator
{
    private const int MaxUrlLength = MaxPayloadLength;
    private const int MaxPayloadLength = 2048;
    /// <summary>
    /// Each path token must be one to 2048 letters, digits or . _ ~ = - characters; the whole URL
    /// is capped at the same 2048.
    /// </summary>
    private static readonly Regex SafeToken = new Regex($@"^[A-Za-z0-9._~=-]{{1,{MaxPayloadLength}}}$",
        RegexOptions.Compiled);

    public static bool IsSafeUrl(Uri uri) => uri is not null && IsSafeUrl(uri.ToString());

    public static bool IsSafeUrl(string url)
    {
        try
        {
            return IsSafeUrlBase(url);
        }
        catch
        {
            Log.Warn($"Rejected unsafe evsatix url payload");
            return false;
        }
    }

    private static bool IsSafeUrlBase(string input)
    {
        if (string.IsNullOrWhiteSpace(input) || input.Length > MaxUrlLength)
            return false;
        if (input.Any(char.IsControl))
            return false;
        if (!Uri.TryCreate(input, UriKind.Absolute, out var uri))
            return false;
        if (!string.IsNullOrEmpty(uri.UserInfo))
            return false;
        if (!string.IsNullOrEmpty(uri.Fragment))
            return false;
        // Segments keep their trailing slash, e.g. /a/b gives "/", "a/" and "b". After decoding, a
        // '/' anywhere but in a single trailing position must have been percent-encoded; e.g.
        // a%2F..%2F decodes to a/../ and is rejected.
        foreach (var seg in uri.Segments)
        {
            var dec = Uri.UnescapeDataString(seg);
            if (dec == "/")
                continue;

            // If we see a second '/' within the same path segment, it means it was encoded
            var idx = dec.IndexOf('/');
            if (idx >= 0 && (idx != dec.Length - 1 || dec.LastIndexOf('/') != idx))
                return false; // ../..

            var token = dec.Trim('/');
            if (token.Length == 0) continue;
            if (!SafeToken.IsMatch(token)) return false;
        }

        if (string.IsNullOrEmpty(uri.Query)) return true;
        // The query is decoded before the check, so percent-encoded quotes, backslashes or angle
        // brackets are rejected as well.
        var q = Uri.UnescapeDataString(uri.Query);
        return q.IndexOfAny(['\'', '"', '\\', '<', '>']) < 0;
    }
}
