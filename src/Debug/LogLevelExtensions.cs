namespace Shared.Debug;

public static class LogLevelExtensions
{
    /// <summary>
    /// Reads a level name in any case; an unknown name gives Info.
    /// </summary>
    public static LogLevel ToLogLevel(this string value)
    {
        return Enum.TryParse<LogLevel>(value?.Trim(), true, out var level) ? level : LogLevel.Info;
    }
}
