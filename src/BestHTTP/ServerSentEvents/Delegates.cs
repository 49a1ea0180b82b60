namespace BestHTTP.ServerSentEvents
{
    /// <summary>
    /// Describes a callback used to deliver <see cref="BestHTTP.ServerSentEvents.EventSource.OnError"/> events of an <see cref="BestHTTP.ServerSentEvents.EventSource"/> object.
    /// </summary>
    public delegate void OnErrorDelegate(EventSource eventSource, string error);

    /// <summary>
    /// Describes a callback used to deliver any <see cref="BestHTTP.ServerSentEvents.EventSource"/> events based on the passed connection callback to an <see cref="BestHTTP.ServerSentEvents.EventSource"/> object.
    /// </summary>
    public delegate void OnEventDelegate(EventSource eventSource, Message message);

    /// <summary>
    /// Describes a callback used to deliver <see cref="BestHTTP.ServerSentEvents.EventSource.OnOpen"/>, <see cref="BestHTTP.ServerSentEvents.EventSource.OnRetry"/> and <see cref="BestHTTP.ServerSentEvents.EventSource.OnClosed"/> events of an <see cref="BestHTTP.ServerSentEvents.EventSource"/> object.
    /// </summary>
    public delegate void OnGeneralEventDelegate(EventSource eventSource);

    /// <summary>
    /// Describes a callback used to deliver <see cref="BestHTTP.ServerSentEvents.EventSource.OnMessage"/> events of an <see cref="BestHTTP.ServerSentEvents.EventSource"/> object.
    /// </summary>
    public delegate void OnMessageDelegate(EventSource eventSource, Message message);

    /// <summary>
    /// On retry a this delegate will be called. It has to return true if the retry process should go on.
    /// </summary>
    public delegate bool OnRetryDelegate(EventSource eventSource);

    /// <summary>
    /// Describes a callback used to deliver <see cref="BestHTTP.ServerSentEvents.EventSource.OnStateChanged"/> events of an <see cref="BestHTTP.ServerSentEvents.EventSource"/> object.
    /// </summary>
    public delegate void OnStateChangedDelegate(EventSource eventSource, States oldState, States newState);
}
