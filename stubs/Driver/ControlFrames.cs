// Part of the VPN driver stand-in (see Program.cs), also compiled into the controller stand-in's
// gateway listener: the control frames a gateway tunnel carries, [250, subtype, len_hi, len_lo,
// payload], as src/Proxy/VpnProxySite.cs reads and writes them.
using System.IO.Compression;
using System.Text;

namespace DriverStandIn;

/// <summary>
/// One received frame. Json holds the text of a JSON-RPC frame, reassembled from fragments and
/// unpacked when it came compressed.
/// </summary>
public record ControlFrame(byte Subtype, byte[] Payload, string? Json);

/// <summary>
/// Reads and writes control frames on one tunnel stream. Writes are serialized; reads belong to
/// one reader.
/// </summary>
public sealed class ControlFrameStream(Stream stream)
{
    public const byte Control = 250;
    public const byte Ready = 0;
    public const byte Ping = 2;
    public const byte Pong = 3;
    public const byte Rules = 4;
    public const byte Routes = 5;
    public const byte JsonRpc = 7;
    public const byte Fragment = 8;
    private const byte Uncompressed = 0;
    private const byte Zlib = 2;
    private const int FragmentHeaderSize = 6;
    private const int MaxFragmentData = ushort.MaxValue - FragmentHeaderSize;

    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private MemoryStream? _fragments;
    private byte _fragmentSubtype;
    private byte _fragmentCompression;

    public async Task WriteAsync(byte subtype, ReadOnlyMemory<byte> payload)
    {
        var frame = new byte[4 + payload.Length];
        frame[0] = Control;
        frame[1] = subtype;
        frame[2] = (byte)(payload.Length >> 8);
        frame[3] = (byte)payload.Length;
        payload.CopyTo(frame.AsMemory(4));
        await _writeLock.WaitAsync();
        try
        {
            await stream.WriteAsync(frame);
            await stream.FlushAsync();
        }
        finally
        {
            _writeLock.Release();
        }
    }

    /// <summary>
    /// Text over 100 bytes goes zlib-packed when that is shorter; a payload that does not fit a
    /// frame's 16-bit length goes as fragments, each with the inner subtype, the compression and
    /// the count of bytes still to come.
    /// </summary>
    public async Task WriteJsonAsync(string json)
    {
        var data = Encoding.UTF8.GetBytes(json);
        var compression = Uncompressed;
        if (data.Length > 100)
        {
            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, leaveOpen: true))
            {
                zlib.Write(data);
            }
            if (packed.Length < data.Length)
            {
                data = packed.ToArray();
                compression = Zlib;
            }
        }

        if (data.Length + 1 <= ushort.MaxValue)
        {
            await WriteAsync(JsonRpc, new[] { compression }.Concat(data).ToArray());
            return;
        }

        for (var position = 0; position < data.Length; position += MaxFragmentData)
        {
            var length = Math.Min(MaxFragmentData, data.Length - position);
            var remaining = data.Length - position - length;
            var fragment = new byte[FragmentHeaderSize + length];
            fragment[0] = JsonRpc;
            fragment[1] = compression;
            fragment[2] = (byte)(remaining >> 24);
            fragment[3] = (byte)(remaining >> 16);
            fragment[4] = (byte)(remaining >> 8);
            fragment[5] = (byte)remaining;
            data.AsSpan(position, length).CopyTo(fragment.AsSpan(FragmentHeaderSize));
            await WriteAsync(Fragment, fragment);
        }
    }

    /// <summary>
    /// The next whole frame; fragments are collected until their last one. Null at end of stream.
    /// </summary>
    public async Task<ControlFrame?> ReadAsync()
    {
        while (true)
        {
            var header = new byte[4];
            if (await stream.ReadAtLeastAsync(header, 4, throwOnEndOfStream: false) < 4)
            {
                return null;
            }
            if (header[0] != Control)
            {
                throw new InvalidDataException($"Not a control frame (type {header[0]}).");
            }
            var payload = new byte[header[2] << 8 | header[3]];
            await stream.ReadExactlyAsync(payload);

            if (header[1] == JsonRpc && payload.Length > 1)
            {
                return new ControlFrame(JsonRpc, payload, Unpack(payload[0], payload.AsSpan(1)));
            }
            if (header[1] != Fragment)
            {
                return new ControlFrame(header[1], payload, null);
            }
            if (payload.Length <= FragmentHeaderSize)
            {
                throw new InvalidDataException("Too short fragment.");
            }

            if (_fragments == null)
            {
                _fragments = new MemoryStream();
                _fragmentSubtype = payload[0];
                _fragmentCompression = payload[1];
            }
            _fragments.Write(payload.AsSpan(FragmentHeaderSize));
            var remaining = payload[2] << 24 | payload[3] << 16 | payload[4] << 8 | payload[5];
            if (remaining == 0)
            {
                var data = _fragments.ToArray();
                _fragments = null;
                return _fragmentSubtype == JsonRpc
                    ? new ControlFrame(JsonRpc, data, Unpack(_fragmentCompression, data))
                    : new ControlFrame(_fragmentSubtype, data, null);
            }
        }
    }

    private static string Unpack(byte compression, ReadOnlySpan<byte> data)
    {
        switch (compression)
        {
            case Uncompressed:
                return Encoding.UTF8.GetString(data);
            case Zlib:
                using (var zlib = new ZLibStream(new MemoryStream(data.ToArray()), CompressionMode.Decompress))
                using (var reader = new StreamReader(zlib, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            default:
                throw new InvalidDataException($"Unknown compression {compression}.");
        }
    }
}
