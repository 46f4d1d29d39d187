namespace EvsaRix.Platform.Interfaces.FileHandler
{
    /// <summary>
    /// The device's file locations, resolved through DependencyService.
    /// </summary>
    public interface IFileHandler
    {
        /// <summary>
        /// Full path of the app data folder for the given user id (callers may append
        /// sub-folders to the id, e.g. userId + "/Midis").
        /// </summary>
        string GetAppDataPath(string userId);

        /// <summary>
        /// Full path of a file bundled with the app, e.g. "clave.wav" or "roland.sf2". The flag
        /// tells whether an already extracted copy is replaced.
        /// </summary>
        string GetCommonAssetPath(string fileName, bool overwrite = true);

        /// <summary>
        /// Deletes a file given relative to the user's app data folder.
        /// </summary>
        void DeleteFile(string relativePath, string userId);

        /// <summary>
        /// Deletes every file of the user's app data folder.
        /// </summary>
        void DeleteAllFiles(string userId);
    }
}
