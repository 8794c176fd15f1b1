/*
 * Maps a file name to a path, as each implementation decides.
 */
namespace ZalriTix.Interfaces
{
    public interface IFileStore
    {
        string GetFilePath(string strFileName);
    }
}
