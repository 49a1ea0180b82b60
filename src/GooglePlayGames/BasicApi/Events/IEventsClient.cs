namespace GooglePlayGames.BasicApi.Events
{
    using System;
    using System.Collections.Generic;

    /// <summary>Interface for a client providing calls for accessing player's events.</summary>
    public interface IEventsClient
    {
        /// <summary>
        /// Fetches all events associated with the game or application, including events which have
        /// a zero count.
        /// </summary>
        /// <param name="source">The Data source option.</param>
        /// <param name="callback">Handle the callback from the asynchronous call.</param>
        void FetchAllEvents(DataSource source,
            Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>Fetches the specified event.</summary>
        /// <param name="source">The Data source option.</param>
        /// <param name="eventId">Event id.</param>
        /// <param name="callback">Handle the callback from the asynchronous call.</param>
        void FetchEvent(DataSource source, string eventId,
            Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increments the event with the given event id with the given number of steps. This method
        /// modifies a local cache, and the changes will be sent to the server during the next upload
        /// event (30s).
        /// When later fetches to incrementEvent are made, the appropriate amount will be added to the
        /// count in the then-current cache. This allows operations such as "+5" and "-3" to be merged
        /// into a single update that will later be sent to the server. No refreshing of the cache is
        /// done. Do not use this as a way to keep score, as half-finished events will be sent which
        /// will distort the progress on Leaderboards, etc.
        /// </summary>
        /// <param name="eventId">Event id.</param>
        /// <param name="stepsToIncrement">Steps to increment.</param>
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }
}
