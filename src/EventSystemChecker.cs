/*
 * Makes sure every loaded scene has an EventSystem: before the first scene loads, it subscribes to
 * sceneLoaded, and each load that lacks one creates an object with a forced standalone input
 * module.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class EventSystemChecker : MonoBehaviour
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void InitSceneCallback()
    {
        // attach the new SceneManager.sceneLoaded event to the callback
        SceneManager.sceneLoaded += SceneWasLoaded;
    }

    public static void SceneWasLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!FindObjectOfType<EventSystem>())
        {
            var obj = new GameObject("EventSystem");
            obj.AddComponent<EventSystem>();
            obj.AddComponent<StandaloneInputModule>().forceModuleActive = true;
        }
    }

}
