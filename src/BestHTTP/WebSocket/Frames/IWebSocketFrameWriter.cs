using System;

namespace BestHTTP.WebSocket.Frames
{
    public interface IWebSocketFrameWriter
    {
        /// <summary>
        /// Type of the frame.
        /// </summary>
        WebSocketFrameTypes Type { get; }
        
        /// <summary>
        /// Must return a byte array that the websocket can send to the remote server.
        /// </summary>
        byte[] Get();
    }

}
