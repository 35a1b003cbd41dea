/*
 * Places the subtitle once, in the constructor, at the given anchored position and scale with its
 * parent's rotation; OnUpdate does nothing, so it stays there.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.SubtitlePosition {
    public class FixedSubtitle : SubtitlePosBase
    {
        public FixedSubtitle(GameObject p_camera, GameObject p_subtitleObject, Vector3 p_position, Vector3 p_scale) :
            base(p_camera, p_subtitleObject)
        {
            p_subtitleObject.transform.GetComponent<RectTransform>().anchoredPosition3D = p_position;
            p_subtitleObject.transform.localScale = p_scale;
            // Needs the subtitle to have a parent and a RectTransform.
            p_subtitleObject.transform.rotation = p_subtitleObject.transform.parent.rotation;
        }

        public override void OnUpdate(Vector3 p_relativePosition, Vector3 p_relativeScale)
        {

        }
    }
}
