// BestHTTP stand-in: bare declarations of the SignalR, Server-Sent Events, Socket.IO and WebSocket types named by the BestHTTP pieces in src/BestHTTP; the game uses none of them, so they have no members.
namespace BestHTTP.ServerSentEvents
{
	public class EventSource { }
	public class Message { }
}

namespace BestHTTP.SignalR
{
	public class Connection { }
	public class NegotiationData { }
}

namespace BestHTTP.SignalR.Hubs
{
	public class Hub { }
}

namespace BestHTTP.SignalR.Messages
{
	public struct ClientMessage { }
	public class FailureMessage { }
	public class MethodCallMessage { }
	public class ProgressMessage { }
	public class ResultMessage { }
}

namespace BestHTTP.SignalR.Transports
{
	public class TransportBase { }
	public enum TransportStates { }
}

namespace BestHTTP.SocketIO
{
	public class Packet { }
	public class Socket { }
}

namespace BestHTTP.WebSocket
{
	public class WebSocket { }
}

namespace BestHTTP.WebSocket.Frames
{
	public class WebSocketFrameReader { }
	public enum WebSocketFrameTypes { }
}
