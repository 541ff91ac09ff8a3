/// <summary>
/// Starts the Architect's getaway once the leading runner's average distance passes 1500 after 35
/// seconds of round time. Multiplayer checks the front runner and stops a running getaway when the
/// test fails; single player checks the first AI player.
/// </summary>
public class DistanceGetaway : Mode {
    protected override void Awake() {
        base.Awake();
    }

    protected override void CheckArchiGetaway() {
        base.CheckArchiGetaway();
        if(!MultiplayerController.SinglePlayer) {
            if(GameController.FrontRunner != null) {
                // Infinity would pass the > 1500 test, so it is ruled out separately.
                if(GameController.FrontRunner.AverageRunnerDist > 1500f && GameController.FrontRunner.AverageRunnerDist != float.PositiveInfinity && GameController.RoundTime > 35f) {
                    ArchitectGameplay.SpawnGetaway();
                } else if(GameController.archiGetawayStartTime != float.PositiveInfinity) {
                    GameController.RPC_StopGetaway();
                }
            }
        } else {
            if(GameController.AIPlayers.Count > 0 && GameController.AIPlayers[0].AverageRunnerDist > 1500f && GameController.AIPlayers[0].AverageRunnerDist != float.PositiveInfinity && GameController.RoundTime > 35f && !ArchitectGameplay.hasSpawnedGetaway) {
                ArchitectGameplay.SpawnGetaway();
            }
        }
    }
}
