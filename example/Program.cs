/*
 * Runs the player from a console so it can be driven without a headset. Main checks the videos
 * folder, points the device storage and the app's folders at local paths, and can start a web API
 * server over a streaming folder. It then builds the scene and reads commands line by line. Run
 * turns each accepted command into UI event calls. Settle then runs frames until loading ends, and
 * Print writes the visible state plus any log messages caught since the last print. A rejected
 * command prints the command list and skips settling and printing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Braribex.Luceo;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Braribex.Example
{
    /// <summary>
    /// Starts the player the way the engine would: the scene is built, frames run, typed commands
    /// become the input the event system would send, and what the player shows is printed.
    /// Usage: Example &lt;videos folder&gt; [&lt;streaming folder&gt;]
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed whenever Run returns false, so it should list the same words the switch in Run
        /// accepts.
        /// </summary>
        const string Usage = "commands: local | recent | streaming | up | down | left | right | ok | back | format planar|180|360|mono|tb|sbs | curved on|off | hideenv on|off | bgm <0..1> | ui <0..1> | clear | env <n> | favorite | shortcut <n> | mute | settings | environments | close | swipe left|right|up|down | pause | resume | wait <seconds> | quit";

        /// <summary>
        /// Filled by the logMessageReceived handler and emptied by Print, so each log message
        /// appears once, after the command that caused it.
        /// </summary>
        static readonly List<string> logLines = new List<string>();

        public static int Main(string[] args)
        {
            // Exit code 2 when the videos folder is missing or does not exist; nothing else is set
            // up in that case.
            if (args.Length < 1 || !Directory.Exists(args[0]))
            {
                Console.WriteLine("usage: dotnet run --project example -- <videos folder> [<streaming folder>]");
                return 2;
            }
            // The media store query lists .mp4 files under this folder, so the local menu shows
            // the videos found here.
            AndroidDevice.Device.storagePath = Path.GetFullPath(args[0]);
            Application.platform = RuntimePlatform.Android;
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            // UNITY_PERSISTENT_DATA_PATH wins when set; otherwise data goes to a braribex-player
            // folder under local application data.
            Application.persistentDataPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH") ??
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "braribex-player");
            // Log output is kept off the console and collected instead, so Print can place it
            // after the state it explains.
            Application.echoLog = false;
            Application.logMessageReceived += (text, stack, type) => logLines.Add(type + ": " + text);

            WebApis.WebApiServer server = null;
            if (args.Length > 1)
            {
                // The server only starts when a second folder is given. Its host map is exported
                // before the scene is built.
                server = WebApis.WebApiServer.Start(Path.GetFullPath(args[1]));
                Environment.SetEnvironmentVariable("UNITY_HOST_MAP", server.HostMap);
            }

            // The first Settle and Print show the start-up state before any command is read.
            var scene = PlayerScene.Build("vimeo:/channels/staffpicks", "youtube:/trending");
            Settle(scene);
            Print(scene);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                // Echoing the command pairs each block of output with the input that produced it.
                Console.WriteLine("> " + line);
                // quit leaves the loop before Run, so no frames run for it; end of input leaves
                // the same way.
                if (line == "quit") break;
                // RemoveEmptyEntries stops repeated spaces from producing empty words, so "bgm
                // 0.5" still has 0.5 as its second word.
                if (!Run(scene, line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                {
                    Console.WriteLine(Usage);
                    continue;
                }
                Settle(scene);
                Print(scene);
            }
            // The engine quits before the server is disposed. server is null when no streaming
            // folder was given.
            Engine.Quit();
            server?.Dispose();
            return 0;
        }

        /// <summary>Turns one command into the input the event system would send; false for a bad one.</summary>
        static bool Run(PlayerScene s, string[] c)
        {
            // Chooses the target for navigation: playback controls while a media item is current,
            // the menu otherwise.
            bool playing = s.app.currentMediaItem != null;
            var click = new PointerEventData(null);
            // A single word is the key as is. Longer input becomes the first word plus " _", so
            // "bgm 0.5" matches "bgm _". Words past the second are ignored. A word with the wrong
            // arity, such as "bgm" alone or "local x", matches no case and returns false.
            switch (c.Length == 1 ? c[0] : c[0] + " _")
            {
                case "local": s.OpenTab(LocalMediaProvider.Id); return true;
                case "recent": s.OpenTab(RecentMediaProvider.Id); return true;
                case "streaming": s.OpenTab(StreamingMediaProvider.Id); return true;
                case "up": return Move(s, playing, MoveDirection.Up);
                case "down": return Move(s, playing, MoveDirection.Down);
                case "left": return Move(s, playing, MoveDirection.Left);
                case "right": return Move(s, playing, MoveDirection.Right);
                case "ok":
                    // While playing, ok is sent to the playback controls as a move with no
                    // direction.
                    if (playing) return Move(s, true, MoveDirection.None);
                    s.menu.OnSubmit(new BaseEventData(null));
                    return true;
                case "back":
                    // While playing, back stops playback and returns to the main menu; otherwise
                    // it is a menu cancel.
                    if (playing) s.app.StopToShowMainMenu(); else s.menu.OnCancel(new BaseEventData(null));
                    return true;
                case "clear": s.clearButton.OnPointerClick(click); return true;
                case "favorite": s.shortcuts.favoriteToggle.OnPointerClick(click); return true;
                case "shortcut _":
                    // Shortcut numbers are 1-based over the favorite rows. "shortcut 1" clicks the
                    // button of the first row, and 0 or a number past the last row is rejected.
                    if (!int.TryParse(c[1], out int k) || k < 1 || k > s.shortcuts.favoriteList.childCount) return false;
                    var row = s.shortcuts.favoriteList.GetChild(k - 1).GetComponent<ShortcutItem>();
                    ((Button)PlayerScene.Get(row, "button")).OnPointerClick(click);
                    return true;
                case "mute": s.muteButton.OnPointerClick(click); return true;
                case "settings":
                    // Only one panel opens at a time. Opening either panel while one is shown is
                    // rejected, and the analytics call happens only once the panel is shown.
                    if (OpenPanel(s) != null) return false;
                    s.settingsPanel.shown = true;
                    s.analytics.SettingsDialogOpened();
                    return true;
                case "environments":
                    if (OpenPanel(s) != null) return false;
                    s.environmentsPanel.shown = true;
                    s.analytics.EnvironmentsDialogOpened();
                    return true;
                case "close":
                    // Hides whichever panel OpenPanel reports; false when none is shown.
                    var panel = OpenPanel(s);
                    if (panel == null) return false;
                    panel.shown = false;
                    return true;
                case "swipe _": return Swipe(s, c[1]);
                case "pause": Engine.Pause(true); return true;
                case "resume": Engine.Pause(false); return true;
                case "format _":
                    var toggle = FormatToggle(s, c[1]);
                    if (toggle == null) return false;
                    // A format toggle is clicked only when it is off, so repeating "format 360"
                    // leaves it selected instead of toggling it.
                    if (!toggle.isOn) toggle.OnPointerClick(click);
                    return true;
                case "curved _": return Switch(s.formats.curvedDisplayToggle, c[1]);
                case "hideenv _": return Switch(s.formats.hideEnvironmentToggle, c[1]);
                case "bgm _": return SetSlider(s.bgmSlider, c[1]);
                case "ui _": return SetSlider(s.uiSlider, c[1]);
                case "env _":
                    if (!int.TryParse(c[1], out int n) || n < 1 || n > s.environmentToggles.childCount) return false;
                    var env = s.environmentToggles.GetChild(n - 1).GetComponent<EnvironmentToggle>().toggle;
                    if (!env.isOn) env.OnPointerClick(click);
                    return true;
                case "wait _":
                    // The invariant culture makes "0.5" parse the same under any locale. Frames
                    // run 0.1 s at a time, and the 0.001 margin absorbs float drift: "wait 1" runs
                    // 10 frames, "wait 0.25" runs 3 (t = 0, 0.1, 0.2), and "wait 0" runs none.
                    if (!float.TryParse(c[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0) return false;
                    for (float t = 0; t < seconds - 0.001f; t += 0.1f) Step(0.1f);
                    return true;
            }
            return false;
        }

        static bool Move(PlayerScene s, bool playing, MoveDirection direction)
        {
            // The same AxisEventData goes to the playback controls or the menu, depending on
            // whether playback is active.
            var data = new AxisEventData(null) { moveDir = direction };
            if (playing) s.playbackControls.OnMove(data); else s.menu.OnMove(data);
            return true;
        }

        /// <summary>A touchpad swipe: one scroll event a frame for three frames, then a frame with none.</summary>
        static bool Swipe(PlayerScene s, string direction)
        {
            // Any other word maps to zero, which is then rejected.
            var delta = direction == "left" ? Vector2.left : direction == "right" ? Vector2.right :
                direction == "up" ? Vector2.up : direction == "down" ? Vector2.down : Vector2.zero;
            if (delta == Vector2.zero) return false;
            for (int i = 0; i < 3; i++)
            {
                // Each event scrolls 0.2 along the unit direction, 0.6 over the three frames. The
                // extra frame that follows carries no scroll.
                s.menu.OnScroll(new PointerEventData(null) { scrollDelta = delta * 0.2f });
                Step(0.01f);
            }
            Step(0.01f);
            return true;
        }

        /// <summary>The settings or environments panel that is shown, or null.</summary>
        static CanvasStateController OpenPanel(PlayerScene s)
        {
            // When both panels are shown, the settings panel is the one returned.
            return s.settingsPanel.shown ? s.settingsPanel : s.environmentsPanel.shown ? s.environmentsPanel : null;
        }

        static string Rows(Transform list)
        {
            // Joins the text of each ShortcutItem child in order; an empty list gives an empty
            // string.
            return string.Join(", ", list.Cast<Transform>().Select(t => t.GetComponent<ShortcutItem>().text));
        }

        static Toggle FormatToggle(PlayerScene s, string name)
        {
            switch (name)
            {
                case "planar": return s.formats.planarToggle;
                case "180": return s.formats.sphere180Toggle;
                case "360": return s.formats.sphere360Toggle;
                case "mono": return s.formats.monoToggle;
                case "tb": return s.formats.overUnderToggle;
                case "sbs": return s.formats.SideBySideToggle;
            }
            return null;
        }

        static bool Switch(Toggle toggle, string value)
        {
            if (value != "on" && value != "off") return false;
            // Clicks only when the state differs, so "curved on" given twice leaves the toggle on.
            if (toggle.isOn != (value == "on")) toggle.OnPointerClick(new PointerEventData(null));
            return true;
        }

        static bool SetSlider(Slider slider, string value)
        {
            // Accepts 0 to 1 inclusive. The slider value is set directly rather than through
            // pointer events.
            if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) || v < 0 || v > 1) return false;
            slider.value = v;
            return true;
        }

        /// <summary>One frame, with real time passing for the network too.</summary>
        static void Step(float deltaTime)
        {
            Engine.Frame(deltaTime);
            // The 10 ms sleep gives background network work real time to move. For example, "wait
            // 1" takes at least 100 ms of wall time.
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>Runs frames until the menu and the environment have finished loading (five seconds at most).</summary>
        static void Settle(PlayerScene s)
        {
            // The deadline is taken before the 20 warm-up frames, which always run. Settle returns
            // at the deadline even if the menu is still loading or no environment root exists.
            var until = DateTime.UtcNow.AddSeconds(5);
            for (int i = 0; i < 20; i++) Step(0.01f);
            while ((s.menu.isLoading || EnvironmentManager.environemntRoot == null) && DateTime.UtcNow < until) Step(0.01f);
        }

        static void Print(PlayerScene s)
        {
            var menu = s.menu;
            var shown = s.browser.currentCollection;
            // Header line: panel visibility, a loading flag, and the browsed collection's title
            // with the menu mode.
            Console.WriteLine("menu: " + (s.menuPanel.shown ? "shown" : "hidden") + (menu.isLoading ? ", loading" : "") +
                (shown != null ? " | " + shown.title + " (" + menu.mode + ")" : ""));
            // Marks the selected row with "*". A row holding ViveMenuCollection.Data prints its
            // data, and when selected it lists the selected collection's items indented, with
            // their own marker.
            for (int i = 0; i < s.menuView.itemCount; i++)
            {
                object entry = s.menuView.GetItem<object>(i);
                var row = entry as ViveMenuCollection.Data;
                bool selected = i == s.menuView.selectedItemIndex;
                Console.WriteLine((selected ? " * " : "   ") + (row != null ? row.data : entry));
                if (row != null && selected && menu.selectedCollection != null)
                {
                    var items = menu.selectedCollection.view;
                    for (int j = 0; j < items.itemCount; j++)
                        Console.WriteLine((j == items.selectedItemIndex ? "     * " : "       ") + items.GetItem<object>(j));
                }
            }
            Console.WriteLine("preview: " + s.previewTitle.text + " | " + s.previewDescription.text + " | " + s.previewDuration.text);
            var panel = OpenPanel(s);
            if (panel != null)
                Console.WriteLine("panel: " + panel.name + (panel == s.settingsPanel ? " | version: " + s.versionText.text : ""));
            Console.WriteLine("favorites: " + Rows(s.shortcuts.favoriteList) + " (favorite " + (s.shortcuts.favoriteToggle.isOn ? "on" : "off") + ")");
            Console.WriteLine("recent folders: " + Rows(s.shortcuts.recentList));
            var item = s.app.currentMediaItem;
            if (item != null)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "playing: {0} {1:F1}/{2:F1}s {3}", item.title,
                    s.mediaPlayer.time, s.mediaPlayer.duration, s.mediaPlayer.isPlaying ? "playing" : "paused"));
            Console.WriteLine("surface: " + s.surface.projectionFormat + " " + s.surface.stereoFormat + (s.surface.planeIsCurved ? " curved" : ""));
            Console.WriteLine("subtitle: " + s.subtitleText.text);
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "volume: {0:F1}", s.mediaPlayer.GetVolume()));
            var env = EnvironmentManager.environemntRoot;
            // Shows the environment scene's name, "(hidden)" when its root is inactive, or "none"
            // when no root exists.
            Console.WriteLine("environment: " + (env != null ? env.scene.name + (env.activeSelf ? "" : " (hidden)") : "none"));
            // The next-up line appears only once the countdown has started.
            if (s.nextPlayingView.countDownStarted)
                Console.WriteLine("next up: " + s.nextPlayingView.item + " | " + s.nextUpText.text);
            foreach (var l in logLines) Console.WriteLine("log " + l);
            logLines.Clear();
        }
    }
}
