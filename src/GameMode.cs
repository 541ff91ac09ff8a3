using UnityEngine;

/// <summary>
/// Built in calls that the gamemodes may override to get things done.
/// GameModes... The idea is to construct a new type of game for Trails
/// by overriding the virtuals to affect the default behaviour set by
/// the original Trails game in spades.
/// </summary>
public class GameMode : Mode
{
    public static GameMode TheOneMe;

    public int startType = 0;

    public bool createDummy = false;

    public Vector3 trackScale = new Vector3();
    public float maxLength = float.PositiveInfinity;

    public GameMode ()
	{
	}

    protected override void Awake()
    {
        modeType = MODE_TYPE.GAME;
        TheOneMe = this;
        base.Awake();
    }
    
    public virtual void LevelLoad() { }

    protected override void OnSetupScene()
    {
        LevelLoad();
    }

    protected override void OnResetScene()
    {
        base.OnResetScene();
    }

    protected override void OnRoundStart()
    {
        
    }
    protected override void OnRunnerUpdate(object sender)
    {
    }
    protected override void OnRunnerTriggerEnter(object sender, GameobjectTriggerEventArgs args)
    {
    }

    protected override void OnArchitectUpdate(object sender)
    {
    }
    protected override void OnArchitectTriggerEnter(object sender, GameobjectTriggerEventArgs args)
    {
        
    }

    protected override void CheckArchiGetaway()
    {
    }

    protected override void SpawnArchiGetawayOverride(object sender)
    {
    }

    protected override void OnBeginScreenInit()
    {

    }
}
