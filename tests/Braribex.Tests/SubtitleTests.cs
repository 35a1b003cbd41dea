/*
 * Tests subtitles at two levels: a media player that finds subtitle files beside a local video and
 * writes the current cue into a Text under its target canvas, and SubtitleParser on SRT and WebVTT
 * text directly. The player test selects tracks by index, seeks and stops, checking the shown line
 * after frames run, while the parser test checks lookups by time.
 */
using System.IO;
using System.Linq;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.TrackParser;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Braribex.Tests
{
    public class SubtitleTests : EngineTest
    {
        [Fact]
        public void LocalVideo_ShowsSubtitleLines_SelectsTracks_StopClears()
        {
            string dir = Path.Combine(dataPath, "videos");
            Directory.CreateDirectory(dir);
            string video = Path.Combine(dir, "movie.mp4");
            Mp4Header.WriteMinimal(video, 20, 320, 240);
            File.WriteAllText(Path.Combine(dir, "movie.srt"),
                "1\n00:00:01,000 --> 00:00:02,000\nFirst line\n\n2\n00:00:05,000 --> 00:00:07,000\nSecond\nline\n");
            File.WriteAllText(Path.Combine(dir, "movie.en.vtt"), "WEBVTT\n\n00:04.000 --> 00:08.000\nEnglish line\n");
            // Not named after the video, so it is not one of the movie's tracks.
            File.WriteAllText(Path.Combine(dir, "other.srt"), "1\n00:00:00,000 --> 00:00:20,000\nOther\n");

            var canvas = new GameObject("Subtitles").AddComponent<Canvas>();
            var text = new GameObject("Line").AddComponent<Text>();
            text.transform.SetParent(canvas.transform, false);
            text.text = "left over";
            var player = Make<MediaPlayer>("Player");
            Set(player, "targetSubUICanvas", canvas);
            player.gameObject.SetActive(true);
            // Activation clears the leftover text.
            Assert.Equal("", text.text);

            player.Init(video);
            player.Play();
            Frames(3);
            Assert.Equal(2, player.GetSubtitleTrackCount());
            // Track order is not fixed, so the VTT index is found by name.
            int vtt = player.GetSubtitleTrackName(0) == "movie.en.vtt" ? 0 : 1;
            Assert.Equal("movie.srt", player.GetSubtitleTrackName(1 - vtt));
            // The language code comes from the name part before the extension.
            Assert.Equal("en", player.GetSubtitleTrackLanguageCode(vtt));
            player.SelectSubtitleTrack(1 - vtt);

            Frames(70); // t ≈ 1.2 s
            Assert.Equal("First line", text.text);
            player.Seek(3);
            Frames(1);
            Assert.Equal("First line", text.text); // kept between blocks
            player.Seek(5.5f);
            Frames(1);
            Assert.Equal("Second\nline", text.text);

            player.SelectSubtitleTrack(vtt);
            Frames(1);
            Assert.Equal("English line", text.text);

            // Index 2 is past the two tracks: the selection becomes -1 and the line clears at
            // once.
            player.SelectSubtitleTrack(2);
            Assert.Equal("", text.text);
            Assert.Equal(-1, player.GetSelectedSubtitleTrackIndex());
            Frames(1);
            Assert.Equal("", text.text);

            player.SelectSubtitleTrack(vtt);
            Frames(1);
            Assert.Equal("English line", text.text);
            player.Stop();
            Frames(2);
            Assert.Equal("", text.text);
            // Stopping clears the line and drops the tracks.
            Assert.Equal(0, player.GetSubtitleTrackCount());
        }

        [Fact]
        public void Parser_SrtAndVttTimings_CueSettings_Crlf_MalformedBlockSkipped()
        {
            var srt = new SubtitleParser("/v/movie.srt",
                "1\r\n00:00:01,500 --> 00:00:02,250\r\nOne\r\nTwo\r\n\r\n" +
                "2\r\n00:00:03,000 -> 00:00:04,000\r\nBroken\r\n\r\n" +
                "3\r\n01:02:03,004 --> 01:02:04,000\r\nLast"); // no final blank line
            // The start is inclusive: 1.5 hits, 1.4 misses.
            Assert.Null(srt.GetForTime(1.4f));
            // CRLF line ends become \n in the cue text.
            Assert.Equal("One\nTwo", srt.GetForTime(1.5f).Text);
            Assert.Equal("One\nTwo", srt.GetForTime(2.24f).Text);
            Assert.Null(srt.GetForTime(2.25f)); // end is exclusive
            // The block with a single-dash arrow is skipped, so 3.5 s finds nothing.
            Assert.Null(srt.GetForTime(3.5f));
            var last = srt.GetForTime(3723.5f);
            Assert.Equal("Last", last.Text);
            // 01:02:03,004 is 3600 + 120 + 3.004 = 3723.004 s; the last block parses without a
            // trailing blank line.
            Assert.Equal(3723.004f, last.Start, 3);
            Assert.Equal(3724f, last.End, 3);
            // No language code in the name gives an empty string.
            Assert.Equal("", srt.language);

            var vtt = new SubtitleParser("/v/movie.de.vtt",
                "WEBVTT\r\n\r\nNOTE a comment\r\n\r\nintro\r\n00:01.000 --> 00:02.000 align:start position:10%\r\nHallo\r\n\r\n" +
                "00:00:05.000 --> 00:01:06.500\r\n- Ja\r\n- Nein\r\n\r\n" +
                "01:10,000 --> 01:20,000\r\nComma\r\n");
            // Header, NOTE block, cue identifier and cue settings are skipped; 00:01.000 reads as
            // minutes and seconds.
            Assert.Equal("Hallo", vtt.GetForTime(1f).Text);
            // 00:01:06.500 is 66.5 s, so 66 falls inside the cue.
            Assert.Equal("- Ja\n- Nein", vtt.GetForTime(66f).Text);
            Assert.Null(vtt.GetForTime(75f)); // SRT-style comma: not a WebVTT timing
            Assert.Equal("de", vtt.language);
            // The name is the file name without its directory.
            Assert.Equal("movie.de.vtt", vtt.name);
        }
    }
}
