/*
 * Supplies the object that serves JSON-RPC calls, typed only as object.
 */
namespace Shared.Service.Interfaces;

public interface IJsonRpcServiceOnConnectionFactory
{
	object CreateService();
}
