/*
 * Loads a named scene additively, by default from Start, keeping the scenes already loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Braribex.Luceo
{
    public class SceneLoader : MonoBehaviour
    {
        [SerializeField] private string sceneName;
        [SerializeField] private bool loadAsync;
        [SerializeField] private bool loadOnStart = true;

        public void Load()
        {
            if (loadAsync)
            {
                // The async operation is discarded, so callers cannot wait for or track its
                // completion.
                SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            }
            else
            {
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
        }

        void Start()
        {
            if (loadOnStart)
            {
                Load();
            }
        }
    }
}
