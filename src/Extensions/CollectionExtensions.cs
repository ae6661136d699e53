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

    /// <summary>
    /// Equal when both are null, or when both hold equal items in the same order.
    /// </summary>
    public static bool NullableSequenceEqual<T>(this IEnumerable<T>? items, IEnumerable<T>? others)
    {
        return items == null ? others == null : others != null && items.SequenceEqual(others);
    }

    /// <summary>
    /// A hash of the items in order, so equal sequences hash alike; 0 for null.
    /// </summary>
    public static int GetSequenceHashCode<T>(this IEnumerable<T>? items)
    {
        if (items == null)
        {
            return 0;
        }

        var hashCode = new HashCode();
        foreach (var item in items)
        {
            hashCode.Add(item);
        }
        return hashCode.ToHashCode();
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
