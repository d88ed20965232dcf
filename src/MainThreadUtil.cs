/*
 * Lets code on other threads start coroutines on Unity's main thread. Setup runs before the first
 * scene loads: it creates a hidden host object that survives scene changes and captures the
 * current SynchronizationContext. Run posts each coroutine to that context, and the host starts it
 * there.
 */
using System.Collections;
using System.Threading;
using System.Runtime.CompilerServices;

using UnityEngine;

public class MainThreadUtil : MonoBehaviour
{
    public static MainThreadUtil Instance { get; private set; }
    public static SynchronizationContext synchronizationContext { get; private set; }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Setup()
    {
        Instance = new GameObject("MainThreadUtil").AddComponent<MainThreadUtil>();
        synchronizationContext = SynchronizationContext.Current;
    }

    public static void Run(IEnumerator waitForUpdate)
    {
        synchronizationContext.Post(_ =>
        {
            Instance.StartCoroutine(waitForUpdate);
        }, null);
    }

    void Awake()
    {
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(gameObject);
    }
}
