namespace ZalriTix.CustomControls.FAMenu
{
    /// <summary>
    ///     Button size.
    /// </summary>
    public enum ButtonSize
    {
        /// <summary>
        ///     Mini size.
        /// </summary>
        Mini,

        /// <summary>
        ///     Default size.
        /// </summary>
        Default
    }
}
