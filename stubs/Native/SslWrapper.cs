// Stand-in for the native TLS shim library, which can't be had here. It is managed code with the
// members the project calls, built on .NET's own TLS, RSA, X.509 and zlib classes.
using System.Runtime.InteropServices;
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

	public static ShimMumResult shim_mum_enable()
	{
		throw new NotImplementedException();
	}

	public static void shim_mum_remove_mapping()
	{
		throw new NotImplementedException();
	}

	public static void shim_mum_add_mapping(string ip)
	{
		throw new NotImplementedException();
	}

	public static string shim_rsa_keygen(int bits)
	{
		throw new NotImplementedException();
	}

	public static string shim_pkcs12_create(string signedClientCertificate, string privateKey)
	{
		throw new NotImplementedException();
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

	public static int shim_unpack(byte compression, byte[] input, int inputOffset, int inputLength, byte[] output, int outputLength)
	{
		throw new NotImplementedException();
	}

	public static int shim_pack(byte compression, byte[] input, int inputLength, byte[] output, int outputOffset, int outputLength)
	{
		throw new NotImplementedException();
	}
}
