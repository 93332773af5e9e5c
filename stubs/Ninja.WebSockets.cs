// Stand-in for Ninja.WebSockets, which no package registry serves: only the client factory that
// JALVERANinjaWebSocketClient calls. The connection itself is the framework's ClientWebSocket.
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Ninja.WebSockets
{
    public class WebSocketClientOptions
    {
    }

    public class WebSocketClientFactory
    {
        public async Task<WebSocket> ConnectAsync(Uri uri, WebSocketClientOptions options, CancellationToken token)
        {
            ClientWebSocket webSocket = new ClientWebSocket();
            await webSocket.ConnectAsync(uri, token).ConfigureAwait(false);
            return webSocket;
        }
    }
}
