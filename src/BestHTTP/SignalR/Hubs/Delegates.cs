using BestHTTP.SignalR.JsonEncoders;
using BestHTTP.SignalR.Messages;

namespace BestHTTP.SignalR.Hubs
{
    /// <summary>
    /// Delegate used in the Hub's OnMethodCallCallback event.
    /// </summary>
    /// <param name="hub">Sender hub.</param>
    /// <param name="methodCall">Contains the method name and the parameters in Argument field.</param>
    public delegate void OnMethodCallCallbackDelegate(Hub hub, MethodCallMessage methodCall);

    /// <summary>
    /// Called when the server call a client side function.
    /// </summary>
    /// <param name="hub">Hub that the event is sent through.</param>
    /// <param name="method">MethodName</param>
    /// <param name="args">Multiple object for the arguments. Get it in the callback by indexing the arguments.</param>
    public delegate void OnMethodCallDelegate(Hub hub, string method, params object[] args);
    
    /// <summary>
    /// Delegate used in the Hub's OnMethodFailedCallback event. Called when a client side method invocation fails.
    /// </summary>
    /// <param name="hub">Sender hub.</param>
    /// <param name="error">Error object.</param>
    public delegate void OnMethodFailedDelegate(Hub hub, ClientMessage originalMessage, FailureMessage error);
    
    /// <summary>
    /// Called when a hub message has an error.
    /// </summary>
    /// <param name="hub">Hub that the event is sent through.</param>
    /// <param name="originialMessage">The original message that the progress callback odd for.</param>
    /// <param name="progress">Full progress and a percent value. It can contain arbitrary data.</param>
    public delegate void OnMethodProgressDelegate(Hub hub, ClientMessage originialMessage, ProgressMessage progress);

    /// <summary>
    /// Called when a client hub method invocation is successfull.
    /// </summary>
    /// <param name="hub">Sender hub.</param>
    /// <param name="result">Arbitrary result message. It can contain arbitrary data.</param>
    public delegate void OnMethodResultDelegate(Hub hub, ClientMessage originalMessage, ResultMessage result);
}
