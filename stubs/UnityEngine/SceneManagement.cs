// Stand-in for the Unity engine (part 8: UnityEngine.SceneManagement): SceneManager and Scene. Scenes are the
// ones registered with Engine.RegisterScene; the build index is the order of registration.
// Written for this project from the callers in src/; not Unity's code.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public int buildIndex { get; internal set; }
        public string name { get; internal set; }
        public bool IsValid() => buildIndex >= 0;
        public bool isLoaded => IsValid();
    }

    public static class SceneManager
    {
        // The load happens at the end of the current frame (or at the start of the next one when asked between
        // frames): the old scene's objects are destroyed, the new scene is built, then Awake and OnEnable run.
        public static void LoadScene(int sceneBuildIndex) => Runtime.RequestLoad(sceneBuildIndex);
        public static void LoadScene(string sceneName)
        {
            int index = Runtime.scenes.FindIndex(s => s.name == sceneName);
            if (index < 0) Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
            else Runtime.RequestLoad(index);
        }

        public static Scene GetActiveScene() => new Scene
        {
            buildIndex = Runtime.sceneIndex,
            name = Runtime.sceneIndex >= 0 ? Runtime.scenes[Runtime.sceneIndex].name : "",
        };

        public static int sceneCountInBuildSettings => Runtime.scenes.Count;
    }
}
