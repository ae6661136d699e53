// Stand-in for the native TLS shim library, which can't be had here. It is managed code with the
// members the project calls, built on .NET's own TLS, RSA, X.509 and zlib classes.
using System.IO.Compression;
using System.Runtime.InteropServices;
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
		throw new NotImplementedException();
	}

	public static uint shim_connect(string name, string host, string ip, int port, int timeoutSeconds, bool flag, bool useDtls, bool useQuic,
		string p12, string ca, string? spaMode, string? spaName, string? spaKey, string? reserved, string clientVersion, string? connectionBrokers,
		out VpnDriverError error)
	{
		throw new NotImplementedException();
	}

	public static void shim_disconnect(uint tunnel)
	{
		throw new NotImplementedException();
	}

	public static string? shim_get_nat_mode(uint tunnel)
	{
		throw new NotImplementedException();
	}

	public static int shim_write(uint tunnel, byte[] data, int length)
	{
		throw new NotImplementedException();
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
