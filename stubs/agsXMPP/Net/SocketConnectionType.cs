/*
 * Stands in for the agsXMPP library: how a connection reaches the server. Only a direct TCP
 * socket is offered.
 */
namespace agsXMPP.Net
{
    public enum SocketConnectionType
    {
        Direct
    }
}
