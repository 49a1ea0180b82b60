namespace BestHTTP.Logger
{
    /// <summary>
    /// A log level that indicates what kind of message the logger should display on your target medium.
    /// </summary>
    public enum Loglevels
    {
        /// <summary>
        /// Values follow declaration order, from All at 0 to None at 5. Inserting a level shifts
        /// every value after it, including any stored or compared number.
        /// </summary>
        All,
        Information,
        Warning,
        Error,
        Exception,
        None
    }
}
