using System.IO;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.SubtitlePosition;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Braribex.Tests
{
    public class PlaybackTests : EngineTest
    {
        /// <summary>
        /// Every call rewrites the same clip.mp4 in the test data folder. The header holds a
        /// 1920x1080 frame size, which later asserts on texture width, height and aspect ratio
        /// depend on.
        /// </summary>
        string Video(double seconds = 60)
        {
            var path = Path.Combine(dataPath, "clip.mp4");
            Mp4Header.WriteMinimal(path, seconds, 1920, 1080);
            return path;
        }

        /// <summary>
        /// The mute button and label are optional. The "Mute" and "Unmute" strings set here are
        /// what the mute test reads back from the label.
        /// </summary>
        static VolumeControl Volume(float start, Button muteButton = null, Text muteText = null)
        {
            var slider = new GameObject("slider").AddComponent<Slider>();
            slider.value = start;
            var volume = Make<VolumeControl>("volume");
            Set(volume, "volumeSlider", slider);
            Set(volume, "muteButton", muteButton);
            Set(volume, "muteText", muteText);
            Set(volume, "normalVolumeText", "Mute");
            Set(volume, "mutedVolumeText", "Unmute");
            volume.gameObject.SetActive(true);
            return volume;
        }

        /// <summary>
        /// Only moveDir is read from the event. In these tests Up and Down change the volume, Right
        /// and Left seek, and None toggles play and pause.
        /// </summary>
        static void Move(PlaybackControls controls, MoveDirection dir)
        {
            controls.OnMove(new AxisEventData(null) { moveDir = dir });
        }

        [Fact]
        public void PlaybackControlsChangeVolumeSeekAndToggleThePlayer()
        {
            var player = new GameObject("player").AddComponent<MediaPlayer>();
            var volume = Volume(0.5f);
            // The scene wires the volume control's change event to the player.
            ((UnityFloatEvent)typeof(VolumeControl).GetField("onVolumeChanged", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .GetValue(volume)).AddListener(player.SetVolume);
            var controls = Make<PlaybackControls>("controls");
            Set(controls, "_playbackControlsTarget", player);
            Set(controls, "_volumeControlTarget", volume);
            controls.gameObject.SetActive(true);

            // Each Up or Down step is 0.1: 0.5 goes up to 0.6, then two Downs bring it to 0.4.
            Move(controls, MoveDirection.Up);
            Assert.Equal(0.6f, volume.volume, 4);
            Assert.Equal(0.6f, player.GetVolume(), 4);
            Move(controls, MoveDirection.Down);
            Move(controls, MoveDirection.Down);
            Assert.Equal(0.4f, player.GetVolume(), 4);

            // The two frames let the new clip get ready, so the first toggle finds something to
            // start.
            player.Init(Video());
            Frames(2);
            Move(controls, MoveDirection.None);
            // The 61 frames are expected to advance about one second of playback, hence the range
            // of 0.9 to 1.1.
            Frames(61);
            Assert.True(player.isPlaying);
            Assert.InRange(player.time, 0.9f, 1.1f);
            // The second toggle pauses. Sixty more frames must leave the time where it was.
            Move(controls, MoveDirection.None);
            Frames(60);
            Assert.False(player.isPlaying);
            Assert.InRange(player.time, 0.9f, 1.1f);

            // Three Right moves land near 31 s. One Left comes back near 1 s, and a further Left
            // stops at 0 rather than going negative.
            Move(controls, MoveDirection.Right);
            Move(controls, MoveDirection.Right);
            Move(controls, MoveDirection.Right);
            Assert.InRange(player.time, 30.9f, 31.1f);
            Move(controls, MoveDirection.Left);
            Assert.InRange(player.time, 0.9f, 1.1f);
            Move(controls, MoveDirection.Left);
            Assert.Equal(0f, player.time);
        }

        [Fact]
        public void MuteRestoresTheEarlierVolumeWithAFloorOfPointTwo()
        {
            var button = new GameObject("mute").AddComponent<Button>();
            button.image = button.gameObject.AddComponent<Image>();
            var label = new GameObject("label").AddComponent<Text>();
            var volume = Volume(0.5f, button, label);
            var slider = (Slider)typeof(VolumeControl).GetField("volumeSlider", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(volume);
            var click = new PointerEventData(null);

            // Muting drives the slider to 0 and switches the label. Unmuting restores the earlier
            // 0.5.
            button.OnPointerClick(click);
            Assert.True(volume.muted);
            Assert.Equal(0f, slider.value);
            Assert.Equal("Unmute", label.text);
            button.OnPointerClick(click);
            Assert.Equal(0.5f, volume.volume);
            Assert.Equal("Mute", label.text);

            // A level of 0.05 set before muting comes back as 0.2 on unmute, both in the control
            // and on the slider.
            slider.value = 0.05f;
            button.OnPointerClick(click);
            button.OnPointerClick(click);
            Assert.Equal(0.2f, volume.volume);
            Assert.Equal(0.2f, slider.value);
        }

        [Fact]
        public void MediaPlayerPutsTheVideoTextureOnItsTargetsAndTheBackgroundAfterStop()
        {
            // Reading renderer.material gives the renderer its own material instance. The shared
            // material must never receive the video texture.
            var shared = new Material((Shader)null);
            var renderer = new GameObject("screen").AddComponent<MeshRenderer>();
            renderer.sharedMaterial = shared;
            var image = new GameObject("image").AddComponent<RawImage>();
            var fitter = image.gameObject.AddComponent<AspectRatioFitter>();

            var onMaterial = Make<MediaPlayer>("material player");
            Set(onMaterial, "renderMode", MediaPlayer.RenderMode.MaterialOverride);
            Set(onMaterial, "targetRenderer", renderer);
            var onImage = Make<MediaPlayer>("image player");
            Set(onImage, "renderMode", MediaPlayer.RenderMode.RawImage);
            Set(onImage, "targetImage", image);
            onMaterial.gameObject.SetActive(true);
            onImage.gameObject.SetActive(true);
            // As soon as the players are active, both targets show the default background, before
            // any video is loaded.
            Assert.Same(MediaPlayer.DefaultBackground, renderer.material.mainTexture);
            Assert.Same(MediaPlayer.DefaultBackground, image.texture);

            var path = Video();
            onMaterial.Init(path);
            onImage.Init(path);
            Frames(2);
            Assert.Equal(1920, renderer.material.mainTexture.width);
            Assert.Null(shared.mainTexture);
            Assert.Equal(1080, image.texture.height);
            // The fitter takes the video's ratio, 1920 / 1080 ≈ 1.7778. Stop puts back the default
            // ratio.
            Assert.Equal(1920f / 1080f, fitter.aspectRatio, 4);

            onMaterial.Stop();
            onImage.Stop();
            Assert.Same(MediaPlayer.DefaultBackground, renderer.material.mainTexture);
            Assert.Same(MediaPlayer.DefaultBackground, image.texture);
            Assert.Equal(MediaPlayer.DefaultAspectRatio, fitter.aspectRatio);

            // The implementation alone, with no one listening for subtitle lines, gets ready and stops.
            var alone = new EmtMediaPlayer();
            alone.OnAwake(new GameObject("alone").AddComponent<MediaPlayerCtrl>());
            bool stopped = false;
            alone.stopCompleted += () => stopped = true;
            alone.Init(path, "clip");
            // Nothing drives this plain object's update, so each engine frame is followed by an
            // explicit OnUpdate. Three rounds are enough to become ready.
            for (int i = 0; i < 3; i++) { Engine.Frame(); alone.OnUpdate(); }
            Assert.True(alone.isReady);
            alone.Stop();
            // stopCompleted fires within Stop itself, because no frame runs between the call and
            // the check.
            Assert.True(stopped);
        }

        [Fact]
        public void SubtitlePositionFollowsTheHeadAndFixedRestoresTheLayout()
        {
            var camera = new GameObject("camera");
            camera.transform.position = new Vector3(1, 2, 3);
            var canvas = new GameObject("canvas");
            canvas.transform.rotation = Quaternion.Euler(0, 30, 0);
            var panel = new GameObject("subtitle");
            panel.transform.SetParent(canvas.transform, false);
            ((RectTransform)panel.transform).anchoredPosition3D = new Vector3(0, -100, 5);
            panel.transform.localScale = new Vector3(2, 2, 2);
            var manager = new SubtitlePosManager(camera, panel);

            manager.SetUp(SubtitlePosManager.SubtitleMode.FollowHeadImmediately);
            foreach (var yaw in new[] { 90f, 180f })
            {
                camera.transform.rotation = Quaternion.Euler(0, yaw, 0);
                // With FollowHeadImmediately, one frame of 0.05 s is enough for the panel to reach
                // its place with no easing.
                Frames(1, 0.05f);
                manager.Update(Vector3.zero, Vector3.one);
                // The panel sits 6.2 units ahead of the camera and 1.9 units below it, turned to
                // match the camera.
                var expected = camera.transform.position + camera.transform.forward * 6.2f - Vector3.up * 1.9f;
                Assert.True(Vector3.Distance(expected, panel.transform.position) < 1e-3f, panel.transform.position.ToString());
                Assert.True(camera.transform.rotation == panel.transform.rotation);
            }
            // In follow mode the panel is scaled down to 0.009.
            Assert.Equal(0.009f, panel.transform.localScale.y, 5);

            manager.SetUp(SubtitlePosManager.SubtitleMode.Fixed);
            Assert.Equal(new Vector3(0, -100, 5), panel.transform.localPosition);
            Assert.Equal(new Vector3(2, 2, 2), panel.transform.localScale);
            Assert.True(canvas.transform.rotation == panel.transform.rotation);

            // Both Stop and an undefined mode value freeze the panel: a later turn of the camera
            // and an Update leave it where it was.
            foreach (var mode in new[] { SubtitlePosManager.SubtitleMode.Stop, (SubtitlePosManager.SubtitleMode)99 })
            {
                manager.SetUp(SubtitlePosManager.SubtitleMode.FollowHeadImmediately);
                var before = panel.transform.position;
                manager.SetUp(mode);
                camera.transform.rotation = Quaternion.Euler(0, 0, 0);
                manager.Update(Vector3.zero, Vector3.one);
                Assert.Equal(before, panel.transform.position);
            }
        }
    }
}
