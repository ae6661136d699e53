/*
 * The kind of client running; the Web client, for one, runs no device scripts.
 */
namespace Shared.Client.App;

public enum ClientType
{
    Full,
    Lite,
    Web,
    Sso,
    Connector,
    Headless
}
