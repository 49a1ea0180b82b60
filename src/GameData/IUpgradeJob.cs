/*
 * An upgrade job that encodes itself as a dictionary of string keys to objects.
 */
using System.Collections.Generic;

namespace GameData
{
    public interface IUpgradeJob
    {
        Dictionary<string, object> Encode();
    }
}
