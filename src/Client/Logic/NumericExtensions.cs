using System.Numerics;

namespace Shared.Client.Logic;

public static class NumericExtensions
{
    /// <summary>
    /// Converts a number to another numeric type; throws OverflowException when it does not fit.
    /// </summary>
    public static TOut ToIntegralType<TOut, TIn>(this TIn value)
        where TOut : INumberBase<TOut>
        where TIn : INumberBase<TIn>
    {
        return TOut.CreateChecked(value);
    }
}
