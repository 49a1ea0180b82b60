namespace BestHTTP.SocketIO.Events
{
    /// <summary>
    /// Callback type for single events.
    /// </summary>
    public delegate void SocketIOCallback(Socket socket, Packet packet, params object[] args);
}
