// Stand-in for UnityEngine.SceneManagement: scenes loaded additively by name are empty (no scene files
// exist here); the AsyncOperation is done on the next frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        internal List<GameObject> roots;
        public string name => sceneName;
        public bool IsValid() => roots != null;
        public bool isLoaded => roots != null && SceneManager.scenes.Contains(sceneName);
        public GameObject[] GetRootGameObjects() => roots == null ? new GameObject[0] : roots.Where(g => g).ToArray();
    }

    public static class SceneManager
    {
        internal static readonly List<string> scenes = new List<string>();
        static readonly Dictionary<string, List<GameObject>> roots = new Dictionary<string, List<GameObject>>();

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (mode == LoadSceneMode.Single) { Application.LoadLevel(sceneName); scenes.Clear(); }
            if (!scenes.Contains(sceneName)) scenes.Add(sceneName);
            roots[sceneName] = new List<GameObject>();
            return new AsyncOperation();
        }
        public static Scene GetSceneByName(string name) =>
            scenes.Contains(name) ? new Scene { sceneName = name, roots = roots[name] } : new Scene { sceneName = name };
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (scene.roots != null) foreach (GameObject g in scene.roots.ToList()) Object.Destroy(g);
            scenes.Remove(scene.name);
            return new AsyncOperation();
        }
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
    }
}
