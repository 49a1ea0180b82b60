namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>Represents the visibility status of event.</summary>
    public enum EventVisibility : int
    {
        /// <summary>The status indicating the event is hidden</summary>
        Hidden = 1,

        /// <summary>The status indicating the event is revealed</summary>
        Revealed = 2
    }
}
