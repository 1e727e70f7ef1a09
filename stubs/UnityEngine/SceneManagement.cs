// Stand-in for the Unity engine (not Unity itself): scenes come from the host's table (Host.AddScene) and load at the
// end of the frame.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() =>
            new Scene { name = Host.activeScene, buildIndex = Host.scenes.FindIndex(s => s.Key == Host.activeScene) };

        public static void LoadScene(string sceneName)
        {
            if (Application.CanStreamedLevelBeLoaded(sceneName))
                Host.pendingScene = sceneName;
            else
                Debug.Log("Scene '" + sceneName + "' couldn't be loaded: it is not in the build settings.");
        }

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        internal static void ClearHandlers() => sceneLoaded = null;
    }
}
