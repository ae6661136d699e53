using System.Text;
using Shared.Cryptography;

namespace Shared.Client.Tokens;

public class Credentials
{
    public Credentials(string username, SecureBytes password)
    {
        Username = username;
        SecurePassword = password;
    }

    public string Username { get; }
    public SecureBytes SecurePassword { get; }

    /// <summary>
    /// The password as text (UTF-8 decoded), for the requests that send it.
    /// </summary>
    public string Password => Encoding.UTF8.GetString(SecurePassword.Bytes);
}
