using Shared.Extensions;

namespace Shared.Base.Types;

/// <summary>
/// A list that equals another list with the same items in the same order, so a changed claim value
/// can be found by comparison.
/// </summary>
public class ComparableList : List<string?>
{
    public ComparableList()
    {
    }

    public ComparableList(IEnumerable<string?> items) : base(items)
    {
    }

    public override bool Equals(object? obj)
    {
        return obj is ComparableList other && this.SequenceEqual(other);
    }

    public override int GetHashCode()
    {
        return this.GetSequenceHashCode();
    }
}
