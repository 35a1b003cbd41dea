/*
 * Lists the environments described in a JSON manifest under StreamingAssets, shows a toggle for
 * each, and loads the chosen one as an additive scene from an asset bundle. Start hooks
 * sceneLoaded and runs InitAsync, which builds the toggles and loads the first entry. A toggle
 * turning on calls LoadScene, which runs DoLoadScene; OnSceneLoaded then activates the new scene,
 * unloads the previous one, finds its root object and routes tagged audio into the mixer group.
 * SetLoading locks the toggles and close button from the start of a load until the scene arrives
 * or the bundle fails.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Braribex.ViveToolkit.UI;
using Braribex.ViveToolkit.Media;

namespace Braribex.Luceo
{
    [DisallowMultipleComponent]
    public class EnvironmentManager : MonoBehaviour
    {
        [SerializeField]
        private Transform toggleList;

        [SerializeField]
        private EnvironmentToggle togglePrototype;

        [SerializeField]
        private Button closeButton;

        [SerializeField]
        private CanvasStateController loadingIndicator;

        [Header("Environment Listing")]
        [SerializeField]
        [Tooltip("Path to the environment folder in StreammingAssets")]
        private string environmentFolderPath = "Environments";

        [Header("Audio Management")]
        [SerializeField]
        [Tooltip("Tagged audio sources in the environment scecne would be redirected to this mixer group")]
        private AudioMixerGroup audioMixerGroup;

        [SerializeField]
        [Tooltip("The tag to search for audio sources in the environment scecne")]
        private string audioSourceTagName = "Env Audio Source";

        /// <summary>
        /// Field names must match the manifest keys, because JsonUtility maps JSON by field name,
        /// e.g. {"data":[{"name":"A","scene":"a","thumbnail":"a.png"}]}.
        /// </summary>
        [Serializable]
        private class Profile
        {
            public string name;
            public string scene;
            public string thumbnail;
        }

        [Serializable]
        private class Manifest
        {
            public Profile[] data;
        }

        /// <summary>
        /// Static, so other code can reach the root of the loaded environment; it stays null until
        /// a scene with a usable root loads.
        /// </summary>
        static public GameObject environemntRoot
        {
            get;
            set;
        }

        Profile[] environments;
        ToggleGroup toggleGroup;
        /// <summary>
        /// The default value is not loaded, so the first load has nothing to unload.
        /// </summary>
        Scene currentScene;
        Coroutine loadSceneCoroutine;
        string currentSceneName;
        /// <summary>
        /// Loaded bundles stay cached by scene name, because Unity refuses to load a bundle again
        /// while the same one is still loaded.
        /// </summary>
        Dictionary<string, AssetBundle> assetBundles = new Dictionary<string, AssetBundle>();

        string envFolderPath
        {
            get
            {
                return Path.Combine(Application.streamingAssetsPath, environmentFolderPath);
            }
        }

        public void LoadScene(string sceneName)
        {
            // currentSceneName is set only after a load completes, so a scene that is still
            // loading is not skipped and its load restarts.
            if (sceneName.Equals(currentSceneName, StringComparison.Ordinal))
            {
                // Ignore since we are already in the scene
                return;
            }

            if (loadSceneCoroutine != null)
            {
                // Only one load runs at a time; a new request stops the coroutine of the previous
                // one.
                StopCoroutine(loadSceneCoroutine);
            }

            SetLoading(true);
            loadSceneCoroutine = StartCoroutine(DoLoadScene(sceneName));
        }

        IEnumerator InitAsync()
        {
            // Destroy all the test toggles
            foreach (Transform child in toggleList)
            {
                Destroy(child.gameObject);
            }

            string path = envFolderPath;

            string envJson = string.Empty;
            // A path with a scheme, as on Android where StreamingAssets sits inside the package,
            // cannot be read with File APIs and needs UnityWebRequest.
            if (Application.streamingAssetsPath.Contains("://"))
            {
                // Android:  URL
                using (UnityWebRequest www = UnityWebRequest.Get(Path.Combine(path, "env.json")))
                {
                    yield return www.SendWebRequest();
                    envJson = www.downloadHandler.text;
                }
            }
            else
            {
                // Desktop: read the file directly
                envJson = System.IO.File.ReadAllText(Path.Combine(path, "env.json"));
            }

            Manifest manifest = JsonUtility.FromJson<Manifest>(envJson);

            // Each entry gets a copy of the prototype under toggleList, joined to the shared
            // toggle group so that only one can be on.
            foreach (Profile profile in manifest.data)
            {
                EnvironmentToggle envToggle = GameObject.Instantiate(togglePrototype, toggleList, false);
                envToggle.toggle.group = toggleGroup;
                envToggle.text.text = profile.name;
                // The localization key is the name with a prefix, e.g. the name Forest gives
                // envname_Forest.
                envToggle.localizedtext.changeTextId("envname_" + profile.name);
                // When the group turns the old toggle off, it sends false, which is ignored, so
                // only the newly selected toggle loads. Each closure captures its own profile,
                // since a foreach variable is new on every iteration.
                envToggle.toggle.onValueChanged.AddListener(value =>
                {
                    if (value)
                    {
                        LoadScene(profile.scene);
                    }
                });

                // Thumbnails load one after another, each waiting for its request; a failure only
                // logs and leaves the toggle's default image.
                if (!string.IsNullOrEmpty(profile.thumbnail))
                {
                    string thumbnailPath = Path.Combine(path, profile.thumbnail);
                    Texture2D thumbnail = null;
                    using (UnityWebRequest request =
                        UnityWebRequestTexture.GetTexture(thumbnailPath))
                    {
                        yield return request.SendWebRequest();

                        if (request.isNetworkError)
                        {
                            Debug.LogError("Network error: " + request.error);
                        }
                        else if (request.isHttpError)
                        {
                            Debug.LogError("Http error: " + request.error);
                        }
                        else if (!string.IsNullOrEmpty(request.error))
                        {
                            Debug.LogError(request.error);
                        }
                        else
                        {
                            thumbnail = ((DownloadHandlerTexture)request.downloadHandler).texture;
                        }
                    }
                    
                    if (thumbnail != null)
                    {
                        // Uses the whole texture with a bottom-left pivot, 100 pixels per unit and
                        // a full-rect mesh.
                        envToggle.thumbnail.sprite = Sprite.Create(
                            thumbnail,
                            new Rect(0, 0, thumbnail.width, thumbnail.height),
                            Vector2.zero,
                            100,
                            0,
                            SpriteMeshType.FullRect);

                        // White removes any tint, so the thumbnail shows in its own colors.
                        envToggle.thumbnail.color = Color.white;
                    }
                    else
                    {
                        Debug.LogWarning("Unable to read environment thumbnail: " + profile.thumbnail);
                    }
                }
            }

            // Stored only after every toggle is built; the first entry is then loaded as the
            // default environment.
            environments = manifest.data;

            if (environments != null && environments.Length > 0)
            {
                LoadScene(environments[0].scene);
            }
        }

        /// <summary>
        /// While loading, the close button and every toggle are made non-interactable; each child
        /// of toggleList is expected to carry an EnvironmentToggle.
        /// </summary>
        void SetLoading(bool value)
        {
            if(loadingIndicator != null)
            {
                loadingIndicator.shown = value;
            }

            if(closeButton != null)
            {
                closeButton.interactable = !value;
            }

            foreach(Transform child in toggleList)
            {
                child.GetComponent<EnvironmentToggle>().toggle.interactable = !value;
            }
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Only additive loads are handled, and any additive load, even one started elsewhere,
            // is treated as a new environment.
            if(mode != LoadSceneMode.Additive)
            {
                return;
            }

            SetLoading(false);
            // Made active before the old scene is unloaded, so new objects and the active scene's
            // lighting come from the new environment.
            SceneManager.SetActiveScene(scene);

            if (currentScene.isLoaded)
            {
                // Unloading is asynchronous, so the previous environment may remain for a short
                // while.
                SceneManager.UnloadSceneAsync(currentScene);
            }

            currentScene = scene;

            Debug.Log("Environment Loaded: " + scene.name, this);

            environemntRoot = null;

            // Find the environment root
            var rootObjects = scene.GetRootGameObjects();

            // Find "Root" GameObject if there are more than one in the scene
            if (rootObjects.Length == 1)
            {
                // A single root object is used whatever its name; with several, the first one
                // named exactly "Root" is chosen; with none, the root stays null and an error is
                // logged.
                environemntRoot = rootObjects[0];
            }
            else if(rootObjects.Length > 1)
            {
                foreach(var rootObj in rootObjects)
                {
                    if(rootObj.name.Equals("Root"))
                    {
                        environemntRoot = rootObj;
                        break;
                    }
                }
            }

            if(environemntRoot == null)
            {
                Debug.LogError("Environment " + scene.name + " has no root object", this);
            }

            // Redirect audio source output
            var audioSources = GameObject.FindGameObjectsWithTag(audioSourceTagName);

            // FindGameObjectsWithTag returns active tagged objects from all loaded scenes, not
            // just the new one, and throws if the tag is not defined in the project.
            foreach(var audioSrc in audioSources)
            {
                var unityAudioSources = audioSrc.GetComponents<AudioSource>();
                foreach(var src in unityAudioSources)
                {
                    // AudioSource and SpatialAudioSource components on a tagged object are both
                    // rerouted to the same mixer group.
                    src.outputAudioMixerGroup = audioMixerGroup;
                }

                var spatialAudioSources = audioSrc.GetComponents<SpatialAudioSource>();
                foreach (var src in spatialAudioSources)
                {
                    src.output = audioMixerGroup;
                }
            }
        }

        IEnumerator DoLoadScene(string sceneName)
        {
            // The bundle file must carry the scene name as its file name inside the environment
            // folder.
            string filePath = Path.Combine(envFolderPath, sceneName);

            AssetBundle bundle = null;

            // A cached bundle skips the file load.
            if (!assetBundles.TryGetValue(sceneName, out bundle))
            {
                var request = AssetBundle.LoadFromFileAsync(filePath);
                yield return request;
                bundle = request.assetBundle;
            }

            if (bundle != null)
            {
                var scenePaths = bundle.GetAllScenePaths();
                // Only the first scene in the bundle is loaded, so the bundle must contain at
                // least one scene.
                AsyncOperation async = SceneManager.LoadSceneAsync(scenePaths[0], LoadSceneMode.Additive);
                // With activation allowed, the yield ends once the scene is active, by which time
                // sceneLoaded has fired and OnSceneLoaded has run.
                async.allowSceneActivation = true;
                yield return async;
                currentSceneName = sceneName;
                
                // This check is needed because a bundle taken from the cache also reaches this
                // point.
                if(!assetBundles.ContainsKey(sceneName))
                {
                    assetBundles.Add(sceneName, bundle);
                }
            }
            else
            {
                Debug.LogError("Failed to load AssetBundle: " + sceneName);
                // OnSceneLoaded does not run for a failed load, so the loading lock is lifted
                // here.
                SetLoading(false);
            }

            // Cleared so that LoadScene does not try to stop a finished coroutine.
            loadSceneCoroutine = null;
        }

        void Start()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;

            // Nothing shown assigns this field, so a ToggleGroup is added here for the toggles to
            // share.
            if (toggleGroup == null)
            {
                toggleGroup = gameObject.AddComponent<ToggleGroup>();
            }

            StartCoroutine("InitAsync");
        }
    }
}
