namespace Client;

/// <summary>
/// The command line: client --port N [--token T] [--variant full|lite|web|mobile] [--driver SOCKET]
/// [--data DIR].
/// </summary>
public record ClientOptions(int Port, string? Token, string Variant, string DriverSocket, string DataDirectory)
{
    public const string Usage =
        "client --port N [--token T] [--variant full|lite|web|mobile] [--driver SOCKET] [--data DIR]";

    private static readonly string[] Variants = ["full", "lite", "web", "mobile"];

    /// <summary>
    /// The data folder defaults to ~/.local/share/client, the driver socket to driver.sock in it.
    /// Throws ArgumentException on anything else than the options above.
    /// </summary>
    public static ClientOptions Parse(string[] args)
    {
        var values = new Dictionary<string, string>();
        for (var i = 0; i < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--") || i + 1 == args.Length)
            {
                throw new ArgumentException($"Unexpected argument '{args[i]}'.");
            }
            values[args[i][2..]] = args[i + 1];
        }

        var unknown = values.Keys.Except(["port", "token", "variant", "driver", "data"]).FirstOrDefault();
        if (unknown != null)
        {
            throw new ArgumentException($"Unknown option '--{unknown}'.");
        }
        if (!int.TryParse(values.GetValueOrDefault("port"), out var port))
        {
            throw new ArgumentException("--port needs a port number.");
        }
        var variant = values.GetValueOrDefault("variant", "full");
        if (!Variants.Contains(variant))
        {
            throw new ArgumentException($"Unknown variant '{variant}'.");
        }

        var data = Path.GetFullPath(values.GetValueOrDefault("data") ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "client"));
        return new ClientOptions(port, values.GetValueOrDefault("token"), variant,
            values.GetValueOrDefault("driver") ?? Path.Combine(data, "driver.sock"), data);
    }
}
