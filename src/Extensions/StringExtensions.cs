/*
 * Copies a string character by character into a SecureString, then makes it read-only so nothing
 * more can be appended.
 */
using System.Security;

namespace Shared.Extensions;

public static class StringExtensions
{
    public static SecureString ToSecureString(this string text)
    {
        var secureString = new SecureString();
        foreach (var c in text)
            secureString.AppendChar(c);
        secureString.MakeReadOnly();
        return secureString;
    }
}
