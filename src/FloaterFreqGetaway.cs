/// <summary>
/// Starts the Architect's getaway once TunnelJam reports its floater maximum has been reached.
/// </summary>
public class FloaterFreqGetaway : Mode {
    protected override void Awake() {
        base.Awake();
    }

    protected override void CheckArchiGetaway() {
        base.CheckArchiGetaway();
        if(TunnelJam.ReachedMaxFloaters) {
            ArchitectGameplay.SpawnGetaway();
        }
    }
}
