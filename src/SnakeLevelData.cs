/*
 * Describes one level: its difficulty, which sets knot colours, and its follow-up levels.
 * nextLevelPerKnot is indexed by knot, and the non-serialized fields hold runtime map state.
 */
using UnityEngine;

public class SnakeLevelData : MonoBehaviour 
{
	public enum LevelDifficulty
	{
		EASY, MEDIUM, HARD
	}
	
	public LevelDifficulty difficulty;
	public string levelName;
	public GameObject levelRepresentationPrefab;
	public SnakeLevelData defaultNextLevel;
	public SnakeLevelData[] nextLevelPerKnot;

	[System.NonSerialized]
	public bool unlocked;
	[System.NonSerialized]
	public bool traveled;
	[System.NonSerialized]
	public WorldMapLevelRepresentation worldMapLevelRepresentation;
	[System.NonSerialized]
	public int sliceNum;
	[System.NonSerialized]
	public int levelNumInSlice;
}
