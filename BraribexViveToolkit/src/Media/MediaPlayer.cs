/*
 * A Unity component that exposes IMediaPlayer by forwarding nearly every member and event to a
 * lazily created EmtMediaPlayer, and that routes the backend's output to scene objects. Awake
 * first lets the backend attach to this GameObject and then shows an initial texture. It
 * subscribes to texture and subtitle changes so the chosen renderer, raw image or subtitle canvas
 * text stays updated, and it can start loading the serialized url. Update pumps the backend each
 * frame, which loads and advances subtitles. Shared static textures supply an opaque default
 * background and a transparent one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Braribex.ViveToolkit.Media
{
    public class MediaPlayer : BaseBehaviour, IMediaPlayer
    {
        /// <summary>
        /// Only MaterialOverride and RawImage change anything in UpdateRenderTarget; the other
        /// values leave targets untouched.
        /// </summary>
        public enum RenderMode
        {
            RenderTexture,
            MaterialOverride,
            RawImage,
            APIOnly,
            UnityUIObject,
        }

        public enum AudioMode
        {
            None,
            Normal,
            Spatialized
        }

        public enum SubtitleMode
        {
            RenderTexture,
            TextOverride,
            RawImage,
            APIOnly,
            UIElements,
        }

        /// <summary>
        /// An opaque near-black color that fills the placeholder texture shown when no video frame
        /// is available.
        /// </summary>
        public static readonly Color DefaultBackgroundColor = new Color32(20 ,20 ,20 ,255);

        /// <summary>
        /// Fallback ratio used when the backend cannot compute one and when playback stops.
        /// </summary>
        public const float DefaultAspectRatio = 1.777f;

        /// <summary>
        /// Media path or URL, loaded in Awake when _playOnAwake is set and the string is not empty.
        /// </summary>
        [SerializeField] string _url;

        [SerializeField] bool _playOnAwake;

        [SerializeField] RenderMode renderMode;

        [SerializeField] RenderTexture targetTexture;

        [SerializeField] Renderer targetRenderer;

        [SerializeField] RawImage targetImage;

        /// <summary>
        /// Read only when the backend is created; spatialization is turned on only for Spatialized,
        /// and only if the backend supports it.
        /// </summary>
        [SerializeField] AudioMode _audioMode = AudioMode.Normal;

        [SerializeField] AudioSource _audioSource;

        [SerializeField] SpatialAudioSource _spatialAudioSource;

        /// <summary>
        /// Subtitle targets; because subtitleMode is fixed to UnityUIObject, only targetSubUICanvas
        /// is actually written to.
        /// </summary>
        [SerializeField] RenderTexture targetSubTexture;

        [SerializeField] Renderer targetSubRenderer;

        [SerializeField] RawImage targetSubImage;

        [SerializeField] Canvas targetSubUICanvas;

        private IMediaPlayer _impl;
        public IMediaPlayer impl
        {
            get
            {

                // The backend is created on first access from any member, including event
                // subscriptions, so the serialized audio sources are copied at that moment. Later
                // changes must go through the audioSource setters.
                if (_impl == null)
                {
                    _impl = new EmtMediaPlayer();
                    _impl.audioSource = _audioSource;
                    _impl.spatialAudioSource = _spatialAudioSource;
                    // EmtMediaPlayer reports no spatialization support, so this branch is skipped
                    // for it and its throwing setter is not reached.
                    if (_impl.supportAudioSpatialization)
                    {
                        _impl.enableAudioSpatialization = audioMode == AudioMode.Spatialized;
                    }
                }
                return _impl;
            }

            private set
            {
                _impl = value;
            }
        }

        /// <summary>
        /// Always UnityUIObject, which UpdateRenderTarget has no case for, so subtitle texture
        /// updates change no renderer or image; subtitle text reaches the screen through
        /// OnSubtitleUIChanged instead.
        /// </summary>
        private RenderMode subtitleMode
        {
            get
            {
                return RenderMode.UnityUIObject;
            }
        }

        /// <summary>
        /// Shared by all players and created lazily; Unity's == null also treats a destroyed
        /// texture as missing, so the texture is rebuilt.
        /// </summary>
        static Texture2D _DefaultBackground;
        static Texture2D _TransparantBackground;

        public static Texture2D DefaultBackground
        {
            get
            {
                if (_DefaultBackground == null)
                {
                    _DefaultBackground = CreateSolidTexture(MediaPlayer.DefaultBackgroundColor);
                }
                return _DefaultBackground;
            }
        }

        public static Texture2D TransparantBackground
        {
            get
            {
                if (_TransparantBackground == null)
                {
                    _TransparantBackground = CreateSolidTexture(new Color(0, 0, 0, 0));
                }
                return _TransparantBackground;
            }
        }

        public string url
        {
            get { return _url; }
            set { _url = value; }
        }

        public bool playOnAwake
        {
            get { return _playOnAwake; }
        }

        public AudioMode audioMode
        {
            get { return _audioMode; }
            set { _audioMode = value; }
        }

        public bool isValid { get { return impl.isValid; } }

        public bool isReady { get { return impl.isReady; } }

        public bool isPlaying { get { return impl.isPlaying; } }

        public bool supportAudioSelection { get { return impl.supportAudioSelection; } }

        public bool supportSubtitle { get { return impl.supportSubtitle; } }

        public bool supportSubtitleSelection { get { return impl.supportSubtitleSelection; } }

        public bool supportVideoDominantColor { get { return impl.supportVideoDominantColor; } }

        public bool supportAudioSpatialization { get { return impl.supportAudioSpatialization; } }

        public float time { get { return impl.time; } }

        public float duration { get { return impl.duration; } }

        public Texture texture { get { return impl.texture; } }

        public Texture subtitleTexture { get { return impl.subtitleTexture; } }

        public Vector2 textureScale { get { return impl.textureScale; } }

        public Vector2 textureOffset { get { return impl.textureOffset; } }

        public StereoFormat stereoFormat { get { return impl.stereoFormat; } }

        public float displayAspectRatio { get { return impl.displayAspectRatio; } }

        /// <summary>
        /// The setters write to both the backend and the serialized field so the two stay in
        /// agreement.
        /// </summary>
        public AudioSource audioSource { get { return impl.audioSource; }
            set
            {
                impl.audioSource = value;
                _audioSource = value;
            }
        }

        public SpatialAudioSource spatialAudioSource
        {
            get { return impl.spatialAudioSource; }
            set
            {
                impl.spatialAudioSource = value;
                _spatialAudioSource = value;
            }
        }

        public bool enableVideoDominantColor
        {
            get
            {
                return impl.enableVideoDominantColor;
            }
            set
            {
                impl.enableVideoDominantColor = value;
            }
        }

        public Color videoDominantColor { get { return impl.videoDominantColor; } }

        public bool enableAudioSpatialization { get { return impl.enableAudioSpatialization; }
            set
            {
                impl.enableAudioSpatialization = value;
            }
        }

        /// <summary>
        /// The custom accessors attach handlers straight to the backend, so the backend's own
        /// invocation reaches them, and removal must pass the same delegate.
        /// </summary>
        public event Action initCompleted
        {
            add
            {
                impl.initCompleted += value;
            }

            remove
            {
                impl.initCompleted -= value;
            }
        }

        public event Action endReached
        {
            add
            {
                impl.endReached += value;
            }

            remove
            {
                impl.endReached -= value;
            }
        }

        public event Action stopCompleted
        {
            add
            {
                impl.stopCompleted += value;
            }

            remove
            {
                impl.stopCompleted -= value;
            }
        }

        public event Action<Texture, float> textureChanged
        {
            add
            {
                impl.textureChanged += value;
            }

            remove
            {
                impl.textureChanged -= value;
            }
        }

        public event Action<Texture, float> subtitleTextureChanged
        {
            add
            {
                impl.subtitleTextureChanged += value;
            }

            remove
            {
                impl.subtitleTextureChanged -= value;
            }
        }

        public event Action<string> subtitleUIChanged
        {
            add
            {
                impl.subtitleUIChanged += value;
            }

            remove
            {
                impl.subtitleUIChanged -= value;
            }
        }

        public event Action<string> errorReceived
        {
            add
            {
                impl.errorReceived += value;
            }

            remove
            {
                impl.errorReceived -= value;
            }
        }

        /// <summary>
        /// These IMediaPlayer hooks are empty here; Unity's own Awake and Update below drive the
        /// backend instead.
        /// </summary>
        public void OnAwake(MonoBehaviour behaviour)
        {
        }

        public void OnUpdate()
        {
        }

        /// <summary>
        /// Unity also calls this by name when the component is destroyed, which passes teardown on
        /// to the backend.
        /// </summary>
        public void OnDestroy()
        {
            impl.OnDestroy();
        }

        /// <summary>
        /// name is optional here even though the backend takes it; Awake passes the url for both.
        /// </summary>
        public bool Init(string url, string name = null)
        {
            return impl.Init(url, name);
        }

        public void Play()
        {
            impl.Play();
        }

        public void Pause()
        {
            impl.Pause();
        }

        public void Stop()
        {
            impl.Stop();
        }

        public void Seek(float time)
        {
            impl.Seek(time);
        }

        public void SeekRelative(float time)
        {
            impl.SeekRelative(time);
        }

        public void SetVolume(float volume)
        {
            impl.SetVolume(volume);
        }

        public float GetVolume()
        {
           return impl.GetVolume();
        }

        public int GetAudioTrackCount()
        {
            return impl.GetAudioTrackCount();
        }

        public int GetSelectedAudioTrackIndex()
        {
            return impl.GetSelectedAudioTrackIndex();
        }

        public void SelectAudioTrack(int trackIndex)
        {
            impl.SelectAudioTrack(trackIndex);
        }

        public string GetAudioTrackName(int trackIndex)
        {
            return impl.GetAudioTrackName(trackIndex);
        }

        public string GetAudioTrackLanguageCode(int trackIndex)
        {
            return impl.GetAudioTrackLanguageCode(trackIndex);
        }

        public int GetSubtitleTrackCount()
        {
            return impl.GetSubtitleTrackCount();
        }

        public int GetSelectedSubtitleTrackIndex()
        {
            return impl.GetSelectedSubtitleTrackIndex();
        }

        public void SelectSubtitleTrack(int trackIndex)
        {
            impl.SelectSubtitleTrack(trackIndex);
        }

        public string GetSubtitleTrackName(int trackIndex)
        {
            return impl.GetSubtitleTrackName(trackIndex);
        }

        public string GetSubtitleTrackLanguageCode(int trackIndex)
        {
            return impl.GetSubtitleTrackLanguageCode(trackIndex);
        }

        private static void UpdateRenderTarget(Renderer targetRenderer, RawImage targetImage, RenderMode renderMode, Texture texture, float aspectRatio)
        {
            // A null texture is replaced with the default background, so the handled targets are
            // not left blank.
            if (texture == null)
                texture = DefaultBackground;

            switch (renderMode)
            {
                case RenderMode.MaterialOverride:
                    // Renderer.material returns this renderer's own instance, so other renderers
                    // that share the material keep their texture.
                    if (targetRenderer != null && targetRenderer.material != null)
                    {
                        targetRenderer.material.mainTexture = texture;
                    }
                    break;
                case RenderMode.RawImage:
                    if (targetImage != null)
                    {
                        targetImage.texture = texture;
                        // An optional AspectRatioFitter on the image receives the ratio; for
                        // example, 1.777 keeps a wide frame shape.
                        AspectRatioFitter aspectRatioFitter = targetImage.GetComponent<AspectRatioFitter>();
                        if (aspectRatioFitter != null)
                        {
                            aspectRatioFitter.aspectRatio = aspectRatio;
                        }
                    }
                    break;
            }
        }

        static private Texture2D CreateSolidTexture(Color color)
        {
            // Builds a 4 by 4 texture with every pixel set to the color; Apply uploads the pixel
            // data so the texture draws with it.
            Texture2D solid = new Texture2D(4, 4);
            Color[] pixels = new Color[4 * 4];
            for (int i = 0; i < 4 * 4; i++)
            {
                pixels[i] = color;
            }
            solid.SetPixels(pixels);
            solid.Apply();

            return solid;
        }

        void Awake()
        {
            // Must run first: the backend gets its control here, and displayAspectRatio on the
            // next line reads that control.
            impl.OnAwake(this);
            UpdateRenderTarget(targetRenderer, targetImage, renderMode, texture, displayAspectRatio);
            // Later texture changes, such as the first frame or a stop, re-target the same
            // renderer or image.
            impl.textureChanged += (texture, aspectRatio) =>
            {
                UpdateRenderTarget(targetRenderer, targetImage, renderMode, texture, aspectRatio);
            };

            if (impl.supportSubtitle)
            {
                UpdateRenderTarget(targetSubRenderer, targetSubImage, subtitleMode, impl.subtitleTexture, displayAspectRatio);
                impl.subtitleTextureChanged += (texture, aspectRatio) =>
                {
                    UpdateRenderTarget(targetSubRenderer, targetSubImage, subtitleMode, texture, aspectRatio);
                };
                // Clears any text left in the canvas before the first update arrives.
                OnSubtitleUIChanged(string.Empty);
                impl.subtitleUIChanged += OnSubtitleUIChanged;
            }

            // This only loads the media; Play is not called here.
            if (playOnAwake && !string.IsNullOrEmpty(url))
            {
                Init(url, url);
            }
        }

        protected void OnSubtitleUIChanged(string message)
        {
            if (targetSubUICanvas != null)
            {
                // Writes to the first Text component found under the canvas.
                Text text = targetSubUICanvas.GetComponentInChildren<Text>();
                text.text = message;
            }
        }

        void Update()
        {
            // Drives the backend's polling each frame, which loads subtitle files and pushes the
            // current line.
            impl.OnUpdate();
        }

        void Destroy()
        {
            impl.OnDestroy();
        }
    }
}
