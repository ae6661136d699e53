namespace Shared.Base.Types;

/// <summary>
/// A dictionary that equals another one with the same keys and equal values.
/// </summary>
public class ComparableDictionary : Dictionary<string, object?>
{
    public ComparableDictionary(Dictionary<string, object?> values) : base(values)
    {
    }

    public override bool Equals(object? obj)
    {
        return obj is ComparableDictionary other && Count == other.Count &&
               this.All(pair => other.TryGetValue(pair.Key, out var value) && Equals(pair.Value, value));
    }

    public override int GetHashCode()
    {
        return this.Aggregate(Count, (hash, pair) => hash ^ pair.Key.GetHashCode());
    }
}
