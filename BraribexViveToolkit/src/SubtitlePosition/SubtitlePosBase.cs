/*
 * Base for subtitle placement strategies: holds the camera and subtitle objects, and subclasses
 * place the subtitle in OnUpdate, which SubtitlePosManager calls from its Update.
 */
using UnityEngine;

namespace Braribex.ViveToolkit.SubtitlePosition {
    public abstract class SubtitlePosBase
    {
        protected GameObject _camera;
        protected GameObject _subtitleObject;

        public SubtitlePosBase(GameObject p_camera, GameObject p_subtitleObject)
        {
            _camera = p_camera;
            _subtitleObject = p_subtitleObject;
        }

        public abstract void OnUpdate(Vector3 p_relativePosition, Vector3 p_relativeScale);
    }
}
