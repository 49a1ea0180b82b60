using System.Collections.Generic;

namespace BestHTTP.SignalR.JsonEncoders
{
    /// <summary>
    /// Interface to provide better usability for 3rd party Json libraries.
    /// </summary>
    public interface IJsonEncoder
    {
        /// <summary>
        /// Must serialize obj into a Json string.
        /// </summary>
        /// <param name="obj">JSon.net can serialize object, array based collections and dictionaries. Also it can handle primitive data types (that is accaptable as additional arguments by the signalr plugin)</param>
        /// <returns>Returns the object as a Json string.</returns>
        string Encode(object obj);

        /// <summary>
        /// It must deserialize the json message into a Dictionary.
        /// </summary>
        /// <param name="json">The json string that have to deserialize.</param>
        /// <returns>A Dictionary that contains all necessary values in a dictionary, as specialized.</returns>
        IDictionary<string, object> DecodeMessage(string json);
    }
}
