using System.Collections.Generic;

namespace BestHTTP.SocketIO.JsonEncoders
{
    /// <summary>
    /// Interface for the SocketIO object's JsonEncoder that can be assigned to.
    /// </summary>
    public interface IJsonEncoder
    {
        /// <summary>
        /// Must deserialize the json string into a List.
        /// </summary>
        List<object> Decode(string json);

        /// <summary>
        /// Must serialize the given object into a json string.
        /// </summary>
        string Encode(List<object> obj);
    }
}
