using System.IO;

namespace Braribex.ViveToolkit.TrackParser
{
    /// <summary>
    /// File access for subtitle tracks.
    /// </summary>
    public static class TrackFileSystem
    {
        #region Functions

        /// <summary>
        /// Reads the whole file as UTF-8, or in the encoding its byte-order mark names.
        /// </summary>
        public static string GetTextFile(string path)
        {
            return File.ReadAllText(path);
        }

        #endregion
    }
}
