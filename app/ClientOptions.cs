namespace Client;

/// <summary>
/// The command line: client --port N [--token T] [--variant full|lite|web|mobile] [--driver SOCKET]
/// [--data DIR], or for the headless service client --headless --socket PATH [--driver SOCKET] [--data DIR].
/// </summary>
public record ClientOptions(int Port, string? Token, string Variant, string DriverSocket, string DataDirectory,
    string? Socket = null)
{
    public const string Usage =
        "client --port N [--token T] [--variant full|lite|web|mobile] [--driver SOCKET] [--data DIR]\n" +
        "       client --headless --socket PATH [--driver SOCKET] [--data DIR]";

    /// <summary>
    /// The headless service listens on Socket instead of a UI port.
    /// </summary>
    public bool Headless => Socket != null;

    private static readonly string[] Variants = ["full", "lite", "web", "mobile"];

    /// <summary>
    /// The data folder defaults to ~/.local/share/client, the driver socket to driver.sock in it.
    /// Throws ArgumentException on anything else than the options above.
    /// </summary>
    public static ClientOptions Parse(string[] args)
    {
        var headless = args.Contains("--headless");
        args = args.Where(arg => arg != "--headless").ToArray();
        var values = new Dictionary<string, string>();
        for (var i = 0; i < args.Length; i += 2)
        {
            if (!args[i].StartsWith("--") || i + 1 == args.Length)
            {
                throw new ArgumentException($"Unexpected argument '{args[i]}'.");
            }
            values[args[i][2..]] = args[i + 1];
        }

        var unknown = values.Keys.Except(headless ? ["socket", "driver", "data"] : ["port", "token", "variant", "driver", "data"]).FirstOrDefault();
        if (unknown != null)
        {
            throw new ArgumentException($"Unknown option '--{unknown}'.");
        }
        if (headless != values.ContainsKey("socket"))
        {
            throw new ArgumentException("--socket goes with --headless.");
        }
        if (!int.TryParse(values.GetValueOrDefault("port"), out var port) && !headless)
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
            values.GetValueOrDefault("driver") ?? Path.Combine(data, "driver.sock"), data,
            values.TryGetValue("socket", out var socket) ? Path.GetFullPath(socket) : null);
    }
}
