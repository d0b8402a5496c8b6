// Stand-in for Unity (UnityEngine.SceneManagement): loads scenes by running the builders that the
// console player registered (StandIn.RegisterScene). Written from the game's calls.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Additive = 1 }

    public static class SceneManager
    {
        /// <summary>Runs the scene's builder now (Awake deferred until it returns); the operation is done a frame later.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName);

        /// <summary>Destroys the scene's root objects now; the operation is done a frame later.</summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.UnloadScene(sceneName);
    }
}
