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
    public string Password => throw new NotImplementedException();
}
