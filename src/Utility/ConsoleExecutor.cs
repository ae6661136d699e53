/*
 * Runs external commands without a window and collects their UTF-8 stdout, stderr and exit code
 * into a ProcessResult. ExecuteShellAsync picks the platform shell and hands the whole command
 * line to ExecuteAsync. ExecuteAsync starts the process, reads both pipes concurrently while
 * waiting for exit, and kills the process tree if the wait runs past the timeout. Two deadlines
 * apply: the plain timeout bounds the exit wait, and the timeout plus five seconds bounds reading
 * output and waiting after a kill.
 */
using System.Diagnostics;
using System.Text;

using Shared.Debug;

namespace Shared.Utility;

public static class ConsoleExecutor
{
    public static async Task<ProcessResult> ExecuteShellAsync(string arguments, int timeoutMilliseconds = 10000)
    {
        var executable = "/bin/sh";
        var parameter = "-c";

        // The command goes to the shell as one quoted argument, e.g. "ls -la" runs as /bin/sh -c
        // "ls -la", or as cmd.exe /C "ls -la" on Windows.
        if (PlatformInformation.DetectOs() == Debug.OperatingSystem.Windows)
        {
            executable = "cmd.exe";
            parameter = "/C";
        }

        return await ExecuteAsync(executable, $"{parameter} \"{arguments}\"", timeoutMilliseconds);
    }

    public static async Task<ProcessResult> ExecuteAsync(string fileName, string arguments, int timeoutMilliseconds = 10000)
    {
        Log.Debug($"Running '''{fileName} {arguments}''' with timeout {timeoutMilliseconds}ms.");

        var processStartInfo = new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = Encoding.UTF8,
            StandardErrorEncoding = Encoding.UTF8
        };

        using var process = new Process();

       
        process.StartInfo = processStartInfo;
        process.EnableRaisingEvents = false;

        // Start the process.
        if (!process.Start())
        {
            throw new InvalidOperationException("Failed to start process.");
        }

        // Create a final cancellation token source.
        using var finalCancellationTokenSource = new CancellationTokenSource(timeoutMilliseconds + 5000);

        // Start reading from stdout and stderr.
        var stdoutTask = process.StandardOutput.ReadToEndAsync(finalCancellationTokenSource.Token).ConfigureAwait(false);
        var stderrTask = process.StandardError.ReadToEndAsync(finalCancellationTokenSource.Token).ConfigureAwait(false);

        // Wait for the process to exit, with a cancellation token of timeoutMilliseconds.
        using var cancellationTokenSource = new CancellationTokenSource(timeoutMilliseconds);
        var timedOut = false;
        try
        {
            await process.WaitForExitAsync(cancellationTokenSource.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            Log.Warn($"Process '''{fileName} {arguments}''' timed out after {timeoutMilliseconds} milliseconds.");
            timedOut = true;
            // Kill(true) ends the whole process tree; any failure while killing or waiting is
            // swallowed so the method can still return whatever output was gathered.
            try
            {
                if (!process.HasExited)
                {
                    Log.Debug($"Killing process '''{fileName} {arguments}'''.");
                    process.Kill(true);
                    await process.WaitForExitAsync(finalCancellationTokenSource.Token).ConfigureAwait(false);
                }
            }
            catch { }
        }

        // A cancelled read leaves its stream as an empty string instead of failing the call.
        var stdout = "";
        var stderr = "";
        try
        {
            stdout = await stdoutTask;
        }
        catch (OperationCanceledException)
        {
            Log.Warn($"Process '''{fileName} {arguments}''' stdout read was cancelled.");
        }

        try
        {
            stderr = await stderrTask;
        }
        catch (OperationCanceledException)
        {
            Log.Warn($"Process '''{fileName} {arguments}''' stderr read was cancelled.");
        }

        // Log the output.
        Log.Debug($"Process '''{fileName} {arguments}''' completed.\n" +
                  $"stdout: {stdout}\n" +
                  $"stderr: {stderr}\n" +
                  $"exit code: {(timedOut ? null : (int?)process.ExitCode)}\n" +
                  $"timed out: {timedOut}");

        // After a timeout the exit code is reported as null with TimedOut set; both streams are
        // trimmed.
        return new ProcessResult
        {
            ExitCode = timedOut ? null : process.ExitCode,
            StandardOutput = stdout.Trim(),
            StandardError = stderr.Trim(),
            TimedOut = timedOut
        };
    }

    public class ProcessResult
    {
        public int? ExitCode { get; set; }
        public string StandardOutput { get; set; }
        public string StandardError { get; set; }
        public bool TimedOut { get; set; }
        /// <summary>
        /// Joins stdout and stderr with blank lines between them, followed by either a timeout
        /// marker or the exit code.
        /// </summary>
        public string FullOutput => $"{StandardOutput}{Environment.NewLine}{Environment.NewLine}" +
        $"{StandardError}{Environment.NewLine}{Environment.NewLine}" +
        $"{(TimedOut ? "[Process timed out]" : $"Process has exited with code {ExitCode}")}";
    }
}
