using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace Braribex.ViveToolkit.TrackParser
{
    /// <summary>
    /// One subtitle track parsed from SRT or WebVTT text.
    /// </summary>
    public class SubtitleParser
    {
        #region Constants

        // hh:mm:ss,mmm --> hh:mm:ss,mmm
        private static readonly Regex SrtTiming = new Regex(
            @"^([0-9]{1,5}):([0-9]{2}):([0-9]{2}),([0-9]{3})[ \t]*-->[ \t]*([0-9]{1,5}):([0-9]{2}):([0-9]{2}),([0-9]{3})[ \t]*$");

        // [hh:]mm:ss.mmm --> [hh:]mm:ss.mmm, then optional cue settings.
        private static readonly Regex VttTiming = new Regex(
            @"^(?:([0-9]{1,5}):)?([0-9]{2}):([0-9]{2})\.([0-9]{3})[ \t]+-->[ \t]+(?:([0-9]{1,5}):)?([0-9]{2}):([0-9]{2})\.([0-9]{3})(?:[ \t].*)?$");

        #endregion



        #region Fields

        private readonly List<SubtitleBlock> _blocks = new List<SubtitleBlock>();

        #endregion



        #region Properties

        /// <summary>
        /// Gets the file's name.
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        /// Gets the tag between the base name and the extension (movie.en.srt gives "en"), else
        /// empty.
        /// </summary>
        public string language { get; private set; }

        #endregion



        #region Constructors

        /// <summary>
        /// Parses the text as WebVTT for a .vtt file, else as SRT.
        /// </summary>
        public SubtitleParser(string filepath, string text)
        {
            name = Path.GetFileName(filepath);
            language = Path.GetExtension(Path.GetFileNameWithoutExtension(name)).TrimStart('.');

            bool webVtt = string.Equals(Path.GetExtension(name), ".vtt", StringComparison.OrdinalIgnoreCase);
            Parse(text, webVtt ? VttTiming : SrtTiming);
        }

        #endregion



        #region Functions

        /// <summary>
        /// Gets the block whose start &lt;= seconds &lt; end, or null between blocks.
        /// </summary>
        public SubtitleBlock GetForTime(float seconds)
        {
            foreach (var block in _blocks)
            {
                if (block.Start <= seconds && seconds < block.End)
                {
                    return block;
                }
            }
            return null;
        }

        /// <summary>
        /// Splits the text into blank-line separated blocks. The timing line is the block's first
        /// line, or its second after a number (SRT) or cue identifier (WebVTT). Blocks without a
        /// valid timing line, the WebVTT header and NOTE blocks among them, are skipped.
        /// </summary>
        private void Parse(string text, Regex timing)
        {
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            var block = new List<string>();
            for (int i = 0; i <= lines.Length; i++)
            {
                if (i < lines.Length && !string.IsNullOrWhiteSpace(lines[i]))
                {
                    block.Add(lines[i]);
                    continue;
                }
                if (block.Count > 0)
                {
                    AddBlock(block, timing);
                    block.Clear();
                }
            }
        }

        private void AddBlock(List<string> lines, Regex timing)
        {
            int index = lines[0].Contains("-->") ? 0 : 1;
            Match match = index < lines.Count ? timing.Match(lines[index]) : Match.Empty;
            if (!match.Success)
            {
                return;
            }
            string text = string.Join("\n", lines.GetRange(index + 1, lines.Count - index - 1));
            _blocks.Add(new SubtitleBlock(ToSeconds(match, 1), ToSeconds(match, 5), text));
        }

        /// <summary>
        /// Converts the four groups from first (hours, minutes, seconds, milliseconds) to seconds;
        /// a missing hours group counts as 0.
        /// </summary>
        private static float ToSeconds(Match match, int first)
        {
            int hours = match.Groups[first].Success ? int.Parse(match.Groups[first].Value, CultureInfo.InvariantCulture) : 0;
            int minutes = int.Parse(match.Groups[first + 1].Value, CultureInfo.InvariantCulture);
            int seconds = int.Parse(match.Groups[first + 2].Value, CultureInfo.InvariantCulture);
            int milliseconds = int.Parse(match.Groups[first + 3].Value, CultureInfo.InvariantCulture);
            return hours * 3600 + minutes * 60 + seconds + milliseconds / 1000f;
        }

        #endregion
    }
}
