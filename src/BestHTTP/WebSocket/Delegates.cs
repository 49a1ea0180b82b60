using BestHTTP.WebSocket.Frames;
using System;

namespace BestHTTP.WebSocket
{
    /// <summary>
    /// This event is called when a binary message is sent or received from the websocket server.
    /// </summary>
    public delegate void OnWebSocketBinaryDelegate(WebSocket webSocket, byte[] data);

    /// <summary>
    /// This event is called when the websocket is closed gracefully.
    /// </summary>
    public delegate void OnWebSocketClosedDelegate(WebSocket webSocket, UInt16 code, string message);

    /// <summary>
    /// This event is called when a exception is happen in the web socket communication. This will be the last event where you can use the websocket object.
    /// </summary>
    public delegate void OnWebSocketErrorDelegate(WebSocket webSocket, Exception ex);

    /// <summary>
    /// On Error event with a textual description of the reason of the failure.
    /// </summary>
    public delegate void OnWebSocketErrorDescriptionDelegate(WebSocket webSocket, string reason);

    /// <summary>
    /// The event is called when the plugin reads an incomplete frame from the stream. Usually it's indicates an insufficient buffer size.
    /// </summary>
    public delegate void OnWebSocketIncompleteFrameDelegate(WebSocket webSocket, WebSocketFrameReader frame);

    /// <summary>
    /// This event is called when a message is sent or received from the websocket server.
    /// </summary>
    public delegate void OnWebSocketMessageDelegate(WebSocket webSocket, string message);

    /// <summary>
    /// All event is called when the websocket is successfully open and the handshake is accepted by the remote server.
    /// </summary>
    public delegate void OnWebSocketOpenDelegate(WebSocket webSocket);
}
