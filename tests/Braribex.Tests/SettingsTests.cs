/*
 * Tests the player's settings, environment and shortcut UI on the full scene that
 * PlayerScene.Build creates. SettingsSceneTest points device storage at the test's data folder.
 * Its helpers start the scene and wait for the first environment, restart as a new process and
 * start again, open a local folder as the browser would, and read saved lists and shortcut rows.
 * Each test calls Start before touching the scene field, then drives the UI with pointer clicks
 * and checks mixer values, PlayerPrefs, files and the rows shown. Restart checks rely on saved
 * state alone surviving RestartProcess.
 */
using System;
using System.IO;
using System.Linq;
using Braribex.Example;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Braribex.Tests
{
    /// <summary>The player's scene as the start program builds it; a restart is a new process.</summary>
    public abstract class SettingsSceneTest : EngineTest
    {
        /// <summary>
        /// Set by Start; null until a test calls it.
        /// </summary>
        protected PlayerScene s;
        /// <summary>
        /// One shared event object passed to every simulated click.
        /// </summary>
        protected static readonly PointerEventData click = new PointerEventData(null);

        protected SettingsSceneTest()
        {
            // Set before any scene is built, so local providers see this folder as device storage.
            AndroidDevice.Device.storagePath = Path.Combine(dataPath, "storage");
            Directory.CreateDirectory(AndroidDevice.Device.storagePath);
        }

        protected void Start()
        {
            s = PlayerScene.Build();
            // Five frames, then a wait for the first environment to load, then twenty more frames
            // before any test step.
            Frames(5);
            // Fails the test if no environment root appears within Until's five seconds.
            Assert.True(Until(() => EnvironmentManager.environemntRoot != null));
            Frames(20);
        }

        /// <summary>Runs frames, with real time passing for file reads, until the condition holds (five seconds at most).</summary>
        protected static bool Until(Func<bool> condition)
        {
            var end = DateTime.UtcNow.AddSeconds(5);
            // Each round advances one 0.02 s frame and sleeps 2 ms so real time passes for file
            // reads.
            while (!condition() && DateTime.UtcNow < end) { Engine.Frame(0.02f); System.Threading.Thread.Sleep(2); }
            // The condition is checked once more after the deadline, so a success in the last
            // round still counts.
            return condition();
        }

        protected void Restart()
        {
            // Only state saved to files or prefs survives; the scene is then built again from
            // scratch.
            RestartProcess();
            Start();
        }

        /// <summary>Shows the local collection "primary:folder" as a shortcut or the browser would.</summary>
        protected void Open(string folder)
        {
            MediaItem[] found = null;
            // Only the success callback is given; found is read after two frames, so the query
            // must have answered by then, and its first item is taken as the folder's collection.
            MediaProvider.Query(LocalMediaProvider.Id + ":primary:" + folder, r => found = r);
            Frames(2);
            // Items mode shows the collection's contents; the tests below show that each such open
            // also adds a recent shortcut.
            s.browser.ShowCollection(found[0], ViveMenu.Mode.Items);
            Frames(2);
        }

        /// <summary>
        /// The tests expect null here after all data is cleared, but an empty array once the last
        /// entry has been removed.
        /// </summary>
        protected static string[] Saved(string key) { return PlayerPrefsEx.GetStringArray(key); }

        protected static string[] Rows(Transform list)
        {
            // Row uris in the order the list shows them.
            return list.Cast<Transform>().Select(t => t.GetComponent<ShortcutItem>().uri).ToArray();
        }
    }

    public class SettingsTests : SettingsSceneTest
    {
        /// <summary>
        /// GetFloat's success flag is ignored; only the read value is returned.
        /// </summary>
        static float Db(AudioMixer mixer, string name) { mixer.GetFloat(name, out float db); return db; }

        [Fact]
        public void SlidersSetMixerDecibelsAndPrefsAndANewStartRestoresThem()
        {
            Start();
            s.bgmSlider.value = 0.5f;
            s.uiSlider.value = 0.25f;
            // Expected decibels are 20·log10(v^(1/0.67)): 0.5 gives about −8.99 dB, 0.25 about
            // −17.97 dB, and a full slider of 1 gives 0 dB.
            float bgmDb = 20 * Mathf.Log10(Mathf.Pow(0.5f, 1 / 0.67f)), uiDb = 20 * Mathf.Log10(Mathf.Pow(0.25f, 1 / 0.67f));
            Assert.Equal(bgmDb, Db(s.mixer, "BgmVolume"), 3);
            Assert.Equal(uiDb, Db(s.mixer, "UIVolume"), 3);
            // Prefs keep the raw slider positions, not the decibels.
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("BgmVolume"));
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("UIVolume"));
            // Video volume goes through the controller and is checked only after the restart,
            // where the media player must be back at 0.4.
            s.audioMixerController.videoVolume = 0.4f;

            Restart();
            Assert.Equal(0.4f, s.mediaPlayer.GetVolume(), 3);
            Assert.Equal(bgmDb, Db(s.mixer, "BgmVolume"), 3);
            Assert.Equal(uiDb, Db(s.mixer, "UIVolume"), 3);
            // The sliders are restored from prefs along with the mixer values.
            Assert.Equal(0.5f, s.bgmSlider.value, 3);
            Assert.Equal(0.25f, s.uiSlider.value, 3);
        }

        [Fact]
        public void VersionIsShownAndUnsupportedControlsAreRemoved()
        {
            Start();
            // A non-empty version keeps the text comparison meaningful.
            Assert.False(string.IsNullOrEmpty(Application.version));
            Assert.Equal(Application.version, s.versionText.text);
            // The player in use supports neither the video's dominant colour nor spatial audio.
            Assert.False(s.mediaPlayer.supportVideoDominantColor || s.mediaPlayer.supportAudioSpatialization);
            // Controls for unsupported features are removed from the panel, while BGM stays.
            Assert.Null(s.settingsPanel.transform.Find("Dynamic Lighting"));
            Assert.Null(s.settingsPanel.transform.Find("Spatialization"));
            Assert.NotNull(s.settingsPanel.transform.Find("BGM"));
            // The passenger mode toggles are removed with a player in the scene; forcing or syncing the mode skips them.
            s.settings.ForceUpdatePassengerMode(true);
            s.settings.SyncPassengerMode(true);
            s.formats.SyncPassengerMode(true);
            // None of the three passenger-mode calls may change whether position is ignored.
            Assert.False(s.app.ignorePosition);
        }

        [Fact]
        public void ClearAllDataResetsVolumesListsFilesAndFlags()
        {
            Start();
            s.bgmSlider.value = 0.3f;
            s.uiSlider.value = 0.2f;
            s.mediaPlayer.SetVolume(0.4f);
            // Each click turns on a flag that starts off; the assertion below confirms all three
            // are set before clearing.
            s.formats.curvedDisplayToggle.OnPointerClick(click);
            s.formats.hideEnvironmentToggle.OnPointerClick(click);
            s.passengerConfirmToggle.OnPointerClick(click);
            Assert.True(s.surface.planeIsCurved && s.app.hideEnvironmentWhilePlaying && s.app.ignorePassengerModeConfirmDialog);
            // Opening Movies, favoriting it, then opening Music leaves one favorite row and two
            // recent rows.
            Open("Movies");
            s.shortcuts.favoriteToggle.OnPointerClick(click);
            Open("Music");
            Assert.Single(Rows(s.shortcuts.favoriteList));
            Assert.Equal(2, Rows(s.shortcuts.recentList).Length);
            // A stored media info file makes the clear's removal of the folder observable.
            var infoFolder = Path.Combine(Application.persistentDataPath, "MediaInfo");
            Directory.CreateDirectory(infoFolder);
            File.WriteAllText(Path.Combine(infoFolder, "0123.xml"), "<LocalMediaInfo/>");

            // One click resets volumes, shortcut lists and their saved keys, the media info folder
            // and the toggled flags.
            s.clearButton.OnPointerClick(click);
            Frames(2);
            // Volumes return to full: sliders at 1, mixer groups at 0 dB, the saved BGM value at 1
            // and the player at 1.
            Assert.Equal(1f, s.bgmSlider.value, 3);
            Assert.Equal(1f, s.uiSlider.value, 3);
            Assert.Equal(0f, Db(s.mixer, "BgmVolume"), 3);
            Assert.Equal(0f, Db(s.mixer, "UIVolume"), 3);
            Assert.Equal(1f, PlayerPrefs.GetFloat("BgmVolume"));
            Assert.Equal(1f, s.mediaPlayer.GetVolume());
            Assert.Empty(Rows(s.shortcuts.favoriteList));
            Assert.Empty(Rows(s.shortcuts.recentList));
            // The saved keys are deleted, so reading them gives null rather than an empty array.
            Assert.Null(Saved("FavoriteDirList"));
            Assert.Null(Saved("RecentDirList"));
            Assert.False(s.shortcuts.favoriteToggle.isOn);
            Assert.False(Directory.Exists(infoFolder));
            Assert.False(s.surface.planeIsCurved || s.app.hideEnvironmentWhilePlaying);
            Assert.False(s.app.ignorePassengerModeConfirmDialog || s.passengerConfirmToggle.isOn);

            // The scene is destroyed: no handler of its components stays on the static event.
            Engine.Quit();
            // Reads the private static event by reflection; every remaining handler must have a
            // target that is not an engine object.
            var cleared = (Delegate)typeof(ViveVideo).GetField("onPlayerPrefsCleared", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
            Assert.DoesNotContain(cleared.GetInvocationList(), handler => handler.Target is UnityEngine.Object);
        }
    }

    public class EnvironmentTests : SettingsSceneTest
    {
        /// <summary>
        /// Toggle children follow the manifest order.
        /// </summary>
        EnvironmentToggle Toggle(int i) { return s.environmentToggles.GetChild(i).GetComponent<EnvironmentToggle>(); }

        bool Locked()
        {
            // Locked means every toggle is non-interactable; the loading indicator and the close
            // button must agree with that at each check, so one call tests all three.
            var close = (UnityEngine.UI.Button)PlayerScene.Get(s.environments, "closeButton");
            var indicator = (CanvasStateController)PlayerScene.Get(s.environments, "loadingIndicator");
            bool toggles = Enumerable.Range(0, s.environmentToggles.childCount).All(i => !Toggle(i).toggle.interactable);
            Assert.Equal(toggles, indicator.shown);
            Assert.Equal(toggles, !close.interactable);
            return toggles;
        }

        [Fact]
        public void ManifestGivesTogglesFirstLoadsAtStartAndChoosingAnotherSwaps()
        {
            // A tagged audio source in each environment scene as it loads.
            AudioSource speaker = null;
            // Subscribed before Start so the first environment's scene also gets the tagged
            // source; speaker keeps the one from the latest load.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                var go = new GameObject("Speaker") { tag = "Env Audio Source" };
                go.transform.SetParent(scene.GetRootGameObjects()[0].transform, false);
                speaker = go.AddComponent<AudioSource>();
            };
            Start();
            // The manifest gives two environments, and the first, Lounge, is loaded at start.
            Assert.Equal(2, s.environmentToggles.childCount);
            Assert.Equal(new[] { "Lounge", "Theater" }, new[] { Toggle(0).text.text, Toggle(1).text.text });
            Assert.All(new[] { Toggle(0), Toggle(1) }, t => Assert.Equal(Color.white, t.thumbnail.color));
            Assert.All(new[] { Toggle(0), Toggle(1) }, t => Assert.NotNull(t.thumbnail.sprite));
            var lounge = SceneManager.GetActiveScene();
            Assert.Equal("Lounge", lounge.name);
            // The loaded scene's only root object is the one the manager holds in environemntRoot.
            Assert.Same(lounge.GetRootGameObjects().Single(), EnvironmentManager.environemntRoot);
            // The tagged source is routed to the Environment mixer group.
            Assert.Equal("Environment", speaker.outputAudioMixerGroup.name);
            Assert.False(Locked());

            Toggle(1).toggle.OnPointerClick(click);
            // The click locks the panel at once, before any frame runs.
            Assert.True(Locked());
            Frames(20);
            Assert.False(Locked());
            Assert.Equal("Theater", SceneManager.GetActiveScene().name);
            // The previous environment's scene is unloaded, not kept alongside the new one.
            Assert.False(lounge.isLoaded);
            Assert.Equal("Theater", EnvironmentManager.environemntRoot.scene.name);
            Assert.Equal("Environment", speaker.outputAudioMixerGroup.name);
            Assert.Contains("Log: Environment Loaded: Theater", log);
        }

        [Fact]
        public void MissingBundleIsLoggedAndKeepsTheCurrentEnvironment()
        {
            // Copies the shipped environment files into a private StreamingAssets folder so the
            // manifest can be edited there.
            var assets = Path.Combine(dataPath, "StreamingAssets");
            var envs = Directory.CreateDirectory(Path.Combine(assets, "Environments")).FullName;
            foreach (var f in Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "Environments")))
                File.Copy(f, Path.Combine(envs, Path.GetFileName(f)));
            // Adds a third entry, Garden, with no bundle behind it; the Replace must match the
            // manifest text exactly, or nothing is added and the count check below fails.
            File.WriteAllText(Path.Combine(envs, "env.json"), File.ReadAllText(Path.Combine(envs, "env.json"))
                .Replace("\"thumbnail.png\" }\n    ]", "\"thumbnail.png\" },\n        { \"name\": \"Garden\", \"scene\": \"garden\" }\n    ]"));
            // Set before Start so the scene reads the edited manifest.
            Application.streamingAssetsPath = assets;
            Start();
            Assert.Equal(3, s.environmentToggles.childCount);
            var root = EnvironmentManager.environemntRoot;
            Assert.Equal("Lounge", root.scene.name);

            Toggle(2).toggle.OnPointerClick(click);
            Frames(20);
            // The failed load is logged with its scene name, while the active scene and root
            // object stay the same.
            Assert.Contains("Error: Failed to load AssetBundle: garden", log);
            Assert.Equal("Lounge", SceneManager.GetActiveScene().name);
            Assert.Same(root, EnvironmentManager.environemntRoot);
            // The failed load ends the loading state, so another environment can be chosen.
            Assert.False(Locked());
            // The panel takes the next choice, and Theater loads within three frames.
            Toggle(1).toggle.OnPointerClick(click);
            Frames(3);
            Assert.Equal("Theater", SceneManager.GetActiveScene().name);
        }
    }

    public class ShortcutTests : SettingsSceneTest
    {
        /// <summary>
        /// Shortcut uris as saved: local provider id, primary volume, folder.
        /// </summary>
        const string Movies = "local:primary:Movies", Music = "local:primary:Music";

        [Fact]
        public void FavoriteToggleAddsTheShownCollectionAndRemovesIt()
        {
            Start();
            Open("Movies");
            var toggle = s.shortcuts.favoriteToggle;
            Assert.False(toggle.isOn);
            toggle.OnPointerClick(click);
            Assert.Equal(new[] { Movies }, Rows(s.shortcuts.favoriteList));
            Assert.Equal(new[] { Movies }, Saved("FavoriteDirList"));
            // The toggle follows the shown collection.
            Open("Music");
            Assert.False(toggle.isOn);
            Open("Movies");
            Assert.True(toggle.isOn);
            // Clicking again while Movies is shown removes it.
            toggle.OnPointerClick(click);
            Frames(1);
            Assert.Empty(Rows(s.shortcuts.favoriteList));
            // After the last removal the saved key holds an empty array, not null.
            Assert.Empty(Saved("FavoriteDirList"));
        }

        [Fact]
        public void RecentIsNewestFirstWithoutRepeatsAndRemoveTouchesOnlyItsList()
        {
            Start();
            Open("Movies");
            Open("Music");
            Open("Movies");
            Frames(1);
            // Trace: Movies, then Music in front, then Movies moved back to the front without a
            // second copy.
            Assert.Equal(new[] { Movies, Music }, Saved("RecentDirList"));
            Assert.Equal(new[] { Movies, Music }, Rows(s.shortcuts.recentList));
            // Favorites Movies, the collection shown last.
            s.shortcuts.favoriteToggle.OnPointerClick(click);

            // The row's Remove button drops the favorite and, as Movies is still shown, turns the
            // toggle off, while the recent list and its key stay unchanged.
            s.shortcuts.favoriteList.GetChild(0).Find("Remove").GetComponent<UnityEngine.UI.Button>().OnPointerClick(click);
            Frames(1);
            Assert.Empty(Rows(s.shortcuts.favoriteList));
            Assert.Empty(Saved("FavoriteDirList"));
            Assert.False(s.shortcuts.favoriteToggle.isOn);
            Assert.Equal(new[] { Movies, Music }, Rows(s.shortcuts.recentList));
            Assert.Equal(new[] { Movies, Music }, Saved("RecentDirList"));
        }

        [Fact]
        public void RestartRestoresLocalShortcuts()
        {
            Start();
            Open("Music");
            Open("Movies");
            s.shortcuts.favoriteToggle.OnPointerClick(click);
            // Favoriting the streaming tab's root saves streaming:/ after the local entry.
            s.OpenTab(StreamingMediaProvider.Id);
            Frames(2);
            s.shortcuts.favoriteToggle.OnPointerClick(click);
            Assert.Equal(new[] { Movies, "streaming:/" }, Saved("FavoriteDirList"));

            Restart();
            // After the restart only the local favorite is shown, though both were saved, and
            // recent rows return newest first.
            Assert.Equal(new[] { Movies }, Rows(s.shortcuts.favoriteList));
            Assert.Equal(new[] { Movies, Music }, Rows(s.shortcuts.recentList));
            Open("Movies");
            // The toggle reflects the restored favorite when Movies is opened again.
            Assert.True(s.shortcuts.favoriteToggle.isOn);
        }
    }
}
