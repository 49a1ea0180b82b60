/*
 * A server message that names its MessageTypes kind and fills itself through Parse.
 */
using System;

using BestHTTP.SignalR.JsonEncoders;

namespace BestHTTP.SignalR.Messages
{
    public interface IServerMessage
    {
        MessageTypes Type { get; }
        void Parse(object data);
    }
}
