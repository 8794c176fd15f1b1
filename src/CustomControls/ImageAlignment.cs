namespace ZalriTix.CustomControls
{
    /// <summary>
    ///     Enumeration for image alignment
    /// </summary>
    public enum ImageAlignment
    {
        /// <summary>
        /// Align the image to the left of text.
        /// </summary>
        Left,
        
        /// <summary>
        /// Align the image to the right of the text.
        /// </summary>
        Right
    }
}
