using System.Security.Cryptography;
using System.Text;
using ControllerStandIn;
using Shared.Client.Logic.Components.Controller;
using Shared.Client.Logic.Components.Controller.Contracts;
using Shared.Client.Logic.Provider;
using Shared.Tests.Controller;
using Xunit;

namespace Shared.Tests.DeviceClaims;

public class DeviceClaimsTests
{
    /// <summary>
    /// The login collects the controller's on-demand claims, but drops its scripts: its
    /// verified-DNS-names JWT is not signed by the product's key. Scripts listed with their
    /// checksums are downloaded, checked and run; one whose download does not match its checksum
    /// is not run and is fetched again next time, and an unlisted one is never run.
    /// </summary>
    [Fact]
    public async Task OnDemandClaimsRunOnlyListedScriptsThatMatchTheirChecksums()
    {
        var standIn = await StandIn.StartAsync(["--data", Directory.CreateTempSubdirectory().FullName, "--port", "0"]);
        await using var _ = standIn.App;
        var scripts = Directory.CreateDirectory(Path.Combine(standIn.DataDirectory, "device-scripts")).FullName;
        // The script prints its first argument after "posture-", so the "strict" argument given
        // below yields the claim value "posture-strict".
        await File.WriteAllTextAsync(Path.Combine(scripts, "posture.sh"), "echo \"posture-$1\"\n");
        // This content differs from the "echo trusted" text its checksum is computed from below,
        // so its download must fail the check.
        await File.WriteAllTextAsync(Path.Combine(scripts, "tampered.sh"), "echo tampered\n");
        // The list the controller hands out at login holds one fileExists claim and one runScript
        // claim.
        await File.WriteAllTextAsync(Path.Combine(standIn.DataDirectory, "on-demand-claims.json"),
            """[{"name": "hosts", "command": "fileExists", "args": "/etc/hosts"}, {"name": "posture", "command": "runScript", "script": "posture.sh"}]""");
        var client = new ControllerClient(standIn);
        await client.LoginAsync(standIn, "alice", "alice-password");

        // This passes only where /etc/hosts exists on the test machine.
        Assert.Equal(true, client.DeviceClaims.DeviceClaimsToken!.Claims["hosts"]);
        Assert.False(client.DeviceClaims.DeviceClaimsToken.Claims.ContainsKey("posture"));

        var core = new ControllerCoreApi(new OverrideSrcIpProvider(), 10000);
        core.Initialize(client.Url, client.Certificates.CaCertificate);
        var downloaded = new List<string>();
        OnDemandClaimContract Script(string name, string script) => new() { Name = name, Command = "runScript", Script = script, Args = "strict" };
        // The checksum is the lowercase hex SHA-256 of the exact UTF-8 bytes, so it matches a file
        // only when the file holds exactly this text.
        DeviceScriptChecksumContract Checksum(string name, string content) => new()
        {
            Name = name, Filename = name, ChecksumSha256 = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(content)))
        };
        // Each round asks for three script claims but lists checksums for only two; other.sh has
        // none.
        async Task<Dictionary<string, object?>> CollectAsync()
        {
            await client.DeviceClaims.StartDeviceClaimsUpdateAsync(
                [Script("posture", "posture.sh"), Script("tampered", "tampered.sh"), Script("other", "other.sh")],
                [Checksum("posture.sh", "echo \"posture-$1\"\n"), Checksum("tampered.sh", "echo trusted\n")],
                names =>
                {
                    downloaded.AddRange(names);
                    return core.DownloadScripts(client.Tokens.ClaimsToken, names);
                });
            return client.DeviceClaims.DeviceClaimsToken!.Claims;
        }

        var claims = await CollectAsync();
        // posture runs; tampered fails its checksum and other is unlisted, so both come back null.
        Assert.Equal(("posture-strict", null, null), (claims["posture"], claims["tampered"], claims["other"]));
        // Only listed scripts are requested, in claim order; other.sh is never downloaded.
        Assert.Equal(["posture.sh", "tampered.sh"], downloaded);

        downloaded.Clear();
        // In the second round posture.sh, which matched, is not fetched again, while tampered.sh,
        // which failed, is.
        claims = await CollectAsync();
        Assert.Equal("posture-strict", claims["posture"]);
        Assert.Equal(["tampered.sh"], downloaded);
    }
}
