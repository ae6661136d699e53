/*
 * Filters each message against one shared level, stamps it with the local time and the upper-case
 * level name, and writes it under a lock. Changes to Level raise OnLogLevelChanged. Trace prefixes
 * the calling member's name, so a bare Log.Trace() logs just that name. Directory may be set or
 * cleared at any time, and FilePath follows it.
 */
using System.Runtime.CompilerServices;

namespace Shared.Debug;

/// <summary>
/// Writes each line to the console and, once Directory is set, appends it to application.log in
/// that folder, which the log package collects.
/// </summary>
public static class Log
{
    public const string FileName = "application.log";

    private static readonly object Lock = new();
    private static LogLevel _level = LogLevel.Info;

    public static event Action<LogLevel>? OnLogLevelChanged;

    public static LogLevel Level
    {
        get => _level;
        set
        {
            // Setting the same level again raises no event, so listeners hear only real changes.
            if (_level == value)
                return;

            _level = value;
            OnLogLevelChanged?.Invoke(value);
        }
    }

    public static bool IsDebugEnabled => Level <= LogLevel.Debug;

    public static bool IsTraceEnabled => Level <= LogLevel.Trace;

    public static string? Directory { get; set; }

    public static string? FilePath => Directory == null ? null : Path.Combine(Directory, FileName);

    public static void Trace(string? message = null, [CallerMemberName] string caller = "")
    {
        Write(LogLevel.Trace, message == null ? caller : $"{caller}: {message}");
    }

    public static void Dump(string message) => Write(LogLevel.Dump, message);

    public static void Debug(string message) => Write(LogLevel.Debug, message);

    public static void Info(string message) => Write(LogLevel.Info, message);

    public static void Warn(string message) => Write(LogLevel.Warn, message);

    public static void Error(string message) => Write(LogLevel.Error, message);

    public static void Fatal(string message) => Write(LogLevel.Fatal, message);

    private static void Write(LogLevel level, string message)
    {
        // Less severe messages are dropped: with Level at Info (3), Debug (2) is skipped while
        // Warn (4) is written.
        if (level < Level)
            return;

        var line = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff} [{level.ToString().ToUpperInvariant()}] {message}";
        // One lock around console and file keeps lines from different threads whole and in the
        // same order in both.
        lock (Lock)
        {
            Console.WriteLine(line);
            var filePath = FilePath;
            if (filePath == null)
                return;

            try
            {
                // Created on every write, so the folder may be set before it exists or removed
                // between writes.
                System.IO.Directory.CreateDirectory(Directory!);
                File.AppendAllText(filePath, line + Environment.NewLine);
            }
            catch (IOException)
            {
                // The console still has the line.
            }
        }
    }
}
