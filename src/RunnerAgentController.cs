/*
 * Splits computer-run runners into packs that pace against human players. Init sizes up to four
 * packs (lead, mid, rear, follow) from the AI count, deals out agents in order and sets each pack
 * up around player. Each Update, SetPackPercents finds the leading, middle and rearmost
 * non-architect players by AverageRunnerDist when more than two players are connected. In
 * multiplayer it points the lead, mid and rear packs at those players, then pushes the round
 * progression into every pack and calls its Update. SuperInit creates the host object on first
 * use, and otherwise reinitialises the existing me.
 */
using UnityEngine;
using System.Collections.Generic;


public class RunnerAgentController : MonoBehaviour {
    float percentToEnd = 0f;

    public static RunnerAgentController me;

    public Player player;	//  player to follow
	public int numberOfAgents;
	public int numberOfAgentPacks;
	
	Player leadPlayer;
	Player midPlayer;
	Player rearPlayer;
	float totalAverage;

	List<AgentPack> packs = new List<AgentPack>();
	
	public int roundPopulationN = 8;


	public void Awake(){
		me = this;
	}
	public void Init(){
		Init(GameController.AIRunners);
	}

	/// <summary>
	/// A repeat call runs Init again on the same instance, whose packs then replace the last's.
	/// </summary>
	public static void SuperInit(Dictionary<NetworkViewID, Player> aiPlayers, Player playerToFollow=null){
		if(me == null){
			GameObject robieGO = new GameObject("RunnerAgentController")	;
			RunnerAgentController robie = robieGO.AddComponent<RunnerAgentController>();
			robie.Awake();
			robie.player = playerToFollow;
			robie.Init(aiPlayers);
		}
		else{
			me.player = playerToFollow;
			me.Init(aiPlayers );
		}
	}

	public void Init(Dictionary<NetworkViewID, Player> aiPlayers){
		
		numberOfAgents = aiPlayers.Count;
		packs.Clear(); // a new round's packs replace the last's

		// Each pack defaults to none. The ladder below sizes them, and packs left at zero are
		// dropped. The first entry has no type set, so it takes default(PackType).
		AgentPackSetupData [] packParams = new AgentPackSetupData[4];
		packParams[0] = new AgentPackSetupData{nInPack=0};
		packParams[1] = new AgentPackSetupData{nInPack=0, type=AgentPack.PackType.MID};
		packParams[2] = new AgentPackSetupData{nInPack=0, type=AgentPack.PackType.REAR};
		packParams[3] = new AgentPackSetupData{nInPack=0, type=AgentPack.PackType.FOLLOW};

		// Each row sums to the count it covers: 5 agents give 1, 2, 1, 1. From seven agents up the
		// sizes stay 2, 2, 1, 2, so agents beyond seven get no pack. Zero agents match no branch
		// and get no pack.
		if(numberOfAgents>= 7){
			packParams[0].nInPack = 2;
			packParams[1].nInPack = 2;
			packParams[2].nInPack = 1;
			packParams[3].nInPack = 2;
		}else if(numberOfAgents>= 6){
			packParams[0].nInPack = 1;
			packParams[1].nInPack = 2;
			packParams[2].nInPack = 1;
			packParams[3].nInPack = 2;
		}else if(numberOfAgents>= 5){
			packParams[0].nInPack = 1;
			packParams[1].nInPack = 2;
			packParams[2].nInPack = 1;
			packParams[3].nInPack = 1;
		}else if(numberOfAgents>= 4){
			packParams[0]. nInPack = 1;
			packParams[1].nInPack = 1;
			packParams[2].nInPack = 1;
			packParams[3].nInPack = 1;
		}else if(numberOfAgents>= 3){
			packParams[0].nInPack = 1;
			packParams[1].nInPack = 1;
			packParams[2].nInPack = 1;
			packParams[3].nInPack = 0;
		}else if(numberOfAgents>= 2){
			packParams[0].nInPack = 1;
			packParams[1].nInPack = 0;
			packParams[2].nInPack = 1;
			packParams[3].nInPack = 0;
		}else if(numberOfAgents == 1){
			packParams[0].nInPack = 1;
			packParams[1].nInPack = 0;
			packParams[2].nInPack = 0;
			packParams[3].nInPack = 0;
		}

		List<AgentPackSetupData> adequetePackParams = new List<AgentPackSetupData>();
		for(int i = 0; i<packParams.Length; i++){
			if(packParams[i].nInPack > 0){
				adequetePackParams.Add(packParams[i]);
			}
		}


		// Agents are dealt out in the dictionary's enumeration order, and the pack sizes must not
		// add up past this list's length.
		List<Player> agents = new List<Player>();
		foreach(Player p in aiPlayers.Values){
			agents.Add(p);
		}


		int popCounter = 0;
		for(int i = 0; i<adequetePackParams.Count; i++){
			packs.Add(new AgentPack());

			List<Player> packAgents = new List<Player>();
			for(int j = 0; j<adequetePackParams[i].nInPack; j++){
				packAgents.Add(agents[popCounter]);
				popCounter++;
			}
			packs[i].SetupPack(packAgents, adequetePackParams[i].type, this.player);
		}
	}

