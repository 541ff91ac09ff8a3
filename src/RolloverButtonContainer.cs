/*
 * Holds the normal and hover textures and meshes; Start captures the normal mesh.
 */
using UnityEngine;

public class RolloverButtonContainer : MonoBehaviour
{
	public Texture2D normal, hover;
	public Mesh hoverMesh;
	private Mesh normalMesh;
	public Mesh NormalMesh {
		get { return normalMesh; }
	}
	
	private void Start()
	{
		normalMesh = GetComponent<MeshFilter>().mesh;
	}
	
}
