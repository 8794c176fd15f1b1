namespace ZalriTix.CustomControls
{
    /// <summary>
    /// The way gradients orient themselves
    /// </summary>
    public enum GradientOrientation
    {
        /// <summary>
        /// Vertical is value zero, so unset orientation fields default to it.
        /// </summary>
        Vertical,
        Horizontal
    }
}
