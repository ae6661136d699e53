namespace Shared.Communication.Rpc;

/// <summary>
/// The code and message of a JSON-RPC error response.
/// </summary>
public class RpcError
{
    public int Code { get; set; }
    public string? Message { get; set; }

    public override string ToString()
    {
        return $"{Code}: {Message}";
    }
}
