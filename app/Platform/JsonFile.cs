using Shared.Utility.Json;

namespace Client.Platform;

/// <summary>
/// Reads and writes the JSON files under the data folder. Every file and the folder itself are
/// readable by their owner only, since they hold credentials and certificates.
/// </summary>
public static class JsonFile
{
    private const UnixFileMode OwnerOnly = UnixFileMode.UserRead | UnixFileMode.UserWrite;

    public static void CreateOwnerOnlyDirectory(string path)
    {
        Directory.CreateDirectory(path, OwnerOnly | UnixFileMode.UserExecute);
    }

    /// <summary>
    /// A missing file gives a new T.
    /// </summary>
    public static T Read<T>(string path) where T : new()
    {
        return File.Exists(path) ? Serializer.ToObject<T>(File.ReadAllText(path)) ?? new T() : new T();
    }

    /// <summary>
    /// Writes beside the file first and then replaces it, so a crash never leaves half a file.
    /// </summary>
    public static void Write(string path, object value)
    {
        WriteText(path, Serializer.ToJson(value, Serializer.IndentedJson));
    }

    public static void WriteText(string path, string text)
    {
        var temporaryPath = path + ".tmp";
        File.Delete(temporaryPath);
        using (var stream = new FileStream(temporaryPath, new FileStreamOptions
               {
                   Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = OwnerOnly
               }))
        using (var writer = new StreamWriter(stream))
        {
            writer.Write(text);
        }
        File.Move(temporaryPath, path, overwrite: true);
    }
}