	void SetPackPercents(){
		// calculate
		float maxDis = -1f;
		float minDis = float.PositiveInfinity;

		float totalCount = 0f;
		float cumulativeDis = 0f;
		float minMidDis = float.PositiveInfinity;

		if(!MultiplayerController.SinglePlayer && MultiplayerController.connectedPlayers.Count > 2 ){
			foreach(Player p in MultiplayerController.connectedPlayers.Values){
				if(p.IsArchitect){
					continue;
				} 

				// Each player is tested for every role: the farthest is lead, the nearest rear, and
				// the one nearest totalAverage mid, so two runners in any order fill all three.
				if(p.AverageRunnerDist > maxDis){
					maxDis = p.AverageRunnerDist;
					leadPlayer = p;
				}
				if(p.AverageRunnerDist < minDis){
					minDis = p.AverageRunnerDist;
					rearPlayer = p;
				}
				if(Mathf.Abs(p.AverageRunnerDist - totalAverage) < minMidDis){
					minMidDis = Mathf.Abs(p.AverageRunnerDist - totalAverage);
					midPlayer = p; 					
				}

				
				totalCount++;
				cumulativeDis += p.AverageRunnerDist;
			}
			Debug.Log("leadPlayer: "+leadPlayer.name+", midPlayer: "+midPlayer.name+", rearPlayer: "+rearPlayer.name);
			// The smallest distance is subtracted from the sum but still counted in the divisor:
			// 30, 10 and 20 give (60 - 10)/3 = 16.67.
			totalAverage = (cumulativeDis - minDis)/totalCount;
		}



		// ok now divide this up into packs
		if(packs.Count>0){
			foreach(AgentPack pack in packs){
				switch(pack.type){
				case AgentPack.PackType.LEAD:
					// In single player, the pack keeps the player given to it in SetupPack.
					if(!MultiplayerController.SinglePlayer){
						pack.player = leadPlayer;
					}
					break;
				case AgentPack.PackType.MID:
					if(!MultiplayerController.SinglePlayer){
						pack.player = midPlayer;
					}
					break;
				case AgentPack.PackType.REAR:
					if(!MultiplayerController.SinglePlayer){
						pack.player = rearPlayer;
					}
					break;
				case AgentPack.PackType.FOLLOW:
					// this case is ignored
					break;
				}

				// Every pack gets the same round progression before it updates.
				pack.SetPercent(GameController.RoundProgression);
				pack.Update();
			}
		}


		
	}
	void Update () {
		SetPackPercents();
	}

}

/// <summary>
/// Size and role of one pack, as chosen in Init.
/// </summary>
public class AgentPackSetupData{
	public int nInPack;
	public AgentPack.PackType type;
	public List<Player> packAgents = new List<Player>();
}
