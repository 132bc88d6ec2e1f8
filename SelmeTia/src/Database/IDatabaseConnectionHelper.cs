using SelmeTia.Api;

namespace SelmeTia.Database
{
    /// <summary>
    /// Implemented by the platform: where the user databases live and on which platform the app runs.
    /// </summary>
    public interface IDatabaseConnectionHelper
    {
        /// <summary>
        /// Folder of the current user databases, apart from Pre0_31DatabaseFolderPath, which holds
        /// the User.sqlite of older versions.
        /// </summary>
        string DatabaseFolderPath { get; }

        /// <summary>
        /// The folder of the old User.sqlite of versions before 0.31
        /// </summary>
        string Pre0_31DatabaseFolderPath { get; }

        bool DidMigrateToAzure { get; set; }

        Platform Platform { get; }

        void InitCurrentPlatform();
    }
}
