/*
 * Opens a file given its name, path and extension, returning a bool.
 */
namespace ZalriTix.Interfaces
{
    public interface ISharedFileService
    {
        bool ViewFile(string filename, string filepath, string extension);
    }

}
