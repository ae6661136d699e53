using System.Reflection;

namespace Shared.Tests.Logic;

/// <summary>
/// A platform service (settings, secure storage, shortcut handler) that the tested path only
/// subscribes to. Any other call fails the test, so nothing here answers for the real service.
/// </summary>
public class Unused : DispatchProxy
{
    public static T Of<T>() where T : class => Create<T, Unused>();

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        if (method!.Name.StartsWith("add_") || method.Name.StartsWith("remove_"))
        {
            return null;
        }

        throw new InvalidOperationException($"{method.DeclaringType?.Name}.{method.Name} is not used on this path.");
    }
}
