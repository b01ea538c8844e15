namespace Extra.Controls
{
    /// <summary>
    /// Search modes that can be used by <see cref="SearchTextBox"/>.
    /// </summary>
    public enum SearchMode
    {
        /// <summary>
        /// Search as the user types.
        /// </summary>
        Instant,
        /// <summary>
        /// Search when the user presses Enter.
        /// </summary>
        Delayed
    }
}
