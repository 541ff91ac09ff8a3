/*
 * Gives each prop a material texture at Start when alternate textures are on. The texture is
 * either a random pick or a round-robin index. The round-robin counter is shared by every prop
 * with the same GameObject name through the static txtrIndices, and is optionally mapped through
 * texturePickerPattern.
 */
using UnityEngine;
using System.Collections.Generic;

using System;

public enum PROP {BRIDGE, COLUMN, RAILING, POD, POWERGATETOP, POWERGATEBOT, SWITCH, BULLRUSHPLATFORM,
	TRAINLINEUP, TRAINLINEBACK, TRAINLINEFRONT, TRAINLINEDOWN,
	MECHANICALARM,
	EnergyPedestal, RoundPod, ROtateableEnergyPole, StandEnergyPole, LaserPole, ArchitectureLite,
	FLAGPOLE, ELECTRONET, STADIUMLIGHT, SPEEDPLATFORM, GENERATOR	};

public class PropController : MonoBehaviour {

	public Texture[] propTextures;
	public bool useAlternateTextures = false;
	public bool randomizeTexture = false;
	
	public bool useSpecificTexturePattern = false;
	public int[] texturePickerPattern;
	
	public static Dictionary<string,int> txtrIndices = new Dictionary<string, int>();
	
	void Start () {
		if(useAlternateTextures && propTextures.Length>0){
			if(randomizeTexture)
				renderer.material.mainTexture = propTextures[ UnityEngine.Random.Range(0, propTextures.Length) ];
			else{
				renderer.material.mainTexture = propTextures[ GetMyTextureIndex(this) ];
			}
				
			
		}
	}

	/// <summary>
	/// Returns the counter's current value, or the pattern entry at it, and then advances the
	/// counter. It wraps at the pattern length or texture count, so three props named Pod with two
	/// textures get 0, 1, 0. Pattern entries must be valid indexes into propTextures.
	/// </summary>
	protected static int GetMyTextureIndex(PropController me){
		int val = 0;
		
		if(txtrIndices.ContainsKey(me.name)){
			val = me.useSpecificTexturePattern ? me.texturePickerPattern[ txtrIndices[me.name] ] : txtrIndices[me.name];
		}
		else{
			txtrIndices.Add(me.name, 0);
			val = me.useSpecificTexturePattern ? me.texturePickerPattern[ 0 ] : 0;
		}
		
		txtrIndices[me.name]++;
		
		if(txtrIndices[me.name] >= (me.useSpecificTexturePattern ? me.texturePickerPattern.Length : me.propTextures.Length)){
			txtrIndices[me.name] = 0;
		}
		
		return val;
	}
}
