/*
 * Unity component holding one public float array, LODLevels, editable in the Inspector.
 */
using UnityEngine;

public class LODSet : MonoBehaviour {

	public float[] LODLevels;

}
