using System.Threading.Tasks;

namespace ZalriTix.Interfaces
{
    /// <summary>
    /// Platform-specific contract for app-store version checks and opening the store listing.
    /// </summary>
    public interface ILatestVersion
    {

        string InstalledVersionNumber { get; }

        /// <summary>
        /// Determines if your app is the latest version on the app store it is installed on
        /// </summary>
        Task<bool> IsUsingLatestVersion();

        /// <summary>
        /// Gets the latest version number of your app that is on a app store
        /// </summary>
        Task<string> GetLatestVersionNumber();

        /// <summary>
        /// Gets latest version number for another app on the store
        /// </summary>
        Task<string> GetLatestVersionNumber(string appName);

        /// <summary>
        /// Opens your app in an app store
        /// </summary>
        Task OpenAppInStore();
        /// <summary>
        /// Opens the store listing of another app, named by appName.
        /// </summary>
        Task OpenAppInStore(string appName);

    }
}
