// Part of the controller stand-in (see Program.cs): its tokens, one-time codes and user directory.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ControllerStandIn;

/// <summary>
/// JWTs signed RS256 with the stand-in's own key. A payload's "expires" (ISO 8601) must lie ahead
/// for it to verify.
/// </summary>
public class Jwt(RSA key)
{
    private static readonly string SignedHeader = Encode("""{"alg":"RS256","typ":"JWT"}"""u8.ToArray());

    public string Sign(JsonObject payload)
    {
        var signedPart = SignedHeader + "." + Encode(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return signedPart + "." + Encode(key.SignData(Encoding.ASCII.GetBytes(signedPart), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
    }

    /// <summary>
    /// Null unless the token is signed by this key and not expired.
    /// </summary>
    public JsonObject? Verify(string? jwt)
    {
        var parts = jwt?.Split('.');
        if (parts is not { Length: 3 } || parts[0] != SignedHeader)
        {
            return null;
        }
        try
        {
            if (!key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), Base64Url.DecodeFromChars(parts[2]),
                    HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
            {
                return null;
            }
            var payload = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1])) as JsonObject;
            return DateTimeOffset.Parse((string)payload!["expires"]!) > DateTimeOffset.UtcNow ? payload : null;
        }
        catch (Exception e) when (e is FormatException or JsonException or InvalidOperationException or NullReferenceException)
        {
            return null;
        }
    }

    private static string Encode(byte[] bytes) => Base64Url.EncodeToString(bytes);
}

/// <summary>
/// RFC 6238 codes: HMAC-SHA1, 30-second steps, 6 digits, from a base32 secret.
/// </summary>
public static class Totp
{
    public static string Code(string base32Secret, DateTimeOffset time)
    {
        var counter = BitConverter.GetBytes(time.ToUnixTimeSeconds() / 30);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(counter);
        }
        var hash = HMACSHA1.HashData(Base32Decode(base32Secret), counter);
        var offset = hash[^1] & 0x0f;
        var value = ((hash[offset] & 0x7f) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
        return (value % 1_000_000).ToString("D6");
    }

    /// <summary>
    /// One step of clock difference either way is allowed.
    /// </summary>
    public static bool Check(string? base32Secret, string? code)
    {
        var now = DateTimeOffset.UtcNow;
        return base32Secret != null && code != null &&
               new[] { -30, 0, 30 }.Any(seconds => Code(base32Secret, now.AddSeconds(seconds)) == code);
    }

    private static byte[] Base32Decode(string text)
    {
        const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";
        var bytes = new List<byte>();
        int buffer = 0, bits = 0;
        foreach (var c in text.TrimEnd('=').ToUpperInvariant())
        {
            buffer = (buffer << 5) | alphabet.IndexOf(c);
            bits += 5;
            if (bits >= 8)
            {
                bits -= 8;
                bytes.Add((byte)(buffer >> bits));
            }
        }
        return bytes.ToArray();
    }
}

/// <summary>
/// RefuseEntitlement: the gateways refuse the user's entitlement tokens as revoked.
/// MessageOfTheDay: goes with the user's authorization.
/// Fido2: the user must register a FIDO2 authenticator, as others with an OtpSecret enrol it.
/// </summary>
public record User(string Username, string Password, string Provider, string? OtpSecret, bool RefuseEntitlement = false,
    string? MessageOfTheDay = null, bool Fido2 = false);

/// <summary>
/// users.json: "providers" maps each identity provider's name to its kind (Credentials, Saml,
/// Oidc), "users" lists who signs in through which provider.
/// </summary>
public record UserDirectory(Dictionary<string, string> Providers, List<User> Users)
{
    public static UserDirectory Load(string path) =>
        JsonSerializer.Deserialize<UserDirectory>(File.ReadAllText(path), JsonSerializerOptions.Web)!;

    public User? Find(string? provider, string? username) =>
        Users.FirstOrDefault(user => user.Provider == provider && user.Username == username);

    /// <summary>
    /// A provider's id is derived from its name, so it stays the same across starts.
    /// </summary>
    public static Guid ProviderId(string name) => new(MD5.HashData(Encoding.UTF8.GetBytes(name)));
}
