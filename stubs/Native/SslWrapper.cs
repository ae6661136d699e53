// Stand-in for the native TLS shim library, which can't be had here. It is managed code with the
// members the project calls, built on .NET's own TLS, RSA, X.509 and zlib classes.
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Shared.Vpn;

namespace Shared.Ssl;

public static class SslWrapper
{
	public delegate void LogCallback(string text);

	public enum ShimLogLevel
	{
		Level0,
		Level1,
		Level2
	}

	public enum ShimMumResult
	{
		Success,
		NO_DLL,
		Failed
	}

	private static LogCallback? _logCallback;

	public static string shim_get_ssl_version()
	{
		return $".NET SslStream on {RuntimeInformation.OSDescription}";
	}

	public static void shim_set_log_callback(LogCallback callback, ShimLogLevel level)
	{
		_logCallback = callback;
		_logCallback($"Log callback set at {level}.");
	}

	/// <summary>
	/// No multi-user filter is installed on this machine.
	/// </summary>
	public static ShimMumResult shim_mum_enable()
	{
		return ShimMumResult.NO_DLL;
	}

	public static void shim_mum_remove_mapping()
	{
		// No-op: without a multi-user filter (shim_mum_enable answers NO_DLL) there is no mapping.
	}

	public static void shim_mum_add_mapping(string ip)
	{
		// No-op: without a multi-user filter (shim_mum_enable answers NO_DLL) there is no mapping.
	}

	/// <summary>
	/// A new RSA key pair as "&lt;private key PEM (PKCS#8)&gt;,&lt;public key PEM (SubjectPublicKeyInfo)&gt;".
	/// </summary>
	public static string shim_rsa_keygen(int bits)
	{
		using var rsa = RSA.Create(bits);
		return rsa.ExportPkcs8PrivateKeyPem() + "," + rsa.ExportSubjectPublicKeyInfoPem();
	}

	/// <summary>
	/// The signed certificate PEM with its private key PEM as a PKCS#12 without password, given as
	/// base64 text. Whoever reads it back (secure storage, shim_connect, the driver stand-in)
	/// decodes it with Convert.FromBase64String and X509CertificateLoader.LoadPkcs12(bytes, null).
	/// </summary>
	public static string shim_pkcs12_create(string signedClientCertificate, string privateKey)
	{
		using var certificate = X509Certificate2.CreateFromPem(signedClientCertificate, privateKey);
		return Convert.ToBase64String(certificate.Export(X509ContentType.Pkcs12));
	}

	public static void shim_log_device(string message)
	{
		_logCallback?.Invoke(message);
	}

	/// <summary>
	/// One TLS connection to a gateway. The stand-in speaks TLS only, so DTLS and QUIC gateways
	/// are reached over TLS too.
	/// </summary>
	private sealed class Tunnel(TcpClient tcp, SslStream tls)
	{
		public readonly TcpClient Tcp = tcp;
		public readonly SslStream Tls = tls;
		public readonly object WriteLock = new();
	}

	private static readonly ConcurrentDictionary<uint, Tunnel> Tunnels = new();
	private static int _lastTunnel;

