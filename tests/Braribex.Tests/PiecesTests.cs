using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.Sample;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Braribex.Tests
{
    public class PiecesTests : EngineTest
    {
        /// <summary>
        /// Builds an event that records its name each time it is raised.
        /// </summary>
        static UnityEvent Recorder(List<string> calls, string name)
        {
            var e = new UnityEvent();
            e.AddListener(() => calls.Add(name));
            return e;
        }

        [Fact]
        public void KeyboardTriggerRaisesDownPressAndUp()
        {
            var calls = new List<string>();
            var trigger = Make<KeyboardTrigger>("keys");
            trigger.key = "space";
            trigger.onKeyDown = Recorder(calls, "down");
            trigger.onKeyPress = Recorder(calls, "press");
            trigger.onKeyUp = Recorder(calls, "up");
            trigger.gameObject.SetActive(true);

            // Two held frames give one down and a press in each frame. Two released frames give a
            // single up.
            Input.SetKey("space", true);
            Frames(2);
            Input.SetKey("space", false);
            Frames(2);
            Assert.Equal(new[] { "down", "press", "press", "up" }, calls);
        }

        [Fact]
        public void HoverTriggerAndNavigationHandlerRelayTheirEvents()
        {
            var entered = new List<PointerEventData>();
            var hover = new GameObject("hover").AddComponent<HoverTrigger>();
            hover.pointerEnter.AddListener(entered.Add);
            hover.pointerExit.AddListener(entered.Add);
            var pointer = new PointerEventData(null);
            hover.OnPointerEnter(pointer);
            hover.OnPointerExit(pointer);
            Assert.Equal(new[] { pointer, pointer }, entered);

            var calls = new List<string>();
            var nav = Make<NavigationHandler>("nav");
            nav.onUp = Recorder(calls, "up");
            nav.onDown = Recorder(calls, "down");
            nav.onLeft = Recorder(calls, "left");
            nav.onRight = Recorder(calls, "right");
            nav.onSubmit = Recorder(calls, "submit");
            nav.onCancel = Recorder(calls, "cancel");
            nav.gameObject.SetActive(true);
            // None raises no event, so only the four directions are recorded.
            foreach (var dir in new[] { MoveDirection.Up, MoveDirection.Down, MoveDirection.Left, MoveDirection.Right, MoveDirection.None })
                nav.OnMove(new AxisEventData(null) { moveDir = dir });
            nav.OnSubmit(new BaseEventData(null));
            nav.OnCancel(new BaseEventData(null));
            Assert.Equal(new[] { "up", "down", "left", "right", "submit", "cancel" }, calls);
        }

        [Fact]
        public void GraphicFlasherFadesFromFlashToBaseColour()
        {
            var image = new GameObject("image").AddComponent<Image>();
            var flasher = Make<GraphicFlasher>("flasher");
            flasher.graphic = image;
            flasher.gameObject.SetActive(true);
            Frames(1);
            Assert.Equal(Color.black, image.color);

            // In frames of 0.25 s the colour goes white, then 0.75 grey, and reaches the black
            // base colour after 1 s in total.
            flasher.Flash();
            Frames(1, 0.25f);
            Assert.Equal(Color.white, image.color);
            Frames(1, 0.25f);
            Assert.Equal(new Color(0.75f, 0.75f, 0.75f), image.color);
            Frames(3, 0.25f);
            Assert.Equal(Color.black, image.color);
        }

        [Fact]
        public void GraphicGroupForwardsColourAndCrossFades()
        {
            var child = new GameObject("child").AddComponent<Image>();
            var group = new GameObject("group").AddComponent<GraphicGroup>();
            // The null entry is skipped when colour and fades are forwarded.
            group.graphics = new List<Graphic> { child, null };

            // The colour goes to the children while overrideColor is set; the group's own colour
            // stays clear.
            group.color = Color.red;
            Assert.Equal(Color.red, child.color);
            Assert.Equal(Color.clear, group.color);
            group.overrideColor = false;
            group.color = Color.blue;
            Assert.Equal(Color.red, child.color);

            // Thirty default frames reach half of a 1 s fade, so a default frame is 1/60 s here.
            group.CrossFadeAlpha(0f, 1f, true);
            Frames(30);
            Assert.Equal(0.5f, child.canvasRenderer.GetAlpha(), 2);
            Frames(30);
            Assert.Equal(0f, child.canvasRenderer.GetAlpha(), 3);
            // A zero duration applies the colour at once.
            group.CrossFadeColor(Color.green, 0f, true, true);
            Assert.Equal(Color.green, child.canvasRenderer.GetColor());
        }

        [Fact]
        public void NonDrawingGraphicBuildsNoMeshButStaysARaycastTarget()
        {
            var image = new GameObject("image").AddComponent<Image>();
            var catcher = new GameObject("catcher").AddComponent<NonDrawingGraphic>();
            image.color = catcher.color = Color.red;
            Frames(1);
            // An Image builds a 4-vertex quad. The catcher builds none yet still takes raycasts.
            Assert.Equal(4, image.vertexCount);
            Assert.Equal(0, catcher.vertexCount);
            Assert.True(catcher.raycastTarget);
        }

        [Fact]
        public void ConsoleKeepsTheLastMaximumLines()
        {
            var console = Make<Braribex.ViveToolkit.Console>("console");
            console.maximumLines = 3;
            console.gameObject.SetActive(true);
            var text = console.GetComponent<Text>();
            Assert.EndsWith("[Console initialized]", text.text);

            // Log is static and reaches this console. With maximumLines 3 only b, c and d remain;
            // the init line is dropped too.
            foreach (var line in new[] { "a", "b", "c", "d" }) Braribex.ViveToolkit.Console.Log(line);
            Assert.Equal("b\nc\nd", text.text);
            Braribex.ViveToolkit.Console.Clear();
            Assert.Equal("", text.text);
        }

        [Fact]
        public void FpsCamLooksWithinYRangeMovesWithKeysAndToggles()
        {
            var cam = new GameObject("cam").AddComponent<FpsCamController>();
            Input.SetAxis("Mouse X", 3);
            Input.SetAxis("Mouse Y", 10);
            Frames(1);
            // Mouse X of 3 gives a yaw of 30 degrees. Mouse Y of 10 leaves the pitch at -60, the
            // end of its range.
            Assert.True(Quaternion.Euler(-60, 30, 0) == cam.transform.localRotation);

            Input.SetAxis("Mouse X", 0);
            Input.SetAxis("Mouse Y", 0);
            Input.SetAxis("Vertical", 1);
            Input.SetKey("e", true);
            Frames(1, 0.1f);
            var rotation = Quaternion.Euler(-60, 30, 0);
            // In a 0.1 s frame the camera moves one unit forward and one unit up, both along the
            // rotated axes.
            var moved = rotation * Vector3.forward + rotation * Vector3.up;
            Assert.True(Vector3.Distance(moved, cam.transform.localPosition) < 1e-3f, cam.transform.localPosition.ToString());

            // Holding z for two frames switches the camera off only once. While off it ignores the
            // Vertical axis, which is still 1.
            Input.SetKey("z", true);
            Frames(2, 0.1f);
            Assert.False(cam.active);
            Assert.True(Vector3.Distance(moved, cam.transform.localPosition) < 1e-3f);
            Input.SetKey("z", false);
            Frames(1);
            // Releasing z and pressing it again switches the camera back on.
            Input.SetKey("z", true);
            Frames(1);
            Assert.True(cam.active);
        }

        /// <summary>
        /// Nothing implements this, so the lookup returns null.
        /// </summary>
        interface INotImplemented { }

        [Fact]
        public void GameObjectExFindsComponentsByInterface()
        {
            var root = new GameObject("root");
            var own = root.AddComponent<HoverTrigger>();
            root.AddComponent<KeyboardTrigger>();
            var child = new GameObject("child").AddComponent<NavigationHandler>();
            child.transform.SetParent(root.transform);
            var hidden = new GameObject("hidden").AddComponent<HoverTrigger>();
            hidden.transform.SetParent(root.transform);
            hidden.gameObject.SetActive(false);

            // Only components on root itself count, not those on its children.
            Assert.Equal(new object[] { own }, root.GetInterfaces<IBaseBehaviour>());
            Assert.Same(own, root.GetInterface<IPointerEnterHandler>());
            Assert.Same(child, root.GetInterfaceInChildren<IMoveHandler>());
            // The inactive "hidden" child is left out of the results.
            Assert.Equal(new object[] { own }, root.GetInterfacesInChildren<IPointerExitHandler>());
            Assert.Null(root.GetInterface<INotImplemented>());
            // Asking with a class rather than an interface throws.
            Assert.Throws<SystemException>(() => root.GetInterface<HoverTrigger>());
            Assert.Throws<SystemException>(() => root.GetInterfacesInChildren<MonoBehaviour>());
        }

        [Fact]
        public void AudioScaleConvertsWithAMinus80DbFloor()
        {
            // 0.5 is -6.02 dB. 0.00005 would be about -86 dB and is floored at -80, and 0 is also
            // floored at -80.
            Assert.Equal(0f, AudioScale.LevelToDB(1f));
            Assert.Equal(-6.02f, AudioScale.LevelToDB(0.5f), 2);
            Assert.Equal(-80f, AudioScale.LevelToDB(0.00005f));
            Assert.Equal(-80f, AudioScale.LevelToDB(0f));
            Assert.Equal(0.5f, AudioScale.DBToLevel(-6.0206f), 3);
            // The -80 dB floor maps back to silence, not to a small level.
            Assert.Equal(0f, AudioScale.DBToLevel(-80f));
            Assert.Equal(0.355f, AudioScale.LoudnessToLevel(0.5f), 3);
            Assert.Equal(0.5f, AudioScale.LevelToLoudness(AudioScale.LoudnessToLevel(0.5f)), 4);
            // Levels above 1 give a loudness of 1.
            Assert.Equal(1f, AudioScale.LevelToLoudness(2f));
        }

        class Item : LazyList.IItem
        {
            public int index;
            public bool keep;
            public void IndexChanged(int index) { this.index = index; }
        }

        [Fact]
        public void LazyListInstantiatesWrappedRangesAndKeepsAFailedDestroy()
        {
            var made = new List<int>();
            // "bad" yields no item, so instantiating it fails. Destroying "e1" fails because its
            // item is marked keep.
            var list = new LazyList((i, entry) => { made.Add(i); return (string)entry == "bad" ? null : new Item { index = i, keep = (string)entry == "e1" }; },
                                    item => !((Item)item).keep);
            list.AddRange(new object[] { "e0", "e1", "e2", "e3", "e4" });

            // With 5 entries, 4 from index 3 with wrap-around gives 3, 4, 0 and 1.
            Assert.True(list.InstantiateRange(3, 4, wrapAround: true));
            Assert.Equal(new[] { 3, 4, 0, 1 }, made);
            made.Clear();
            // Entries already instantiated are not made again. Without wrap-around, (2, 9) stops
            // at the end, so only 2 is new and the call still succeeds.
            Assert.True(list.InstantiateRange(3, 4));
            Assert.True(list.InstantiateRange(2, 9));
            Assert.Equal(new[] { 2 }, made);

            // A failed destroy keeps the entry: the count stays 5 and index 1 stays instantiated.
            Assert.False(list.RemoveAt(1));
            Assert.Equal(5, list.count);
            Assert.True(list.IsInstantiated(1));
            Assert.True(list.RemoveAt(0));
            // After index 0 is removed, "e1" moves down to index 0.
            Assert.Equal("e1", list.Get(0));

            list.Insert(1, "bad");
            list.DestroyAll();
            // "bad" at index 1 fails the range. The kept "e1" at 0 survived DestroyAll, and index
            // 2 is left uninstantiated.
            Assert.False(list.InstantiateRange(0, 3));
            Assert.True(list.IsInstantiated(0));
            Assert.False(list.IsInstantiated(2));
        }

        [Fact]
        public void CanvasGroupsAboveDecideWhetherAUIBehaviourIsInteractable()
        {
            var root = new GameObject("root").AddComponent<CanvasGroup>();
            var mid = new GameObject("mid").AddComponent<CanvasGroup>();
            mid.transform.SetParent(root.transform);
            var ui = new GameObject("ui").AddComponent<BaseUIBehaviour>();
            ui.transform.SetParent(mid.transform);
            // The property is non-public, so it is read through reflection.
            var allowed = typeof(BaseUIBehaviour).GetProperty("groupsAllowInteraction", BindingFlags.Instance | BindingFlags.NonPublic);

            // A non-interactable group anywhere above the behaviour blocks interaction.
            root.interactable = false;
            Assert.False((bool)allowed.GetValue(ui));
            // ignoreParentGroups stops the walk at "mid", but mid's own interactable still counts.
            mid.ignoreParentGroups = true;
            Assert.True((bool)allowed.GetValue(ui));
            mid.interactable = false;
            Assert.False((bool)allowed.GetValue(ui));
        }

        [Fact]
        public void MakeToggleOffClearsTheToggleAtStart()
        {
            var toggle = new GameObject("entry").AddComponent<Toggle>();
            toggle.isOn = true;
            var changes = new List<bool>();
            toggle.onValueChanged.AddListener(changes.Add);
            toggle.gameObject.AddComponent<MakeToggleOff>();
            Frames(1);
            Assert.False(toggle.isOn);
            // Turning the toggle off raises onValueChanged once, with false.
            Assert.Equal(new[] { false }, changes);
        }

        [Fact]
        public void SceneLoaderAddsItsSceneOnStart()
        {
            var loaded = new List<string>();
            SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name + " " + mode);
            foreach (var (name, async) in new[] { ("Lobby", false), ("Hall", true) })
            {
                var loader = Make<SceneLoader>(name);
                Set(loader, "sceneName", name);
                Set(loader, "loadAsync", async);
                loader.gameObject.SetActive(true);
            }
            var idle = Make<SceneLoader>("idle");
            Set(idle, "sceneName", "Idle");
            Set(idle, "loadOnStart", false);
            idle.gameObject.SetActive(true);
            Frames(1);

            // Synchronous and asynchronous loaders have both added their scenes by the end of the
            // first frame. "Idle" has loadOnStart off and never loads.
            Assert.Equal(new[] { "Lobby Additive", "Hall Additive" }, loaded);
            Assert.Equal(3, SceneManager.sceneCount);
            // Main plus the two loaded scenes make 3, and the added scenes do not become active.
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void UtilityAndroidProtocalReadsSystemSettings()
        {
            // systemSettings is shared device state, so the keys are removed again in finally.
            var settings = AndroidDevice.Device.systemSettings;
            settings["screen_brightness"] = "128";
            settings["font_scale"] = "1.5";
            try
            {
                // The value is read as the default's type, and a missing key returns the default.
                Assert.Equal(128, UtilityAndroidProtocal.GetSystemValue("screen_brightness", 5));
                Assert.Equal(128L, UtilityAndroidProtocal.GetSystemValue("screen_brightness", 5L));
                Assert.Equal(1.5f, UtilityAndroidProtocal.GetSystemValue("font_scale", 1f));
                Assert.Equal(7, UtilityAndroidProtocal.GetSystemValue("missing", 7));
                Assert.True(UtilityAndroidProtocal.GetSystemValue("screen_brightness", true));
            }
            finally
            {
                settings.Remove("screen_brightness");
                settings.Remove("font_scale");
            }
        }

        [Fact]
        public void AndroidThreadRunsTasksOneAtATime()
        {
            int running = 0, most = 0;
            using (var done = new CountdownEvent(4))
            {
                for (int i = 0; i < 4; i++)
                {
                    // Each task goes through its own thread object, yet the tasks never overlap:
                    // most stays 1.
                    new LocalMediaProviderAndroidThread().AssignTask(() =>
                    {
                        most = Math.Max(most, Interlocked.Increment(ref running));
                        Thread.Sleep(30);
                        Interlocked.Decrement(ref running);
                        done.Signal();
                    });
                }
                // Waits up to 5 s for all four tasks.
                Assert.True(done.Wait(5000));
            }
            Assert.Equal(1, most);
        }

        [Fact]
        public void PermissionRequestRejectsEmptyNamesAndReportsEachName()
        {
            // A null array, an empty name and a null entry all throw ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => PermissionRequest.Create(null));
            Assert.Throws<ArgumentNullException>(() => PermissionRequest.Create(new[] { "CAMERA", "" }));
            Assert.Throws<ArgumentNullException>(() => PermissionRequest.Create(new[] { null, "CAMERA" }));

            // The test installs a new requester instance before sending.
            GvrPermissionsRequester.Instance = new GvrPermissionsRequester();
            var request = PermissionRequest.Create(new[] { "READ_EXTERNAL_STORAGE", "CAMERA" });
            var operation = request.Send();
            // The operation has already finished when Send returns, with one granted result per
            // name, in request order.
            Assert.False(operation.keepWaiting);
            Assert.Equal(new[] { "READ_EXTERNAL_STORAGE", "CAMERA" }, request.results.Select(s => s.name));
            Assert.All(request.results, s => Assert.True(s.granted));
            Assert.True(PermissionRequest.IsPermissionGranted("CAMERA"));
        }
    }
}
