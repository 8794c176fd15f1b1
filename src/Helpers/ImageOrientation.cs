/*
 * Enumerates five ways to place an image beside its content.
 */
namespace ZalriTix.Helpers
{
    public enum ImageOrientation
    {
        ImageToLeft = 0,
        ImageOnTop = 1,
        ImageToRight = 2,
        ImageOnBottom = 3,
        ImageCentered = 4
    }
}
