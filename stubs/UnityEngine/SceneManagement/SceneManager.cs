// Stand-in for Unity's scene manager: loading a scene destroys every object not kept over loads,
// lets the caller lay out the new scene's objects (the scene file's part) and raises sceneLoaded.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName, Action layOut = null)
        {
            foreach(GameObject go in GameObject.Live.Where(g => g.transform.parent == null && !g.KeptOverLoads).ToArray())
            {
                Object.Destroy(go);
            }
            layOut?.Invoke();
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}
