using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Bootstraps the game by loading the main scene on top of the current one.
/// </summary>
public class Loader : Singleton<Loader>
{
    void Awake()
    {
        // Runs Singleton's Awake, which registers this instance; the frame cap of 60 limits how
        // often all frame-rate work runs.
        base.Awake();
        Application.targetFrameRate = 60;
    }

    void Start()
    {
        SceneManager.LoadSceneAsync("main", LoadSceneMode.Additive);
    }

    void Update()
    {
        
    }
}
