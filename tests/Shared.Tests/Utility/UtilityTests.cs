/*
 * Tests the shared utilities: process execution, temp zips and folders, size-checked copies,
 * version-named directories, distinguished-name parsing, url validation and the application
 * version. The process tests rely on /bin/echo, /bin/sleep and a shell. Each filesystem test makes
 * its own temp directory. The version test replaces a static fetcher and resets it in a finally
 * block, so later readers of the current version are not left with the fixed value.
 */
using System.IO.Compression;
using Shared.Utility;
using Shared.Utility.Url;
using Shared.Utility.Version;
using Xunit;

namespace Shared.Tests.Utility;

public class UtilityTests
{
    [Fact]
    public void RunProcessAndGetOutputReturnsTrimmedStdout()
    {
        Assert.Equal("hello", ProcessExecution.RunProcessAndGetOutput("/bin/echo", "hello"));
    }

    [Fact]
    public async Task ShellCommandReportsOutputErrorAndExitCode()
    {
        // Output and error are captured separately and come back without their trailing newlines,
        // next to the exit code 3.
        var result = await ConsoleExecutor.ExecuteShellAsync("echo out; echo err >&2; exit 3");

        Assert.Equal("out", result.StandardOutput);
        Assert.Equal("err", result.StandardError);
        Assert.Equal(3, result.ExitCode);
        Assert.False(result.TimedOut);
    }

    [Fact]
    public async Task ProcessPastItsTimeoutIsKilledWithoutExitCode()
    {
        // A process killed at its timeout reports TimedOut and a null exit code rather than a
        // number.
        var result = await ConsoleExecutor.ExecuteAsync("/bin/sleep", "10", 200);

        Assert.True(result.TimedOut);
        Assert.Null(result.ExitCode);
    }

    [Fact]
    public void TempZipHoldsTopLevelFilesUnderTheirLabel()
    {
        var directory = Filesystem.CreateTempDirectory();
        File.WriteAllText(Path.Combine(directory, "application.log"), "line");
        Directory.CreateDirectory(Path.Combine(directory, "nested"));
        File.WriteAllText(Path.Combine(directory, "nested", "skipped.log"), "x");

        // Only the top-level file appears: the nested folder's file is left out, and the missing
        // path adds no entries.
        var zip = Filesystem.CreateTempZipFromPaths([(directory, "application"), (Path.Combine(directory, "missing"), "missing")]);
        try
        {
            using var archive = ZipFile.OpenRead(zip);
            Assert.Equal(["application/application.log"], archive.Entries.Select(entry => entry.FullName));
        }
        finally
        {
            File.Delete(zip);
            // RemoveFolder has to delete the non-empty nested folder too for this to pass.
            Assert.True(Filesystem.RemoveFolder(directory));
            Assert.False(Directory.Exists(directory));
        }
    }

    [Fact]
    public void CopyAndVerifySizeRefusesWrongSizeAndExistingTarget()
    {
        var directory = Filesystem.CreateTempDirectory();
        var source = Path.Combine(directory, "a");
        File.WriteAllText(source, "1234");

        // The source holds 4 bytes, so expecting 5 fails and expecting 4 succeeds. The repeated
        // copy to "c" fails because the target now exists.
        Assert.False(Filesystem.CopyAndVerifySize(source, Path.Combine(directory, "b"), 5));
        Assert.True(Filesystem.CopyAndVerifySize(source, Path.Combine(directory, "c"), 4));
        Assert.False(Filesystem.CopyAndVerifySize(source, Path.Combine(directory, "c"), 4));
        Filesystem.RemoveFolder(directory);
    }

    [Fact]
    public void MaxVersionDirectorySkipsNamesThatAreNotVersions()
    {
        // The DirectoryInfo objects need not exist on disk. "latest" is skipped, and numeric
        // comparison ranks 1.10.1 above 1.9.9, where string order would pick 1.9.9.
        var directories = new[] { "1.2.0", "latest", "1.10.1", "1.9.9" }.Select(name => new DirectoryInfo(name));

        Assert.Equal("1.10.1", Filesystem.GetMaxVersionInDirs(directories).Name);
    }

    [Fact]
    public void DistinguishedNameKeepsEscapedSeparatorsInValues()
    {
        // The escaped comma stays in the value with its backslash, and repeated CN parts keep
        // their order.
        var parts = DistinguishedNameParsing.ParseDistinguishedName(@"CN=a\,b,O=org,CN=c");

        Assert.Equal([new("CN", @"a\,b"), new("O", "org"), new("CN", "c")], parts);
        Assert.Equal([@"a\,b", "c"], DistinguishedNameParsing.GetCns(@"CN=a\,b,O=org,CN=c"));
        Assert.Empty(DistinguishedNameParsing.ParseDistinguishedName(""));
    }

    /// <summary>
    /// Allowed: a port, a base64-like path and a plain query. Rejected: user info, a fragment,
    /// encoded slash, space or angle brackets, and text that is not a url.
    /// </summary>
    [Theory]
    [InlineData("https://controller.example:8443/eyJhYmMiOiIxIn0", true)]
    [InlineData("https://controller.example/a?x=1", true)]
    [InlineData("https://user@controller.example/abc", false)]
    [InlineData("https://controller.example/abc#frag", false)]
    [InlineData("https://controller.example/a%2Fb", false)]
    [InlineData("https://controller.example/a%20b", false)]
    [InlineData("https://controller.example/a?x=%3Cscript%3E", false)]
    [InlineData("not a url", false)]
    public void SafeUrlRules(string url, bool safe)
    {
        Assert.Equal(safe, EvsatixUrlValidator.IsSafeUrl(url));
    }

    [Fact]
    public void ApplicationVersionComesFromTheFetcherWhenOneIsSet()
    {
        // With no fetcher set, Current still returns a named version.
        Assert.NotNull(ApplicationVersion.Current().Name);

        ApplicationVersion.VersionFetcher = new FixedVersion();
        try
        {
            Assert.Equal("Client 1.2.3", ApplicationVersion.Current().ToString());
        }
        finally
        {
            // The fetcher is reset to null so later tests see the default lookup again.
            ApplicationVersion.VersionFetcher = null!;
        }
    }

    private class FixedVersion : IAppVersionFetcher
    {
        /// <summary>
        /// ToString joins the name and the version with a space, giving "Client 1.2.3".
        /// </summary>
        public ApplicationVersion Version() => new("Client", "1.2.3");
    }
}
