/*
 * A hub bound to a Connection: it sends ClientMessage calls, answers whether a message id was
 * sent, closes, and receives server method calls and messages.
 */
using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR.Hubs
{
    public interface IHub
    {
        Connection Connection { get; set; }

        void Call(ClientMessage msg);
        
        bool HasSentMessageId(ulong id);
        void Close();
        
        void OnMethod(MethodCallMessage msg);
        void OnMessage(IServerMessage msg);
    }
}
