namespace Shared.Client.Logic;

/// <summary>
/// Raises an event whose handlers return tasks: each handler runs in turn and is awaited, so the
/// caller continues once all of them are done. A missing handler does nothing.
/// </summary>
public static class AsyncEvent
{
    public static async Task InvokeAsync(this Func<Task>? handler)
    {
        if (handler == null)
            return;

        foreach (var single in handler.GetInvocationList().Cast<Func<Task>>())
            await single().ConfigureAwait(false);
    }

    public static async Task InvokeAsync<T>(this Func<T, Task>? handler, T arg)
    {
        if (handler == null)
            return;

        foreach (var single in handler.GetInvocationList().Cast<Func<T, Task>>())
            await single(arg).ConfigureAwait(false);
    }

    public static async Task InvokeAsync<T1, T2, T3>(this Func<T1, T2, T3, Task>? handler, T1 arg1, T2 arg2, T3 arg3)
    {
        if (handler == null)
            return;

        foreach (var single in handler.GetInvocationList().Cast<Func<T1, T2, T3, Task>>())
            await single(arg1, arg2, arg3).ConfigureAwait(false);
    }
}
