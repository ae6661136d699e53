/*
 * Starts external processes. Two OpenUrl overloads hand a URL either to the OS shell or to a given
 * browser executable, and turn start failures into an ErrorMessageException that carries a display
 * message. RunProcessAndGetOutput runs a command synchronously with a timeout and captures stdout
 * and stderr through line events. It logs the outcome of each run and returns trimmed stdout, or
 * null when the process had to be killed after timing out.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Text;

using Shared.Client.Logic.Exceptions;
using Shared.Client.Resources;
using Shared.Debug;

namespace Shared.Utility;

public static class ProcessExecution
{
    /// <summary>
    /// Opens the browser in the system default browser using the first startup arg. On Unix like platforms
    /// it tries to call xdg-open directly which can trigger wrong url parsing. Always use OpenUrl(browserPath, url)
    /// on Unix like platforms
    /// </summary>
    /// <exception cref="ErrorMessageException"></exception>
    public static bool OpenUrl(string url)
    {
        try
        {
            // With UseShellExecute the OS opens the URL with its registered handler. The method
            // returns true only when a Process object comes back, which Process.Start may not
            // return when the handler reuses an already running process.
            return Process.Start(new ProcessStartInfo
            {
                FileName = url,
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                UseShellExecute = true,
                ErrorDialog = true,
            }) != null;
        }
        catch (Win32Exception e)
        {
            // A Win32Exception from the start is logged and rethrown as ErrorMessageException;
            // other exception types pass through unchanged.
            Log.Error($"Something went wrong when launching URL '{url}' with message '{e.Message}'");
            throw new ErrorMessageException(DisplayMessages.ProcessFailedToStart);
        }
    }

    /// <summary>
    /// Open url using another browser
    /// </summary>
    /// <param name="browserPath">Browser path, ex: /usr/bin/firefox</param>
    /// <param name="url">Url address of website to open</param>
    /// <param name="arguments">Optional browser arguments</param>
    /// <exception cref="ErrorMessageException"></exception>
    public static bool OpenUrl(string browserPath, string url, params string[] arguments)
    {
        try
        {
            // The URL is the first argument and any extra arguments follow it, e.g.
            // ("/usr/bin/firefox", url, "--new-window") runs firefox url --new-window.
            var processStartInfo = new ProcessStartInfo(browserPath)
            {
                ArgumentList = { url },
                WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                UseShellExecute = true,
                ErrorDialog = true
            };
            foreach (var arg in arguments)
            {
                processStartInfo.ArgumentList.Add(arg);
            }
            return Process.Start(processStartInfo) != null;
        }
        catch (Win32Exception e)
        {
            Log.Error($"Something went wrong when launching URL '{string.Join(" ", arguments)}' with message '{e.Message}'");
            throw new ErrorMessageException(DisplayMessages.ProcessFailedToStart);
        }
    }

    public static string? RunProcessAndGetOutput(string path, string args, ProcessStartInfo? processInfo = null, int timeout = 5000, bool onlyLogError = false)
    {
        var sw = new Stopwatch();
        sw.Start();

        // A caller-supplied ProcessStartInfo is used as given, except that the redirection,
        // shell-execute and window flags below overwrite its values; path and args then only
        // appear in log lines.
        if (processInfo == null)
        {
            processInfo = new ProcessStartInfo(path, args);
        }

        processInfo.RedirectStandardOutput = true;
        processInfo.RedirectStandardError = true;
        processInfo.UseShellExecute = false;
        processInfo.CreateNoWindow = true;
        var stdout = new StringBuilder();
        var stderr = new StringBuilder();
        using var p = new Process { StartInfo = processInfo };
        // Each handler receives null Data once its stream ends, so the countdown reaches zero only
        // after both stdout and stderr have closed.
        var outputWaitHandle = new CountdownEvent(2);
        p.OutputDataReceived += (_, e) =>
        {
            if (e.Data != null)
                stdout.AppendLine(e.Data);
            else
                outputWaitHandle.Signal();
        };
        p.ErrorDataReceived += (_, e) =>
        {
            if (e.Data != null)
                stderr.AppendLine(e.Data);
            else
                outputWaitHandle.Signal();
        };
        p.Start();

        // Asynchronously read the standard output and standard error of the spawned process.
        // This raises OutputDataReceived/ErrorDataReceived events for each line of output.
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();

        // WaitForExit can return before the last output events are raised, so the method waits up
        // to half the timeout more for both streams to close, e.g. 2500 ms with the default 5000.
        if (p.WaitForExit(timeout))
        {
            outputWaitHandle.Wait(timeout / 2);
            sw.Stop();
            var sout = stdout.ToString().Trim();
            // For logging, newlines become a literal \n and long output is cut to 100 characters
            // plus the total length; e.g. 250 characters log as the first 100 followed by
            // ...[250].
            var soutNormLog = sout.Replace(Environment.NewLine, "\\n").Trim();
            Log.Debug($"Full stdout: {soutNormLog}");
            if (soutNormLog.Length > 100)
            {
                var len = soutNormLog.Length;
                soutNormLog = $"{soutNormLog.Substring(0, 100)}...[{len}]";
            }

            // onlyLogError leaves stdout out of the info line; the full stdout was already logged
            // at debug level.
            if (!onlyLogError)
            {
                Log.Info($"'{path} {args}' finished with return code {p.ExitCode}. " +
                         $"stdout: \"{soutNormLog}\", " +
                         $"stderr: \"{stderr.ToString().Trim()}\", " +
                         $"elapsed: {sw.Elapsed.TotalMilliseconds}ms");
            }
            else
            {
                Log.Info($"'{path} {args}' finished with return code {p.ExitCode}. " +
                         $"stderr: \"{stderr.ToString().Trim()}\", " +
                         $"elapsed: {sw.Elapsed.TotalMilliseconds}ms");
            }
            // The trimmed stdout is returned whatever the exit code is.
            return sout;
        }

        sw.Stop();

        // On timeout only the process itself is killed, not its children, and null is returned; a
        // failed kill is only logged.
        Log.Warn($"Process '{path} {args}' took longer ({sw.Elapsed.TotalMilliseconds}ms) than the timeout of {timeout} milliseconds. Killing it.");
        try
        {
            p.Kill();
        }
        catch (Exception e)
        {
            Log.Warn($"Failed to kill process '{path}'. {e.Message}");
        }

        return null;
    }
}
