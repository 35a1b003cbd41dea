using System;
using System.Collections.Generic;
using Braribex.Luceo;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Braribex.Tests
{
    public class ModalViewTests : EngineTest
    {
        /// <summary>A panel switching at once, inactive until the caller activates it.</summary>
        static CanvasStateController Panel(string name, bool shown)
        {
            var panel = Make<CanvasStateController>(name);
            // A zero duration makes every change of shown take effect within the setter, so the
            // asserts can follow it at once.
            Set(panel, "_duration", 0f);
            Set(panel, "_state", shown ? CanvasStateController.State.On : CanvasStateController.State.Off);
            return panel;
        }

        static CanvasStateController Shown(string name, bool shown)
        {
            var panel = Panel(name, shown);
            panel.gameObject.SetActive(true);
            return panel;
        }

        [Fact]
        public void ModalHidesTheOtherViewsAndRestoresThemWhenItCloses()
        {
            var modal = Shown("settings", false);
            var otherModal = Shown("about", false);
            var open = Shown("menu", true);
            var closed = Shown("preview", false);
            // The browser's toggle is on, and the test expects the browser back once no modal is
            // open.
            var browser = new GameObject("browser").AddComponent<CanvasStateSelfController>();
            var browserToggle = new GameObject("browser toggle").AddComponent<Toggle>();
            browserToggle.isOn = true;
            var group = Make<ViewGroup>("views");
            group.modalViews = new[] { modal, otherModal };
            group.otherViews = new[] { open, closed };
            group.embeddedMediaBrowser = browser;
            group.embeddedMediaBrowserToggle = browserToggle;
            var shownEvents = new List<bool>();
            group.onModalShown.AddListener(shownEvents.Add);
            group.gameObject.SetActive(true);
            Frames(1);

            // Showing a modal hides the other views and the embedded browser.
            modal.shown = true;
            Assert.False(open.shown);
            Assert.False(browser.shown);
            Assert.Same(modal, group.modalView);
            modal.shown = false;
            // Only views that were shown before the modal come back; "preview" stays hidden.
            Assert.True(open.shown);
            Assert.False(closed.shown);
            Assert.True(browser.shown);
            Assert.Null(group.modalView);

            // A modal shown under the top one comes back when that closes, and hides the others again.
            modal.shown = true;
            // With "settings" on top, showing "about" leaves it hidden until the top one closes.
            otherModal.shown = true;
            Assert.False(otherModal.shown);
            modal.shown = false;
            Assert.True(otherModal.shown);
            Assert.False(open.shown || browser.shown);
            Assert.Same(otherModal, group.modalView);
            otherModal.shown = false;
            Assert.True(open.shown && browser.shown);
            // An event fires only when the group goes between no modal and some modal: on, off,
            // on, and finally off. Handing over from "settings" to "about" fires nothing.
            Assert.Equal(new[] { true, false, true, false }, shownEvents);
            Assert.DoesNotContain(log, line => line.StartsWith("Exception"));
        }

        [Fact]
        public void PassengerDialogTogglesTheAppFlagAndSwapsWithItsTarget()
        {
            // Stored as 1, so the app starts with the flag set and the toggle reads on.
            PlayerPrefs.SetInt("IgnorePassengerModeConfirmDialog", 1);
            var app = Make<ViveVideo>("app");
            Set(app, "mediaPlayer", new GameObject("player").AddComponent<MediaPlayer>());
            Set(app, "surface", new GameObject("surface").AddComponent<VideoSurface>());
            app.gameObject.SetActive(true);

            var toggle = new GameObject("ignore").AddComponent<Toggle>();
            var target = Shown("passenger settings", true);
            var self = Panel("dialog", false);
            var dialog = self.gameObject.AddComponent<PassengerModeDialog>();
            Set(dialog, "app", app);
            Set(dialog, "ignoreConirmDialog", toggle);
            dialog.targetCanvasStateController = target;
            self.gameObject.SetActive(true);
            Assert.True(toggle.isOn);

            // The click turns the toggle off. The default of 1 in GetInt shows that the 0 was
            // really written.
            toggle.OnPointerClick(new PointerEventData(null));
            Assert.False(app.ignorePassengerModeConfirmDialog);
            Assert.Equal(0, PlayerPrefs.GetInt("IgnorePassengerModeConfirmDialog", 1));

            // The dialog and its target swap: one is shown exactly when the other is hidden.
            dialog.SetUIStatus(true);
            Assert.True(self.shown);
            Assert.False(target.shown);
            dialog.SetUIStatus(false);
            Assert.False(self.shown);
            Assert.True(target.shown);
        }

        [Fact]
        public void HoverDriverSwitchesAfterItsDelaysAndIgnoresAnExitInTheEntersFrame()
        {
            var target = Shown("controls", true);
            var driver = Make<HoverStateDriver>("hover");
            Set(driver, "targetViews", new List<CanvasStateController> { target });
            Set(driver, "hoveredState", CanvasStateController.State.On);
            Set(driver, "inDelay", 0.5f);
            Set(driver, "outDelay", 1f);
            driver.gameObject.SetActive(true);
            // After the first frame the target is in its not-hovered state, even though it was
            // created shown.
            Frames(1);
            Assert.False(target.shown);

            var pointer = new PointerEventData(null);
            // The exit comes in the same frame as the enter and is ignored, so the hover still
            // takes effect after the 0.5 s in-delay.
            driver.OnPointerEnter(pointer);
            driver.OnPointerExit(pointer);
            // At 0.45 s the target is still hidden; by 0.55 s it is shown.
            Engine.Run(0.45f);
            Assert.False(target.shown);
            Engine.Run(0.1f);
            Assert.True(target.shown);

            // The 1 s out-delay: still shown at 0.9 s, hidden by 1.05 s.
            driver.OnPointerExit(pointer);
            Engine.Run(0.9f);
            Assert.True(target.shown);
            Engine.Run(0.15f);
            Assert.False(target.shown);
        }

        [Fact]
        public void HoverSelfDriverOnlyPutsItsTargetsToTheNormalState()
        {
            var target = new GameObject("overlay").AddComponent<CanvasStateSelfController>();
            var driver = Make<HoverStateSelfDriver>("hover");
            Set(driver, "targetViews", new List<CanvasStateSelfController> { target });
            driver.gameObject.SetActive(true);
            Frames(1);
            Assert.False(target.shown);

            // Hovering does not show or hide the target for a whole second. Disabling the driver
            // puts it back to the normal, hidden state.
            target.shown = true;
            driver.OnPointerEnter(new PointerEventData(null));
            Engine.Run(1f);
            Assert.True(target.shown);
            driver.enabled = false;
            Assert.False(target.shown);
        }

        [Fact]
        public void ProximityFadingShowsItsViewUnlessForcedClosed()
        {
            var view = Make<CanvasGroup>("panel");
            view.alpha = 0.3f;
            var fading = new GameObject("fading").AddComponent<ProximityFading>();
            fading.targetView = view;
            // While forceClose is set the view stays inactive and its alpha is left at 0.3.
            fading.forceClose = true;
            var changes = new List<bool>();
            fading.onVisibilityChanged.AddListener(changes.Add);
            Frames(3);
            Assert.False(view.gameObject.activeSelf);
            Assert.Equal(0.3f, view.alpha);

            fading.forceClose = false;
            Frames(3);
            Assert.True(fading.visible);
            Assert.True(view.gameObject.activeSelf);
            Assert.Equal(1f, view.alpha);
            Assert.True(view.interactable);
            // Visibility changes once, to true, when forceClose is cleared.
            Assert.Equal(new[] { true }, changes);
        }

        [Fact]
        public void NextUpCountsDownAndCancelStopsTheCallback()
        {
            var fading = new GameObject("fading").AddComponent<ProximityFading>();
            var label = new GameObject("label").AddComponent<Text>();
            var next = Make<NextPlayingView>("next up");
            var panel = next.GetComponent<CanvasStateController>();
            Set(panel, "_duration", 0f);
            Set(panel, "_state", CanvasStateController.State.Off);
            Set(next, "duration", label);
            next.panelFadingControl = fading;
            next.gameObject.SetActive(true);

            int played = 0;
            next.StartCountDown(3, () => played++);
            Assert.Equal("Next up in 3 seconds", label.text);
            Assert.True(panel.shown);
            Assert.True(fading.forceVisible);
            // 1.05 s into a 3 s countdown the label reads 2 seconds. Two more seconds end it and
            // call the callback once.
            Engine.Run(1.05f);
            Assert.Equal("Next up in 2 seconds", label.text);
            Engine.Run(2f);
            Assert.Equal(1, played);
            Assert.False(panel.shown);
            Assert.False(next.countDownStarted);

            next.StartCountDown(3, () => played++);
            Engine.Run(1f);
            // Cancelling hides the panel and drops forceVisible, and the callback never runs even
            // 3 s later.
            next.CancelCountDown();
            Assert.False(panel.shown);
            Assert.False(fading.forceVisible);
            Assert.False(next.countDownStarted);
            Engine.Run(3f);
            Assert.Equal(1, played);
        }
    }
}
