// Stand-in for Unity (UnityEngine.SceneManagement): one scene in the build; loading another does nothing.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        public bool isLoaded { get; internal set; }
    }

    public static class SceneManager
    {
        public static int sceneCountInBuildSettings { get { return 1; } }
        public static Scene GetSceneByBuildIndex(int buildIndex) { return new Scene { isLoaded = buildIndex == 0 }; }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { }
    }
}

