/*
 * Exercises three toolkit components in the engine test harness: a mesh-building surface's
 * geometry, winding and mesh ownership across copies; a shortcut list's favorite toggle tracking
 * its canvas view through a fade; and a volume control's mute label read from a locale table. Each
 * test creates its objects with Make and Child, sets their fields through Set, activates them,
 * then calls Frames wherever the behavior under test needs frames to pass.
 */
using System.IO;
using System.Linq;
using Braribex.Luceo;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Braribex.Tests
{
    public class ToolkitTests : EngineTest
    {
        /// <summary>
        /// Creates a new GameObject under parent and adds T to it; passing false to SetParent keeps
        /// the local position, rotation and scale instead of adjusting them to keep the world
        /// transform.
        /// </summary>
        static T Child<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        [Fact]
        public void FlexibleSurface_DefaultSphere_FlatSheet_AndReversedWinding()
        {
            var surface = Make<FlexibleSurface>("Sphere");
            Set(surface, "_curveX", 1f);
            Set(surface, "_curveY", 1f);
            surface.gameObject.SetActive(true);
            var mesh = surface.GetComponent<MeshFilter>().sharedMesh;

            // The counts fit a grid of 33 by 17 vertices (561) with 32 by 16 cells, each cell
            // split into two triangles of three indices: 32 × 16 × 2 × 3 = 3072.
            Assert.Equal(561, mesh.vertices.Length);
            Assert.Equal(3072, mesh.triangles.Length);
            for (int i = 0; i < mesh.vertices.Length; i++)
            {
                Assert.Equal(1f, mesh.vertices[i].magnitude, 3);
                Assert.Equal(-1f, Vector3.Dot(mesh.vertices[i], mesh.normals[i]), 3); // faces the viewer
            }

            surface.curveX = 0;
            surface.curveY = 0;
            surface.Apply();
            Assert.All(mesh.vertices, v => Assert.Equal(1f, v.z, 4));
            // With no curve the sheet lies flat at z = 1, and its widest x is π, half the
            // circumference of the unit circle, which fits a flat sheet keeping the curved one's
            // horizontal arc length.
            Assert.Equal(Mathf.PI, mesh.vertices.Max(v => v.x), 3);
            AssertFacing(mesh, -1); // front faces (clockwise seen from the origin) and normals towards the viewer

            surface.reverseNormal = true;
            surface.Apply();
            AssertFacing(mesh, 1);

            // A copy builds its own mesh, so destroying it leaves the original's.
            var copy = UnityEngine.Object.Instantiate(surface);
            Assert.NotSame(mesh, copy.GetComponent<MeshFilter>().sharedMesh);
            UnityEngine.Object.Destroy(copy.gameObject);
            // Destroy takes effect at the end of the frame, so one frame passes before the
            // original mesh is checked.
            Frames(1);
            // Unity's == reports a destroyed object as null, which Assert.NotNull would not see,
            // so the comparison is written out.
            Assert.False(mesh == null);
            Assert.Same(mesh, surface.GetComponent<MeshFilter>().sharedMesh);
        }

        /// <summary>
        /// For each triangle, the cross product of its two edges from the first vertex gives the
        /// normal implied by its winding; that normal and the stored normal of the first vertex
        /// must both have a z component with the sign of side (-1 towards the origin, 1 away).
        /// </summary>
        static void AssertFacing(Mesh mesh, float side)
        {
            var t = mesh.triangles;
            var v = mesh.vertices;
            for (int i = 0; i < t.Length; i += 3)
            {
                var n = Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]);
                Assert.True(n.z * side > 0 && mesh.normals[t[i]].z * side > 0);
            }
        }

        [Fact]
        public void ShortcutList_FavoriteToggle_FollowsViewOnTweenOff()
        {
            var view = Make<CanvasStateController>("Shortcuts");
            var list = view.gameObject.AddComponent<ShortcutList>();
            var toggle = Child<Toggle>("Favorite", view.transform);
            list.view = view;
            list.favoriteToggle = toggle;
            view.gameObject.SetActive(true);
            Frames(1);
            Assert.True(toggle.gameObject.activeSelf && toggle.interactable);

            // Hiding starts a tween: during it the toggle stays visible but cannot be used.
            list.Show(false);
            Assert.Equal(CanvasStateController.State.Tween, view.state);
            Assert.True(toggle.gameObject.activeSelf);
            Assert.False(toggle.interactable);

            // Twenty frames let the fade finish; the view is then Off, the toggle is hidden and
            // the group neither shows nor takes input.
            Frames(20);
            var group = view.GetComponent<CanvasGroup>();
            Assert.Equal(CanvasStateController.State.Off, view.state);
            Assert.False(toggle.gameObject.activeSelf);
            Assert.True(group.alpha == 0 && !group.interactable && !group.blocksRaycasts);

            list.Show(true);
            Assert.True(toggle.gameObject.activeSelf && !toggle.interactable);
            Frames(20);
            Assert.Equal(CanvasStateController.State.On, view.state);
            Assert.True(toggle.interactable && group.alpha == 1 && group.blocksRaycasts);
        }

        [Fact]
        public void VolumeControl_MuteLabel_FromLocaleWithFallback_FollowsLanguage()
        {
            // The language is global state, so it is saved here and restored in the finally block.
            var oldLanguage = Locale.language;
            Application.streamingAssetsPath = Path.Combine(dataPath, "StreamingAssets");
            Directory.CreateDirectory(Path.Combine(Application.streamingAssetsPath, "Locale"));
            File.WriteAllText(Path.Combine(Application.streamingAssetsPath, "Locale", "French.json"),
                "{\"texts\": [{\"id\": \"mute\", \"text\": \"Couper\"}, {\"id\": \"unmute\", \"text\": \"Rétablir\"}]}");
            try
            {
                // Unknown has no table file, so the label shows the control's fallback text.
                Locale.language = SystemLanguage.Unknown; // no table: the fallbacks show
                var control = Make<VolumeControl>("Volume");
                var button = Child<Button>("Mute", control.transform);
                button.targetGraphic = button.gameObject.AddComponent<Image>();
                var label = Child<Text>("Label", control.transform);
                var slider = Child<Slider>("Slider", control.transform);
                slider.value = 0.5f;
                Set(control, "muteButton", button);
                Set(control, "muteText", label);
                Set(control, "volumeSlider", slider);
                Set(control, "normalVolumeText", "mute");
                Set(control, "mutedVolumeText", "unmute");
                Set(control, "localizeText", true);
                control.gameObject.SetActive(true);
                Assert.Equal("Mute", label.text);

                button.OnPointerClick(new PointerEventData(null));
                Assert.Equal("Unmute", label.text);

                // Changing the language updates the label at once, with no frame advanced, and
                // keeps the muted state.
                Locale.language = SystemLanguage.French;
                Assert.Equal("Rétablir", label.text);
                button.OnPointerClick(new PointerEventData(null));
                Assert.Equal("Couper", label.text);
                Assert.Equal(0.5f, slider.value);
            }
            finally
            {
                Locale.language = oldLanguage;
            }
        }
    }
}
