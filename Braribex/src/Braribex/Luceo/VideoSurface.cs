/*
 * Keeps a FlexibleSurface and its material matched to the video being shown. Changing
 * projectionFormat, stereoFormat or planeIsCurved, a new aspect ratio from the player, and Start
 * all run UpdateSurface. UpdateSurface first sets the sweep and curvature and applies them, then
 * sets the texture scale and offset. The format setters raise their events only after the surface
 * has been updated.
 */
using System;
using UnityEngine;
using Braribex.ViveToolkit;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    /// <summary>
    /// Shapes the FlexibleSurface the video is drawn on for the projection, and shows one eye's
    /// part of the video texture for the stereo format.
    /// </summary>
    [RequireComponent(typeof(FlexibleSurface))]
    public class VideoSurface : MonoBehaviour
    {
        [SerializeField]
        private MediaPlayer mediaPlayer;

        [SerializeField]
        [Tooltip("Width of the planar screen, in degrees of sweep")]
        private float planarSweepAngle = 90f;

        [SerializeField]
        private ProjectionFormat _projectionFormat;

        [SerializeField]
        private StereoFormat _stereoFormat;

        private bool _planeIsCurved;
        /// <summary>
        /// Width over height of the video. It starts at the player's default until textureChanged
        /// reports a positive ratio, and it only affects the planar sweep.
        /// </summary>
        private float aspectRatio = MediaPlayer.DefaultAspectRatio;

        private FlexibleSurface _surface;
        private FlexibleSurface surface
        {
            get
            {
                if (_surface == null)
                {
                    _surface = GetComponent<FlexibleSurface>();
                }
                return _surface;
            }
        }

        public event Action<ProjectionFormat> projectionFormatChanged;
        public event Action<StereoFormat> stereoFormatChanged;

        public ProjectionFormat projectionFormat
        {
            get { return _projectionFormat; }
            set
            {
                // An equal value is ignored, so there is no update and no event; ViveVideo listens
                // to these events to store the format on the current item.
                if (_projectionFormat != value)
                {
                    _projectionFormat = value;
                    UpdateSurface();
                    projectionFormatChanged?.Invoke(value);
                }
            }
        }

        public StereoFormat stereoFormat
        {
            get { return _stereoFormat; }
            set
            {
                if (_stereoFormat != value)
                {
                    _stereoFormat = value;
                    UpdateSurface();
                    stereoFormatChanged?.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Bends the planar screen around the viewer; the spheres are always curved.
        /// </summary>
        public bool planeIsCurved
        {
            get { return _planeIsCurved; }
            set
            {
                // Unlike the format setters, this updates the surface even when the value is
                // unchanged, and it raises no event.
                _planeIsCurved = value;
                UpdateSurface();
            }
        }

        /// <summary>
        /// Planar is a sheet as high as the video's aspect ratio gives; the spheres surround the
        /// viewer. The texture shows the left eye: the top, bottom, left or right half.
        /// </summary>
        private void UpdateSurface()
        {
            switch (projectionFormat)
            {
                case ProjectionFormat.Planar:
                    // Height follows the aspect ratio: a 90 degree sweep with a 16:9 video gives
                    // 90 / 1.777... = 50.625 degrees.
                    surface.sweepAngle = new Vector2(planarSweepAngle, planarSweepAngle / aspectRatio);
                    surface.curveX = planeIsCurved ? 1f : 0f;
                    surface.curveY = 0f;
                    break;
                case ProjectionFormat.Sphere180:
                case ProjectionFormat.Sphere360:
                    // Sphere180 sweeps 180 degrees horizontally and Sphere360 the full circle;
                    // both span 180 degrees vertically.
                    surface.sweepAngle = new Vector2(projectionFormat == ProjectionFormat.Sphere180 ? 180 : 360, 180);
                    surface.curveX = 1f;
                    surface.curveY = 1f;
                    break;
            }
            surface.Apply();

            Vector2 scale = Vector2.one;
            Vector2 offset = Vector2.zero;
            switch (stereoFormat)
            {
                case StereoFormat.TopBottom:
                case StereoFormat.BottomTop:
                    scale.y = 0.5f;
                    // Texture coordinates start at the bottom, so TopBottom offsets by 0.5 to show
                    // the upper half, and BottomTop shows the lower half.
                    offset.y = stereoFormat == StereoFormat.TopBottom ? 0.5f : 0f;
                    break;
                case StereoFormat.LeftRight:
                case StereoFormat.RightLeft:
                    scale.x = 0.5f;
                    // RightLeft puts the left eye on the right side of the texture, hence the 0.5
                    // offset.
                    offset.x = stereoFormat == StereoFormat.RightLeft ? 0.5f : 0f;
                    break;
            }
            surface.material.mainTextureScale = scale;
            surface.material.mainTextureOffset = offset;
        }

        private void Awake()
        {
            if (mediaPlayer != null)
            {
                mediaPlayer.textureChanged += (texture, ratio) =>
                {
                    // A zero or negative ratio is skipped, so the planar sweep is never divided by
                    // it; an unchanged ratio causes no update.
                    if (ratio > 0 && ratio != aspectRatio)
                    {
                        aspectRatio = ratio;
                        UpdateSurface();
                    }
                };
            }
        }

        private void Start()
        {
            // The serialized formats never pass through the setters, so Start shapes the surface
            // for them once.
            UpdateSurface();
        }
    }
}
