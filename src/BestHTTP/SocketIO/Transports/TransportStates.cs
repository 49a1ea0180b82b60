/*
 * Socket.IO transport states; besides Open and Closed, a transport can be Paused.
 */
namespace BestHTTP.SocketIO.Transports
{
    public enum TransportStates
    {
       Connecting, 
       Opening,
       Open, 
       Closed,
       Paused
    }
}
