namespace Braribex.ViveToolkit.TrackParser
{
    /// <summary>
    /// One cue of a subtitle track: its text shown from Start (inclusive) to End (exclusive).
    /// </summary>
    public class SubtitleBlock
    {
        #region Properties

        /// <summary>
        /// Start time in seconds.
        /// </summary>
        public float Start { get; private set; }

        /// <summary>
        /// End time in seconds.
        /// </summary>
        public float End { get; private set; }

        /// <summary>
        /// The block's text lines joined with "\n".
        /// </summary>
        public string Text { get; private set; }

        #endregion



        #region Constructors

        public SubtitleBlock(float start, float end, string text)
        {
            Start = start;
            End = end;
            Text = text;
        }

        #endregion
    }
}
