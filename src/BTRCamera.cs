using UnityEngine;

public class BTRCamera : MonoBehaviour {

	public Transform character;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = new Vector3(character.position.x, transform.position.y, transform.position.z);
	}
}
