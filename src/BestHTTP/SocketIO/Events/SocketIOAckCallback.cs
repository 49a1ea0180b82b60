using BestHTTP.SocketIO.JsonEncoders;
using System;

namespace BestHTTP.SocketIO.Events
{
    /// <summary>
    /// Type to store what payload arguments the server expect in their response.
    /// </summary>
    public delegate void SocketIOAckCallback(Socket socket, Packet packet, params object[] args);
}
