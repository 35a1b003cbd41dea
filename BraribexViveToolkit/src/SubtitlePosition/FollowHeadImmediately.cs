/*
 * Each OnUpdate turns the subtitle to the camera's rotation and eases it toward a point radius
 * units ahead of the camera and yOffset units below along the subtitle's up axis. The constructor
 * sets a fixed scale and ignores the passed position and scale.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.SubtitlePosition {
    public class FollowHeadImmediately : SubtitlePosBase
    {
        private float radius = 6.2f;
        private float followSpeed = 40f;
        private float yOffset = 1.9f;

        public FollowHeadImmediately(GameObject p_camera, GameObject p_subtitleObject, Vector3 p_position, Vector3 p_scale) :
            base(p_camera, p_subtitleObject)
        {
            _subtitleObject.transform.localScale = new Vector3(0.00885f, 0.009F, 0.00885f);
        }

        public override void OnUpdate(Vector3 p_relativePosition, Vector3 p_relativeScale)
        {
            Vector3 l_location = _camera.transform.position;
            Vector3 l_forward = _camera.transform.forward;
            // Set before the target is computed so transform.up uses the new rotation.
            _subtitleObject.transform.eulerAngles = _camera.transform.eulerAngles;
            Vector3 l_target = l_forward * radius + l_location + _subtitleObject.transform.up * yOffset * -1;
            // t is 40 times deltaTime, about 0.44 at 90 fps; Lerp clamps t at 1, so at 40 fps or
            // slower the subtitle snaps to the target.
            _subtitleObject.transform.position = Vector3.Lerp(_subtitleObject.transform.position, l_target, followSpeed * Time.deltaTime);
        }
    }
}