	/// <summary>
	/// A TLS connection to ip (or host when ip is empty) with the client PKCS#12 (base64, as
	/// shim_pkcs12_create gives it); the gateway's certificate must chain to the CA PEM and, when
	/// a host is given, be issued for it. Returns the tunnel handle, or 0 with the error code of
	/// a certificate fault (None when the gateway can't be reached).
	/// </summary>
	public static uint shim_connect(string name, string host, string ip, int port, int timeoutSeconds, bool flag, bool useDtls, bool useQuic,
		string p12, string ca, string? spaMode, string? spaName, string? spaKey, string? reserved, string clientVersion, string? connectionBrokers,
		out VpnDriverError error)
	{
		error = new VpnDriverError { VpnErrorCode = VpnErrorCode.BadClientCertificate };
		var tcp = new TcpClient();
		try
		{
			var certificate = X509CertificateLoader.LoadPkcs12(Convert.FromBase64String(p12), null);
			error.VpnErrorCode = VpnErrorCode.BadCACertificate;
			var authorities = new X509Certificate2Collection();
			authorities.ImportFromPem(ca);
			if (authorities.Count == 0)
			{
				throw new CryptographicException("The CA PEM holds no certificate.");
			}
			error.VpnErrorCode = VpnErrorCode.None;

			using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(timeoutSeconds));
			tcp.ConnectAsync(string.IsNullOrEmpty(ip) ? host : ip, port, timeout.Token).AsTask().GetAwaiter().GetResult();
			var tls = new SslStream(tcp.GetStream(), false);
			var failure = VpnErrorCode.None;
			tls.AuthenticateAsClientAsync(new SslClientAuthenticationOptions
			{
				TargetHost = string.IsNullOrEmpty(host) ? ip : host,
				LocalCertificateSelectionCallback = (_, _, _, _, _) => certificate,
				RemoteCertificateValidationCallback = (_, serverCertificate, _, errors) =>
				{
					failure = CheckServer(serverCertificate, !string.IsNullOrEmpty(host) && errors.HasFlag(SslPolicyErrors.RemoteCertificateNameMismatch), authorities);
					return failure == VpnErrorCode.None;
				}
			}, timeout.Token).GetAwaiter().GetResult();

			var tunnel = (uint)Interlocked.Increment(ref _lastTunnel);
			Tunnels[tunnel] = new Tunnel(tcp, tls);
			shim_log_device($"{name}: tunnel {tunnel} to {host} ({ip}):{port} open, {tls.SslProtocol}");
			return tunnel;
		}
		catch (Exception e) when (e is IOException or SocketException or AuthenticationException or CryptographicException or FormatException or OperationCanceledException)
		{
			if (e is AuthenticationException && error.VpnErrorCode == VpnErrorCode.None)
			{
				error.VpnErrorCode = VpnErrorCode.BadServerCertificate;
			}
			shim_log_device($"{name}: connecting to {host} ({ip}):{port} failed: {e.Message}");
			tcp.Dispose();
			return 0;
		}
	}

	private static VpnErrorCode CheckServer(X509Certificate? serverCertificate, bool nameMismatch, X509Certificate2Collection authorities)
	{
		if (serverCertificate == null)
		{
			return VpnErrorCode.BadServerCertificate;
		}
		if (nameMismatch)
		{
			return VpnErrorCode.ServerNameError;
		}
		using var chain = new X509Chain();
		chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
		chain.ChainPolicy.CustomTrustStore.AddRange(authorities);
		chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
		return chain.Build(X509CertificateLoader.LoadCertificate(serverCertificate.GetRawCertData())) ? VpnErrorCode.None : VpnErrorCode.BadServerCertificate;
	}

	public static void shim_disconnect(uint tunnel)
	{
		if (Tunnels.TryRemove(tunnel, out var closed))
		{
			closed.Tls.Dispose();
			closed.Tcp.Dispose();
			shim_log_device($"tunnel {tunnel} closed");
		}
	}

	/// <summary>
	/// The NAT mode comes from the SPA knock's answer; the stand-in knocks on no gateway (it has
	/// no SPA), so no tunnel has one.
	/// </summary>
	public static string? shim_get_nat_mode(uint tunnel)
	{
		return null;
	}

	/// <summary>
	/// The count of bytes written, -1 when the tunnel is closed or the write fails.
	/// </summary>
	public static int shim_write(uint tunnel, byte[] data, int length)
	{
		if (!Tunnels.TryGetValue(tunnel, out var open))
		{
			return -1;
		}
		try
		{
			lock (open.WriteLock)
			{
				open.Tls.Write(data, 0, length);
				open.Tls.Flush();
			}
			return length;
		}
		catch (Exception e) when (e is IOException or ObjectDisposedException)
		{
			shim_log_device($"tunnel {tunnel}: write failed: {e.Message}");
			return -1;
		}
	}

	/// <summary>
	/// For the proxy stand-in (SdpProxyWrapper): the tunnel's next frame, its 4-byte header
	/// [type, subtype, length high, length low] with the payload; null at the end of the tunnel.
	/// </summary>
	internal static byte[]? ReadFrame(uint tunnel)
	{
		if (!Tunnels.TryGetValue(tunnel, out var open))
		{
			return null;
		}
		try
		{
			var header = new byte[4];
			if (open.Tls.ReadAtLeast(header, 4, throwOnEndOfStream: false) < 4)
			{
				return null;
			}
			var frame = new byte[4 + (header[2] << 8 | header[3])];
			header.CopyTo(frame, 0);
			open.Tls.ReadExactly(frame, 4, frame.Length - 4);
			return frame;
		}
		catch (Exception e) when (e is IOException or ObjectDisposedException)
		{
			return null;
		}
	}

	private const byte Uncompressed = 0;
	private const byte Zlib = 2;

	/// <summary>
	/// Writes the unpacked bytes to the start of output and returns their count; -1 for an unknown
	/// compression, corrupt data or more than outputLength bytes.
	/// </summary>
	public static int shim_unpack(byte compression, byte[] input, int inputOffset, int inputLength, byte[] output, int outputLength)
	{
		try
		{
			var source = new MemoryStream(input, inputOffset, inputLength);
			using Stream reader = compression switch
			{
				Uncompressed => source,
				Zlib => new ZLibStream(source, CompressionMode.Decompress),
				_ => throw new InvalidDataException($"Unknown compression {compression}.")
			};
			var length = reader.ReadAtLeast(output.AsSpan(0, outputLength), outputLength, throwOnEndOfStream: false);
			return length == outputLength && reader.ReadByte() >= 0 ? -1 : length;
		}
		catch (InvalidDataException)
		{
			return -1;
		}
	}

	/// <summary>
	/// Writes the packed bytes at output[outputOffset] and returns their count; -1 for an unknown
	/// compression or when they need more than outputLength bytes.
	/// </summary>
	public static int shim_pack(byte compression, byte[] input, int inputLength, byte[] output, int outputOffset, int outputLength)
	{
		var packed = new MemoryStream();
		switch (compression)
		{
			case Uncompressed:
				packed.Write(input, 0, inputLength);
				break;
			case Zlib:
				using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, leaveOpen: true))
				{
					zlib.Write(input, 0, inputLength);
				}
				break;
			default:
				return -1;
		}

		if (packed.Length > outputLength)
		{
			return -1;
		}

		packed.GetBuffer().AsSpan(0, (int)packed.Length).CopyTo(output.AsSpan(outputOffset));
		return (int)packed.Length;
	}
}
