namespace Shared.Extensions;

public static class CollectionExtensions
{
    public static string ToArrayString<T>(this IEnumerable<T>? items)
    {
        return items == null ? "null" : "[" + string.Join(", ", items) + "]";
    }

    public static string ToQuotedArrayString<T>(this IEnumerable<T>? items)
    {
        return items == null ? "null" : "[" + string.Join(", ", items.Select(item => $"'{item}'")) + "]";
    }

    public static bool CaseInsensitiveContains(this IEnumerable<string> items, string value)
    {
        return items.Contains(value, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// True when one of the suffixes equals dnsSuffix, ignoring case and a trailing dot.
    /// </summary>
    public static bool ContainsMatchingDnsSuffix(this IEnumerable<string> suffixes, string? dnsSuffix, bool logWhatYouFind)
    {
        if (string.IsNullOrWhiteSpace(dnsSuffix))
            return false;

        var wanted = dnsSuffix.Trim().TrimEnd('.');
        var found = suffixes.Where(suffix => !string.IsNullOrWhiteSpace(suffix)).Select(suffix => suffix.Trim().TrimEnd('.')).ToList();
        if (logWhatYouFind)
            Debug.Log.Debug($"Looking for DNS suffix '{wanted}' in {found.ToQuotedArrayString()}");

        return found.Contains(wanted, StringComparer.OrdinalIgnoreCase);
    }
}
