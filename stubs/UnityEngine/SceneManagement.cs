// Stand-in for UnityEngine.SceneManagement. No scene file or asset bundle exists here, so, as Unity does
// for a scene it cannot find, LoadSceneAsync logs an error and returns null.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string sceneName;
        public string name => sceneName;
        public GameObject[] GetRootGameObjects() => new GameObject[0];
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return null;
        }
        public static Scene GetSceneByName(string name) => new Scene { sceneName = name };
        public static AsyncOperation UnloadSceneAsync(Scene scene) => null;
    }
}
