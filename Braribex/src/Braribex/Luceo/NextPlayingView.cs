/*
 * Shows a countdown panel for the next media item and invokes a callback when the countdown runs
 * out. Each second it writes the remaining seconds into the inherited duration text.
 * StartCountDown switches the canvas on and starts the coroutine, while CancelCountDown stops
 * every coroutine on this component and hides the panel again. countDownStarted is true while the
 * coroutine runs and is cleared both on completion and on cancellation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Braribex.ViveToolkit.Media;
using Braribex.ViveToolkit.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Braribex.Luceo
{
    [RequireComponent(typeof(CanvasStateController))]
    public class NextPlayingView : MediaItemView
    {
        public ProximityFading panelFadingControl;

        private CanvasStateController _view;
        private CanvasStateController view
        {
            get
            {
                if (_view == null)
                {
                    _view = GetComponent<CanvasStateController>();
                }
                return _view;
            }
        }

        public bool countDownStarted { get; private set; }
        public void StartCountDown(float duration, Action callback)
        {
            view.state = CanvasStateController.State.On;

            // If the object is inactive, the canvas is still switched on but no coroutine starts,
            // so the callback never fires and countDownStarted is left as it was.
            if (isActiveAndEnabled)
            {
                StartCoroutine(CountDownCoroutine(duration, callback));
            }
        }

        public void CancelCountDown()
        {
            StopAllCoroutines();
            view.state = CanvasStateController.State.Off;
            panelFadingControl.forceVisible = false;
            
            countDownStarted = false;
        }

        private IEnumerator CountDownCoroutine(float duration, Action callback)
        {
            countDownStarted = true;

            view.state = CanvasStateController.State.On;
            panelFadingControl.forceVisible = true;

            // Steps down one second per pass. With a duration of 3 the text reads 3, 2 and then 1,
            // each held for one second, so the panel hides and the callback fires after about
            // three seconds.
            for (float time = duration; time > 0; time -= 1)
            {
                if (this.duration != null)
                {
                    this.duration.text = "Next up in " + Mathf.RoundToInt(time) + " seconds";
                }

                yield return new WaitForSeconds(1f);
            }

            view.state = CanvasStateController.State.Off;
            panelFadingControl.forceVisible = false;

            if (callback != null)
            {
                callback();
            }
            
            countDownStarted = false;
        }
    }
}
