using System.Collections.Generic;

namespace Braribex.ViveToolkit.TrackParser
{
    /// <summary>
    /// The subtitle tracks loaded for one media, and which of them is shown.
    /// </summary>
    public class SubtitleManager
    {
        #region Fields

        private readonly List<SubtitleParser> _parsers = new List<SubtitleParser>();

        #endregion



        #region Properties

        /// <summary>
        /// Gets the number of loaded tracks.
        /// </summary>
        public int Count { get { return _parsers.Count; } }

        /// <summary>
        /// Gets the index of the selected track, -1 for none.
        /// </summary>
        public int selectedIndex { get; private set; } = -1;

        /// <summary>
        /// Gets the selected track's parser, or null when none is selected.
        /// </summary>
        public SubtitleParser subtitleParser { get { return selectedIndex >= 0 ? _parsers[selectedIndex] : null; } }

        #endregion



        #region Functions

        /// <summary>
        /// Parses the text as a track in the format of the file's extension; the first track
        /// added becomes the selected one.
        /// </summary>
        public void Add(string filepath, string text)
        {
            _parsers.Add(new SubtitleParser(filepath, text));
            if (_parsers.Count == 1)
            {
                selectedIndex = 0;
            }
        }

        /// <summary>
        /// Drops every track and the selection.
        /// </summary>
        public void Clear()
        {
            _parsers.Clear();
            selectedIndex = -1;
        }

        /// <summary>
        /// Returns the track's parser, or null for an index out of range; with select true the
        /// track (or, for null, no track) becomes the selected one.
        /// </summary>
        public SubtitleParser Select(int index, bool select)
        {
            SubtitleParser parser = index >= 0 && index < _parsers.Count ? _parsers[index] : null;
            if (select)
            {
                selectedIndex = parser != null ? index : -1;
            }
            return parser;
        }

        #endregion
    }
}
