/*
 * Picks a subtitle placement strategy by mode and forwards each Update to it. The constructor
 * records the subtitle's anchored position and scale as defaults before any strategy changes them,
 * and each Fixed strategy is built from those defaults. It starts in Stop with no strategy, so
 * Update does nothing until SetUp picks a mode.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.SubtitlePosition {
    public class SubtitlePosManager
    {
        public enum SubtitleMode
        {
            Fixed,
            FollowHeadImmediately,
            AppearInFrontThenFixed,
            Stop
        }
        public SubtitlePosManager(GameObject p_cameraTracker, GameObject p_subtitleObject)
        {
            cameraTracker = p_cameraTracker;
            subtitleUIObject = p_subtitleObject;
            // Captured once, so returning to Fixed after FollowHeadImmediately has changed the
            // scale restores the original placement. The subtitle needs a RectTransform.
            defaultPosition = p_subtitleObject.GetComponent<RectTransform>().anchoredPosition3D;
            defaultScale = p_subtitleObject.transform.localScale;
        }

        private SubtitlePosBase subtitleBaseClass;
        private SubtitleMode selectedMode = SubtitleMode.Stop;
        private GameObject cameraTracker;
        private GameObject subtitleUIObject;

        //Default settings
        private Vector3 defaultPosition;
        private Vector3 defaultScale;

        public void SetUp(SubtitleMode p_mode)
        {
            selectedMode = p_mode;
            // The "g" format prints the enum member's name.
            Debug.Log("SubtitleMode " + selectedMode.ToString("g"));
            switch (selectedMode)
            {
                case SubtitleMode.Fixed:
                    subtitleBaseClass = new FixedSubtitle(cameraTracker, subtitleUIObject, defaultPosition, defaultScale);
                    break;
                case SubtitleMode.FollowHeadImmediately:
                    subtitleBaseClass = new FollowHeadImmediately(cameraTracker, subtitleUIObject, defaultPosition, defaultScale);
                    break;
                case SubtitleMode.AppearInFrontThenFixed:
                    break;
                // Stop and any undefined enum value land here and clear the strategy.
                default:
                    selectedMode = SubtitleMode.Stop;
                    subtitleBaseClass = null;
                    break;
            }
        }

        public void Update(Vector3 p_relativePosition, Vector3 p_relativeScale)
        {
            // Skips work when stopped or when no strategy has been built yet.
            if (selectedMode == SubtitleMode.Stop || subtitleBaseClass == null) { return; }
            subtitleBaseClass.OnUpdate(p_relativePosition, p_relativeScale);
        }
    }
}
