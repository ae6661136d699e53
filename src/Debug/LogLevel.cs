namespace Shared.Debug;

/// <summary>
/// Ordered from the most to the least verbose, so "Level > LogLevel.Debug" means less verbose than
/// Debug. The values are also handed to and read from the native proxy library.
/// </summary>
public enum LogLevel
{
    Dump,
    Trace,
    Debug,
    Info,
    Warn,
    Error,
    Fatal
}
