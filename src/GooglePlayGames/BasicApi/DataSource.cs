namespace GooglePlayGames.BasicApi
{
    /// <summary>Represents where requested data is read from.</summary>
    public enum DataSource
    {
        /// <summary>
        /// Indicates read data from cache, if data with requested id not found, read from server
        /// then store the read data to the cache.
        /// </summary>
        ReadCacheOrNetwork,

        /// <summary>Read data from server, then store the read data to the cache.</summary>
        ReadNetworkOnly
    }
}
