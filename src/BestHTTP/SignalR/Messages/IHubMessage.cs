namespace BestHTTP.SignalR.Messages
{
    public interface IHubMessage
    {
        /// <summary>
        /// A continuous number increamented by the client. It's the message Id.
        /// </summary>
        ulong InvocationId { get; }
    }
}
