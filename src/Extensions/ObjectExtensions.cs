namespace Shared.Extensions;

public static class ObjectExtensions
{
    public static string PrintClassName(this object obj)
    {
        return obj.GetType().Name;
    }

    /// <summary>
    /// The message of the exception followed by the messages of its inner exceptions.
    /// </summary>
    public static string GetMessage(this Exception exception)
    {
        var message = exception.Message;
        for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
            message += " -> " + inner.Message;
        return message;
    }

    /// <summary>
    /// Unlike string.GetHashCode, the same text gives the same value in every process.
    /// </summary>
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            var hash = 23;
            foreach (var c in text)
                hash = hash * 31 + c;
            return hash;
        }
    }
}
