/*
 * Links a networked runner object to its player's entry in MultiplayerController.connectedPlayers
 * and puts that player's name in its name text.
 */
using UnityEngine;

public class RunnerParts : MonoBehaviour
{
    public Transform playerIndicatorGrp = null;
    public TextMesh playerName = null;
    public TextMesh playerDisplayData = null;
    public RunnerBall runner;
    public SLoopController sc;
    public CarAudio carAudio;

    void OnNetworkInstantiate(NetworkMessageInfo info)
    {
        if (networkView)
        {
            MultiplayerController.connectedPlayers[networkView.owner].runnerDummy = this;
            playerName.text = MultiplayerController.connectedPlayers[networkView.owner].name;
            if (!networkView.isMine) // a peer's object; ours (and our AI's) were set as spawned
                GameController.SetPlayerObject(MultiplayerController.connectedPlayers[networkView.owner], gameObject);
        }
    }

    void Awake()
    {
        if (networkView)
        {//This is in Awake, not Start because the runner inits it's grid in Start and needs this stuff to be around by then.
            // Adds the local player first when absent, so the indexer below finds an entry.
            if (MultiplayerController.connectedPlayers.ContainsKey(Network.player) == false)
            {
                MultiplayerController.RPC_AddPlayer(Network.player);
            }
            MultiplayerController.connectedPlayers[Network.player].runnerDummy = this;
        }
    }
}
