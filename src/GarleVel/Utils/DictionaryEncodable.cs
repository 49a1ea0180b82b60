/*
 * Implemented by types that can encode themselves as string-keyed dictionaries.
 */
using System.Collections.Generic;

namespace GarleVel.Utils
{
    public interface DictionaryEncodable
    {
        IDictionary<string, object> Encode();
    }
}
