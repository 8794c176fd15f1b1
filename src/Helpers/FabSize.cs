namespace ZalriTix.Helpers
{
    /// <summary>
    /// Sizes of Button
    /// </summary>
    public enum FabSize
    {
        /// <summary>
        /// Normal is value zero, so an unset FabSize defaults to Normal.
        /// </summary>
        Normal,
        Mini,
    }
}
