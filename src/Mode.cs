using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Basic gamemode.
/// </summary>
public class Mode: MonoBehaviour
{
    public static Mode me;

    public string modeName;
    public MODE_TYPE modeType;

    public Mode()
    {

    }

    protected virtual void Awake()
    {
        me = this;

        
        GameController.OnSetupScene += OnSetupScene;
        GameController.OnRoundStart += OnRoundStart;
        GameController.OnResetScene += OnResetScene;

        RunnerBall.OnRunnerUpdate += OnRunnerUpdate;
        TBChar.OnRunnerTriggerEnter += OnRunnerTriggerEnter;

        ArchitectBall.OnArchitectUpdate += OnArchitectUpdate;
        ArchitectGameplay.OnArchitectTriggerEnter += OnArchitectTriggerEnter;

        ArchitectGameplay.CheckGetawayHandler += CheckArchiGetaway;
        ArchitectGameplay.SpawnGetawayOverride += SpawnArchiGetawayOverride;

        BeginScreen.OnScreenInit += OnBeginScreenInit;
    }

    // A mode is its level's: once gone it hears no more of the game's events.
    void OnDestroy()
    {
        DeactivateMode();
    }

    public void DeactivateMode()
    {
        GameController.OnSetupScene -= OnSetupScene;
        GameController.OnRoundStart -= OnRoundStart;
        GameController.OnResetScene -= OnResetScene;

        RunnerBall.OnRunnerUpdate -= OnRunnerUpdate;
        TBChar.OnRunnerTriggerEnter -= OnRunnerTriggerEnter;

        ArchitectBall.OnArchitectUpdate -= OnArchitectUpdate;
        ArchitectGameplay.OnArchitectTriggerEnter -= OnArchitectTriggerEnter;

        ArchitectGameplay.CheckGetawayHandler -= CheckArchiGetaway;
        ArchitectGameplay.SpawnGetawayOverride -= SpawnArchiGetawayOverride;

        BeginScreen.OnScreenInit -= OnBeginScreenInit;

        me = null;
        Destroy(gameObject);
    }

    #region OVERRIDEABLES

    // Callback for scene init.
    protected virtual void OnSetupScene()
    {
        /// Called immediately after scene being initialized.
        /// Perform things that affect scene objects.
    }

    // Callback for full reset.
    protected virtual void OnResetScene()
    {
        DeactivateMode();
    }

    // Callback for round start.
    protected virtual void OnRoundStart()
    {
        /// Called right before the start of round.
        /// The runner ball is spawned, and round counters are started.

    }

    // Callback for sending Runner info to current mode.
    protected virtual void OnRunnerUpdate(object sender)
    {
        /// Sender must be a runner ball
        /// Use for altering ball physics
    }

    // Callback for runner trigger events.
    protected virtual void OnRunnerTriggerEnter(object sender, GameobjectTriggerEventArgs args)
    {
        /// Sender must be a runner ball
        /// args contains an info struct describing the direct reason for the runner hit triggers.
        /// Do post game event things here.
    }

    // Callback for getting updates from the architect ball.
    protected virtual void OnArchitectUpdate(object sender)
    {
        /// Sender must be an architect ball
        /// Alters world placements depending on the state of ArchitectBall.
    }

    // Callback for architect getaway check.
    protected virtual void CheckArchiGetaway()
    {
        /// Use this to remove event handlers that would conflict with the current mode.
    }

    // Callback for spawning an architect getaway directly.
    protected virtual void SpawnArchiGetawayOverride(object sender)
    {
        /// Use this to spawn an architect getaway when needed by mode.
    }

    // Callback for architect trigger events.
    protected virtual void OnArchitectTriggerEnter(object sender, GameobjectTriggerEventArgs args)
    {
        /// Sender must be an archibal
        /// args contains an info struct describing the direct reason
        /// Do post game event things here.
    }

    protected virtual void OnBeginScreenInit()
    {

    }

	public static void AddMode(Mode mode)
	{
        if (GameController.modes != null)
            GameController.modes.Add(mode.gameObject);
	}

	public static void RemoveModesOfType(MODE_TYPE type)
	{
        Debug.Log("removeOfType");
        if (GameController.modes == null)
            return;

        List<GameObject> toRemove = new List<GameObject>();

        foreach (GameObject modeObject in GameController.modes)
        {
            if (modeObject.GetComponent<Mode>().modeType == type)
            {
                toRemove.Add(modeObject);
            }
        }

        foreach (GameObject modeObject in toRemove)
        {
            modeObject.GetComponent<Mode>().DeactivateMode();
            GameController.modes.Remove(modeObject);
        }
	}

	public static void RemoveAllModes()
	{
        Debug.Log("removeAll");
        if (GameController.modes == null)
            return;

        List<GameObject> toRemove = new List<GameObject>();
        for (int i = 0; i < GameController.modes.Count; i++)
        {
            toRemove.Add(GameController.modes[i]);
        }

        foreach (GameObject modeObject in toRemove)
        {
            modeObject.GetComponent<Mode>().DeactivateMode();
            GameController.modes.Remove(modeObject);
        }
        Debug.Log("All modes have been deactivated.");
	}
    #endregion
}
