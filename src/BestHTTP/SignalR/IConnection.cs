/*
 * The connection side that a transport calls: it reports start, reconnect, abort and errors,
 * forwards server messages, builds request URIs per RequestTypes with or without a given
 * transport, prepares requests, and parses responses.
 */
using System;

using BestHTTP;

namespace BestHTTP.SignalR
{
    public interface IConnection
    {
        NegotiationData NegotiationResult { get; }
        JsonEncoders.IJsonEncoder JsonEncoder { get; set; }
        void OnMessage(Messages.IServerMessage msg);
        void TransportStarted();
        void TransportReconnected();
        void TransportAborted();
        void Error(string reason);
        Uri BuildUri(RequestTypes type);
        Uri BuildUri(RequestTypes type, BestHTTP.SignalR.Transports.TransportBase transport);
        HTTPRequest PrepareRequest(HTTPRequest req, RequestTypes type);
        string ParseResponse(string responseStr);
    }
}
